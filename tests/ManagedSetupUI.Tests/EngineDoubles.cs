/*
 * Replaces the engine's logging, callback and startup-data objects in tests. Each call is recorded
 * as a line of text under a lock, because the calls arrive on the queue's worker thread. A
 * CountdownEvent lets a test wait until the expected number of calls has arrived and then compare
 * the recorded lines.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using StandardSetupTypeLib;

namespace ManagedSetupUI.Tests
{
    /// <summary>
    /// Stands for the native engine's logging object: records each line as "Kind: hr: message".
    /// </summary>
    internal class RecordingLogging : IStandardLogging, IMTAInterfaceQueueLogging
    {
        public readonly List<string> Lines = new List<string>();
        /// <summary>
        /// Counts down once per recorded line until it reaches zero. A count of zero means the test
        /// never waits and reads Lines directly.
        /// </summary>
        public readonly CountdownEvent Received;

        public RecordingLogging(int expectedCount) { Received = new CountdownEvent(expectedCount); }

        public void LogInfo(string message) { Add("Info: " + message); }
        public void LogError(string message) { Add("Error: " + message); }
        /// <summary>
        /// {0:X} prints without padding: 0x80004005 gives "HR 80004005: failed" and 5 gives "HR 5:
        /// ...".
        /// </summary>
        public void LogHRMessage(int hr, string message) { Add(string.Format("HR {0:X}: {1}", hr, message)); }
        /// <summary>
        /// Forwarding with an empty message makes LogHR(5) record "HR 5: " with nothing after the
        /// separator.
        /// </summary>
        public void LogHR(int hr) { LogHRMessage(hr, ""); }

        private void Add(string line)
        {
            lock (Lines) { Lines.Add(line); }
            // The check lets more lines arrive than were expected without CountdownEvent.Signal
            // throwing once the count is zero.
            if (Received.CurrentCount > 0) { Received.Signal(); }
        }
    }

    /// <summary>
    /// Stands for the native engine's callback: records each call with its values and thread.
    /// </summary>
    internal class RecordingCallback : IStandardUICallback
    {
        public readonly List<string> Calls = new List<string>();
        public readonly CountdownEvent Received;
        /// <summary>
        /// Kept so a test can check that the engine received a copy of the data, on a different
        /// thread from the caller, along with the window handle.
        /// </summary>
        public IStandardUIData StartSetupData;
        public uint StartSetupHWND;
        public int StartSetupThreadId;

        public RecordingCallback(int expectedCount) { Received = new CountdownEvent(expectedCount); }

        public void StartSetup(IStandardUIData data, uint setupHWND)
        {
            StartSetupData = data;
            StartSetupHWND = setupHWND;
            StartSetupThreadId = Thread.CurrentThread.ManagedThreadId;
            Add("StartSetup");
        }
        public void EndSetup(EndSetupStatus status) { Add("EndSetup " + status); }
        public void RebootHandled(bool reboot) { Add("RebootHandled " + reboot); }
        public void ErrorHandled() { Add("ErrorHandled"); }
        public void CompleteHandled() { Add("CompleteHandled"); }
        public void OnUIError() { Add("OnUIError"); }
        public void SetPauseSetup(bool pause) { Add("SetPauseSetup " + pause); }

        private void Add(string call)
        {
            lock (Calls) { Calls.Add(call); }
            // Signals on every call, unlike RecordingLogging. The count given to the constructor
            // must therefore cover every call the test makes.
            Received.Signal();
        }
    }

    /// <summary>
    /// Stands for the engine's startup data.
    /// </summary>
    internal class FixedUIData : IStandardUIData
    {
        /// <summary>
        /// A non-default action mixed with true and false flags and distinct language strings, so a
        /// copy that drops or swaps any value shows up in the assertions.
        /// </summary>
        public void GetSetupAction(out StandardSetupAction setupAction) { setupAction = StandardSetupAction.StandardSetupActionUninstall; }
        public void GetIsUpgrade(out bool isUpgrade) { isUpgrade = true; }
        public void GetRemoveShared(out bool removeShared) { removeShared = false; }
        public void GetRemoveUserSettings(out bool removeUserSettings) { removeUserSettings = true; }
        public void GetSupportedSetupLanguages(out string supportedSetupLanguages) { supportedSetupLanguages = "enu,deu,fra"; }
        public void GetSelectedSetupLanguages(out string selectedSetupLanguages) { selectedSetupLanguages = "deu"; }
        public void GetIsPreviousJAWSVersion2Selected(out bool isSelected) { isSelected = true; }
        public void GetIsPreviousJAWSVersion1Selected(out bool isSelected) { isSelected = false; }
        public void GetIsSilentMigrationSelected(out bool isSelected) { isSelected = true; }
    }
}
