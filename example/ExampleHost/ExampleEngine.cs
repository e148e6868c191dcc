/*
 * Stands in for the native setup engine so the UI can be run without it. The UI's callbacks arrive
 * on its own threads. Each one is printed, and StartSetup starts a background thread that walks
 * the UI through planning, applying and progress, then ends with the outcome chosen at
 * construction. The host waits on RunEndedEvent. That event is set only by CompleteHandled,
 * EndSetup(UIOnly) or OnUIError. The cancel and start flags and the pause event are shared between
 * the callback threads and the setup thread.
 */
using System;
using System.Threading;
using StandardSetupTypeLib;

namespace ExampleHost
{
    /// <summary>
    /// Plays the native setup engine's part: receives the UI's callbacks, prints each with its
    /// values, and on StartSetup runs a setup on a thread of its own that ends in the chosen
    /// outcome.
    /// </summary>
    internal class ExampleEngine : IStandardUICallback
    {
        /// <summary>
        /// There are 21 steps of 5 percent each, so an uninterrupted run spends about 6.3 seconds
        /// in progress.
        /// </summary>
        private const int ProgressStepMSInterval = 300;
        /// <summary>
        /// The value's high bit is set, so the unchecked cast keeps the bit pattern and yields a
        /// negative int instead of a compile error.
        /// </summary>
        private const int ExampleErrorHresult = unchecked((int)0x80070643);

        private readonly IStandardUI m_ui;
        private readonly string m_outcome;
        /// <summary>
        /// Stays set once signalled, so a host that starts waiting late still sees the end of the
        /// run.
        /// </summary>
        private readonly ManualResetEvent m_runEndedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled so progress runs freely until SetPauseSetup(true) resets it.
        /// </summary>
        private readonly ManualResetEvent m_resumeEvent = new ManualResetEvent(true);
        /// <summary>
        /// Auto-reset, so each RebootHandled releases exactly one wait in the reboot outcome.
        /// </summary>
        private readonly AutoResetEvent m_rebootHandledEvent = new AutoResetEvent(false);
        /// <summary>
        /// These flags are written on callback threads and read by the setup thread's loop, which
        /// is why both are volatile.
        /// </summary>
        private volatile bool m_isCancelled;
        private volatile bool m_isStarted;

        public ExampleEngine(IStandardUI ui, string outcome)
        {
            m_ui = ui;
            m_outcome = outcome;
        }

        /// <summary>
        /// Set once CompleteHandled, EndSetup(UIOnly) or OnUIError ends the run.
        /// </summary>
        public WaitHandle RunEndedEvent
        {
            get { return m_runEndedEvent; }
        }

        #region IStandardUICallback
        /// <summary>
        /// Reads all nine values before printing, so the output shows exactly what the UI passed to
        /// the engine.
        /// </summary>
        public void StartSetup(IStandardUIData data, uint setupHWND)
        {
            StandardSetupAction setupAction;
            bool isUpgrade, removeShared, removeUserSettings, isVersion2Selected, isVersion1Selected, isSilentMigrationSelected;
            string supportedSetupLanguages, selectedSetupLanguages;
            data.GetSetupAction(out setupAction);
            data.GetIsUpgrade(out isUpgrade);
            data.GetRemoveShared(out removeShared);
            data.GetRemoveUserSettings(out removeUserSettings);
            data.GetSupportedSetupLanguages(out supportedSetupLanguages);
            data.GetSelectedSetupLanguages(out selectedSetupLanguages);
            data.GetIsPreviousJAWSVersion2Selected(out isVersion2Selected);
            data.GetIsPreviousJAWSVersion1Selected(out isVersion1Selected);
            data.GetIsSilentMigrationSelected(out isSilentMigrationSelected);

            Console.WriteLine("StartSetup: window 0x{0:X}, action {1}, upgrade {2}, remove shared {3}, remove user settings {4}, " +
                              "supported languages \"{5}\", selected languages \"{6}\", previous version 2 {7}, previous version 1 {8}, silent migration {9}",
                              setupHWND, setupAction, isUpgrade, removeShared, removeUserSettings, supportedSetupLanguages,
                              selectedSetupLanguages, isVersion2Selected, isVersion1Selected, isSilentMigrationSelected);

            // Set before the thread starts. From then on, a cancel is handled by the progress loop
            // and not by a separate RunCancel thread.
            m_isStarted = true;
            Thread setupThread = new Thread(RunSetup);
            setupThread.IsBackground = true;
            setupThread.Start();
        }

        /// <summary>
        /// Cancel stops the setup, or before StartSetup is answered at once with the Cancelled state;
        /// UIOnly, after Help or More Help, ends the run; any other status is only printed.
        /// </summary>
        public void EndSetup(EndSetupStatus status)
        {
            Console.WriteLine("EndSetup: {0}", status);

            if (status == EndSetupStatus.EndSetupStatusCancel)
            {
                // The UI sends EndSetup(Cancel) again when it records the Cancelled state, so only
                // the first cancel before StartSetup is answered.
                if (!m_isStarted && !m_isCancelled)
                {
                    Thread cancelThread = new Thread(RunCancel);
                    cancelThread.IsBackground = true;
                    cancelThread.Start();
                }
                // Set even after the setup has started. The progress loop checks this flag at each
                // step, and the check after the loop turns it into the Cancelled state.
                m_isCancelled = true;
            }
            else if (status == EndSetupStatus.EndSetupStatusUIOnly)
            {
                m_runEndedEvent.Set();
            }
        }

        /// <summary>
        /// Releases the reboot outcome in RunSetup, which is blocked until this answer arrives.
        /// </summary>
        public void RebootHandled(bool reboot)
        {
            Console.WriteLine("RebootHandled: {0}", reboot ? "restart now" : "restart later");
            m_rebootHandledEvent.Set();
        }

        /// <summary>
        /// Only printed. In the fail outcome, RunSetup moves on to the Failed state without waiting
        /// for this.
        /// </summary>
        public void ErrorHandled()
        {
            Console.WriteLine("ErrorHandled");
        }

        public void CompleteHandled()
        {
            Console.WriteLine("CompleteHandled");
            m_runEndedEvent.Set();
        }

        public void OnUIError()
        {
            Console.WriteLine("OnUIError");
            m_runEndedEvent.Set();
        }

        /// <summary>
        /// The progress holds while the UI asks whether to cancel.
        /// </summary>
        public void SetPauseSetup(bool pause)
        {
            Console.WriteLine("SetPauseSetup: {0}", pause);

            // Resetting the event blocks the progress loop at its next WaitOne. Setting it lets
            // the loop continue from the same percentage.
            if (pause) { m_resumeEvent.Reset(); }
            else { m_resumeEvent.Set(); }
        }
        #endregion

        /// <summary>
        /// The UI sees this order: Planning, Applying, the component name, progress from 0 to 100,
        /// one outcome, and finally OnComplete.
        /// </summary>
        private void RunSetup()
        {
            m_ui.OnStateChange(UISetupState.UISetupStatePlanning, true);
            m_ui.OnStateChange(UISetupState.UISetupStateApplying, false);
            m_ui.OnCurrentComponentChange("Example component");

            // Reports 0, 5, ..., 100 and stops at the first step that sees the cancel flag. A
            // cancel at 40 percent, for example, ends with 40 as the last value reported.
            for (uint progressPercent = 0; progressPercent <= 100 && !m_isCancelled; progressPercent += 5)
            {
                // Blocks while a pause is in force. The cancel flag is checked again only after
                // the loop resumes.
                m_resumeEvent.WaitOne();
                m_ui.OnProgressChange(progressPercent);
                Thread.Sleep(ProgressStepMSInterval);
            }

            // Also catches a cancel that arrives during the last sleep, after 100 percent was
            // reported.
            if (m_isCancelled)
            {
                RunCancel();
                return;
            }

            // Matches the outcome string exactly and case-sensitively. Any other value, including
            // null, takes the default branch and ends in a normal completion.
            switch (m_outcome)
            {
                case "fail":
                    m_ui.OnError(new ExampleError(1603, ExampleErrorHresult, "Example component", "C:\\Example", "example.msi"));
                    m_ui.OnStateChange(UISetupState.UISetupStateFailed, true);
                    break;
                case "reboot":
                    m_ui.OnStateChange(UISetupState.UISetupStateComplete, true);
                    m_ui.OnReboot(true);
                    // Holds back OnComplete until the UI reports its restart choice through
                    // RebootHandled.
                    m_rebootHandledEvent.WaitOne();
                    break;
                case "message":
                    m_ui.OnMessage(new ExampleError(3010, 0, "Example component", "C:\\Example", "example.msi"));
                    m_ui.OnStateChange(UISetupState.UISetupStateComplete, true);
                    break;
                case "activation":
                    m_ui.OnActivation();
                    m_ui.OnStateChange(UISetupState.UISetupStateComplete, true);
                    break;
                default:
                    m_ui.OnStateChange(UISetupState.UISetupStateComplete, true);
                    break;
            }

            // Every outcome ends here. The UI's CompleteHandled reply then sets RunEndedEvent.
            m_ui.OnComplete();
        }

        /// <summary>
        /// Used for a cancel made before StartSetup and for a cancel during progress. In both cases
        /// the UI gets the Cancelled state followed by OnComplete.
        /// </summary>
        private void RunCancel()
        {
            m_ui.OnStateChange(UISetupState.UISetupStateCancelled, true);
            m_ui.OnComplete();
        }
    }
}
