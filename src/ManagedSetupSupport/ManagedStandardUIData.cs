/*
 * Holds a managed copy of the nine setup values that pass between the UI and the engine. Copy
 * reads them all from the engine's object. The UI then reads them through the public ref getters
 * and changes them through the setters. The engine reads the same fields back through the
 * explicitly implemented IStandardUIData getters. Until Copy or a setter runs, the strings are
 * null, the flags are false and the action is the enum's zero value.
 */
using StandardSetupTypeLib;

namespace ManagedSetupSupport.Standard
{
    /// <summary>
    /// A managed copy of the engine's setup data. The UI reads and writes it through the GetX(ref)
    /// and SetX members; the engine reads it through IStandardUIData.
    /// </summary>
    public class ManagedStandardUIData : IStandardUIData
    {
        private StandardSetupAction m_setupAction;
        private bool m_isUpgrade;
        private bool m_removeShared;
        private bool m_removeUserSettings;
        private string m_supportedSetupLanguages;
        private string m_selectedSetupLanguages;
        private bool m_isPreviousJAWSVersion2Selected;
        private bool m_isPreviousJAWSVersion1Selected;
        private bool m_isSilentMigrationSelected;

        /// <summary>
        /// Reads all nine values from the engine's object.
        /// </summary>
        public void Copy(IStandardUIData data)
        {
            // The out arguments write straight into the fields, in the interface's order. Nothing
            // is checked, so null strings are copied as they come.
            data.GetSetupAction(out m_setupAction);
            data.GetIsUpgrade(out m_isUpgrade);
            data.GetRemoveShared(out m_removeShared);
            data.GetRemoveUserSettings(out m_removeUserSettings);
            data.GetSupportedSetupLanguages(out m_supportedSetupLanguages);
            data.GetSelectedSetupLanguages(out m_selectedSetupLanguages);
            data.GetIsPreviousJAWSVersion2Selected(out m_isPreviousJAWSVersion2Selected);
            data.GetIsPreviousJAWSVersion1Selected(out m_isPreviousJAWSVersion1Selected);
            data.GetIsSilentMigrationSelected(out m_isSilentMigrationSelected);
        }

        /// <summary>
        /// Each ref getter overwrites the caller's variable with the stored value. C# cannot
        /// overload members that differ only by ref and out, so the interface's out getters below
        /// are implemented explicitly.
        /// </summary>
        public void GetSetupAction(ref StandardSetupAction setupAction) { setupAction = m_setupAction; }
        public void GetIsUpgrade(ref bool isUpgrade) { isUpgrade = m_isUpgrade; }
        public void GetRemoveShared(ref bool removeShared) { removeShared = m_removeShared; }
        public void GetRemoveUserSettings(ref bool removeUserSettings) { removeUserSettings = m_removeUserSettings; }
        public void GetSupportedSetupLanguages(ref string supportedSetupLanguages) { supportedSetupLanguages = m_supportedSetupLanguages; }
        public void GetSelectedSetupLanguages(ref string selectedSetupLanguages) { selectedSetupLanguages = m_selectedSetupLanguages; }
        public void GetIsPreviousJAWSVersion2Selected(ref bool isSelected) { isSelected = m_isPreviousJAWSVersion2Selected; }
        public void GetIsPreviousJAWSVersion1Selected(ref bool isSelected) { isSelected = m_isPreviousJAWSVersion1Selected; }
        public void GetIsSilentMigrationSelected(ref bool isSelected) { isSelected = m_isSilentMigrationSelected; }

        /// <summary>
        /// The setters store values without any checks. The engine sees a change at its next
        /// IStandardUIData read.
        /// </summary>
        public void SetSetupAction(StandardSetupAction setupAction) { m_setupAction = setupAction; }
        public void SetIsUpgrade(bool isUpgrade) { m_isUpgrade = isUpgrade; }
        public void SetRemoveShared(bool removeShared) { m_removeShared = removeShared; }
        public void SetRemoveUserSettings(bool removeUserSettings) { m_removeUserSettings = removeUserSettings; }
        public void SetSupportedSetupLanguages(string supportedSetupLanguages) { m_supportedSetupLanguages = supportedSetupLanguages; }
        public void SetSelectedSetupLanguages(string selectedSetupLanguages) { m_selectedSetupLanguages = selectedSetupLanguages; }
        public void SetIsPreviousJAWSVersion2Selected(bool isSelected) { m_isPreviousJAWSVersion2Selected = isSelected; }
        public void SetIsPreviousJAWSVersion1Selected(bool isSelected) { m_isPreviousJAWSVersion1Selected = isSelected; }
        public void SetIsSilentMigrationSelected(bool isSelected) { m_isSilentMigrationSelected = isSelected; }

        #region IStandardUIData
        /// <summary>
        /// These are reachable only through an IStandardUIData reference, and they return the same
        /// fields the public getters do.
        /// </summary>
        void IStandardUIData.GetSetupAction(out StandardSetupAction setupAction) { setupAction = m_setupAction; }
        void IStandardUIData.GetIsUpgrade(out bool isUpgrade) { isUpgrade = m_isUpgrade; }
        void IStandardUIData.GetRemoveShared(out bool removeShared) { removeShared = m_removeShared; }
        void IStandardUIData.GetRemoveUserSettings(out bool removeUserSettings) { removeUserSettings = m_removeUserSettings; }
        void IStandardUIData.GetSupportedSetupLanguages(out string supportedSetupLanguages) { supportedSetupLanguages = m_supportedSetupLanguages; }
        void IStandardUIData.GetSelectedSetupLanguages(out string selectedSetupLanguages) { selectedSetupLanguages = m_selectedSetupLanguages; }
        void IStandardUIData.GetIsPreviousJAWSVersion2Selected(out bool isSelected) { isSelected = m_isPreviousJAWSVersion2Selected; }
        void IStandardUIData.GetIsPreviousJAWSVersion1Selected(out bool isSelected) { isSelected = m_isPreviousJAWSVersion1Selected; }
        void IStandardUIData.GetIsSilentMigrationSelected(out bool isSelected) { isSelected = m_isSilentMigrationSelected; }
        #endregion
    }
}
