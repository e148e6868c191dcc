/*
 * Provides the three fixed objects the example host gives to the UI. ConsoleLogging prints every
 * log call, ExampleUIData answers the startup queries with one chosen setup action and fixed
 * values for everything else, and ExampleError carries an error's type id, result code and three
 * strings back to the UI.
 */
using System;
using StandardSetupTypeLib;

namespace ExampleHost
{
    /// <summary>
    /// The engine's logging object: prints each line the UI logs.
    /// </summary>
    internal class ConsoleLogging : IStandardLogging
    {
        public void LogInfo(string message)
        {
            Console.WriteLine("LogInfo: {0}", message);
        }

        public void LogError(string message)
        {
            Console.WriteLine("LogError: {0}", message);
        }

        public void LogHRMessage(int hr, string message)
        {
            // X8 prints the code as eight hex digits with leading zeros, so an hr of 5 prints as
            // "0x00000005".
            Console.WriteLine("LogHRMessage: 0x{0:X8} {1}", hr, message);
        }
    }

    /// <summary>
    /// The engine's startup data for OnStartup.
    /// </summary>
    internal class ExampleUIData : IStandardUIData
    {
        /// <summary>
        /// The only startup value taken from the caller; every other getter below returns a
        /// constant.
        /// </summary>
        private StandardSetupAction m_setupAction;

        public ExampleUIData(StandardSetupAction setupAction)
        {
            m_setupAction = setupAction;
        }

        public void GetSetupAction(out StandardSetupAction setupAction) { setupAction = m_setupAction; }
        public void GetIsUpgrade(out bool isUpgrade) { isUpgrade = false; }
        public void GetRemoveShared(out bool removeShared) { removeShared = false; }
        public void GetRemoveUserSettings(out bool removeUserSettings) { removeUserSettings = false; }
        /// <summary>
        /// A comma-separated list of three-letter language codes with no spaces. The selected value
        /// on the next line is one of these codes.
        /// </summary>
        public void GetSupportedSetupLanguages(out string supportedSetupLanguages) { supportedSetupLanguages = "enu,deu,fra,esn"; }
        public void GetSelectedSetupLanguages(out string selectedSetupLanguages) { selectedSetupLanguages = "enu"; }
        public void GetIsPreviousJAWSVersion2Selected(out bool isSelected) { isSelected = false; }
        public void GetIsPreviousJAWSVersion1Selected(out bool isSelected) { isSelected = false; }
        public void GetIsSilentMigrationSelected(out bool isSelected) { isSelected = true; }
    }

    /// <summary>
    /// An error or message of the engine, for OnError and OnMessage.
    /// </summary>
    internal class ExampleError : IStandardError
    {
        /// <summary>
        /// The constructor stores these fields as given and the getters hand them back unchanged,
        /// with no checks. A null string reaches the UI as null.
        /// </summary>
        private int m_errorTypeId;
        private int m_hresult;
        private string m_string1;
        private string m_string2;
        private string m_string3;

        public ExampleError(int errorTypeId, int hresult, string string1, string string2, string string3)
        {
            m_errorTypeId = errorTypeId;
            m_hresult = hresult;
            m_string1 = string1;
            m_string2 = string2;
            m_string3 = string3;
        }

        public void GetErrorTypeId(out int errorTypeId) { errorTypeId = m_errorTypeId; }
        public void GetHRESULT(out int hresult) { hresult = m_hresult; }
        public void GetString1(out string string1) { string1 = m_string1; }
        public void GetString2(out string string2) { string2 = m_string2; }
        public void GetString3(out string string3) { string3 = m_string3; }
    }
}
