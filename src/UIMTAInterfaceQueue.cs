/*
 * Hands logging and UI-callback notifications from any calling thread to a job queue whose thread
 * is created with MTA apartment state. Initialize stores the COM logging object and starts that
 * queue, and SetUICallback stores the COM callback object. Each log or callback method then checks
 * those flags, copies its arguments into locals on the caller's thread, and adds a delegate to the
 * queue that makes the real COM call later. Uninitialize cancels pending jobs, destroys the thread
 * and releases both COM objects. After that, every method here except Initialize and SetUICallback
 * throws until Initialize runs again.
 */
using ManagedSetupSupport;
using ManagedSetupSupport.Standard;
using StandardSetupTypeLib;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;


namespace ManagedSetupUI
{
    public class UIMTAInterfaceQueue : IMTAInterfaceQueueLogging
    {
        /// <summary>
        /// Set by Initialize and cleared by Uninitialize. Every logging and callback-forwarding
        /// method throws InvalidOperationException while it is false.
        /// </summary>
        private bool m_isInitialized;
        private IStandardLogging m_logging;
        private IStandardUICallback m_callback;
        private JobQueueThreadManager m_jobQueueThreadManager;
        /// <summary>
        /// Kept apart from m_callback so the callback-forwarding methods can reject calls made
        /// before SetUICallback. The logging methods do not check it.
        /// </summary>
        private bool m_isCallbackSet;

        /// <summary>
        /// Prefix format for every logged message. For example, a call at 14:05:09 with message
        /// "done" queues "14:05:09: done".
        /// </summary>
        private string m_timeStampFormat = "HH:mm:ss";

        public UIMTAInterfaceQueue()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException on a null logger before any field changes, so a failed call
        /// leaves the object uninitialized.
        /// </summary>
        public void Initialize(IStandardLogging logging)
        {
            if (logging == null)
            {
                throw new ArgumentNullException();
            }

            m_logging = logging;

            m_jobQueueThreadManager = new JobQueueThreadManager();
            // The queue thread is created before the flag is set, so no job can be added until a
            // thread exists to run it.
            m_jobQueueThreadManager.CreateThread(ApartmentState.MTA);
           
            m_isInitialized = true;
        }

        /// <summary>
        /// Every step is guarded by a null check. A call before Initialize, or a second call, does
        /// nothing but clear the flags.
        /// </summary>
        public void Uninitialize()
        {
            if (null != m_jobQueueThreadManager)
            {
                // Jobs are cancelled and the thread destroyed before the COM objects are released
                // below, because the queued delegates call m_logging and m_callback.
                m_jobQueueThreadManager.CancelAllJobs();
                m_jobQueueThreadManager.DestroyThread();
                m_jobQueueThreadManager = null;
            }

            if (null != m_logging)
            {
                // FinalReleaseComObject sets the wrapper's reference count to zero at once. The
                // field is then nulled so the released wrapper is not used again.
                Marshal.FinalReleaseComObject(m_logging);
                m_logging = null;
            }

            // The flag is cleared together with the callback, so the forwarding methods throw
            // again until a new SetUICallback.
            m_isCallbackSet = false;
            if (null != m_callback)
            {
                Marshal.FinalReleaseComObject(m_callback);
                m_callback = null;
            }

            m_isInitialized = false;
        }

        /// <summary>
        /// Throws on null. Can be called before or after Initialize; only the callback-forwarding
        /// methods need it.
        /// </summary>
        public void SetUICallback(IStandardUICallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException();
            }

            m_callback = callback;
            m_isCallbackSet = true;
        }

        #region IMTAInterfaceQueueLogging
        public void LogInfo(string message)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            // The timestamp is taken now on the caller's thread, so it records when the message
            // was logged rather than when the queue runs the job.
            string timeStampedMessage = string.Format("{0}: {1}", DateTime.Now.ToString(m_timeStampFormat), message);

            // The delegate captures the formatted string and reads m_logging only when the queue
            // runs it.
            m_jobQueueThreadManager.AddQueueFunction(delegate () { m_logging.LogInfo(timeStampedMessage); });
        }

        public void LogError(string message)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            string timeStampedMessage = string.Format("{0}: {1}", DateTime.Now.ToString(m_timeStampFormat), message);

            m_jobQueueThreadManager.AddQueueFunction(delegate () { m_logging.LogError(timeStampedMessage); });
        }

        public void LogHR(int hr)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            // Only the time is sent as message text, e.g. "14:05:09", while hr is passed through
            // unchanged to LogHRMessage.
            string timeStampedMessage = string.Format("{0}", DateTime.Now.ToString(m_timeStampFormat));

            m_jobQueueThreadManager.AddQueueFunction(delegate () { m_logging.LogHRMessage(hr, timeStampedMessage); });
        }

        public void LogHRMessage(int hr, string message)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            string timeStampedMessage = string.Format("{0}: {1}", DateTime.Now.ToString(m_timeStampFormat), message);

            m_jobQueueThreadManager.AddQueueFunction(delegate () { m_logging.LogHRMessage(hr, timeStampedMessage); });
        }
        #endregion

        #region IStandardUICallback
        /// <summary>
        /// Every value is read from the caller's data object now, on the caller's thread. The
        /// queued delegate uses only these copied locals and never touches the data interface.
        /// </summary>
        public void StartSetup(IStandardUIData data, IntPtr setupHWND)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (!m_isCallbackSet) { throw new InvalidOperationException(); }

            StandardSetupAction setupAction = StandardSetupAction.StandardSetupActionUnknown;
            data.GetSetupAction(out setupAction);

            bool isUpgrade = false;
            data.GetIsUpgrade(out isUpgrade);

            bool removeShared = false;
            data.GetRemoveShared(out removeShared);

            bool removeUserSettings = false;
            data.GetRemoveUserSettings(out removeUserSettings);

            string supportedSetupLanguages;
            string selectedSetupLanguages;
            data.GetSupportedSetupLanguages(out supportedSetupLanguages);
            data.GetSelectedSetupLanguages(out selectedSetupLanguages);

            bool isPreviousJAWSVersion2Selected = false;
            data.GetIsPreviousJAWSVersion2Selected(out isPreviousJAWSVersion2Selected);

            bool isPreviousJAWSVersion1Selected = false;
            data.GetIsPreviousJAWSVersion1Selected(out isPreviousJAWSVersion1Selected);

            bool isSilentMigrationSelected = false;
            data.GetIsSilentMigrationSelected(out isSilentMigrationSelected);

            m_jobQueueThreadManager.AddQueueFunction(
                delegate ()
                {
                    // A new ManagedStandardUIData is built inside the delegate and filled from the
                    // copies, so the object the callback receives is created when the job runs.
                    ManagedStandardUIData localUIData = new ManagedStandardUIData();

                    localUIData.SetSetupAction(setupAction);
                    localUIData.SetIsUpgrade(isUpgrade);
                    localUIData.SetRemoveShared(removeShared);
                    localUIData.SetRemoveUserSettings(removeUserSettings);

                    localUIData.SetSupportedSetupLanguages(supportedSetupLanguages);
                    localUIData.SetSelectedSetupLanguages(selectedSetupLanguages);
                    localUIData.SetIsPreviousJAWSVersion2Selected(isPreviousJAWSVersion2Selected);
                    localUIData.SetIsPreviousJAWSVersion1Selected(isPreviousJAWSVersion1Selected);
                    localUIData.SetIsSilentMigrationSelected(isSilentMigrationSelected);

                    // The window handle is narrowed with ToInt32 and cast to uint, the type the
                    // callback's StartSetup takes.
                    m_callback.StartSetup(localUIData, (uint)setupHWND.ToInt32());
                });
        }

        /// <summary>
        /// Like the other forwarders below, this requires both Initialize and SetUICallback and
        /// only queues the call. It returns before the callback has run.
        /// </summary>
        public void EndSetup(EndSetupStatus status)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (!m_isCallbackSet) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(
                delegate ()
                {
                    m_callback.EndSetup(status);                
                });
        }

        public void RebootHandled(bool reboot)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (!m_isCallbackSet) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(
                delegate ()
                {
                    m_callback.RebootHandled(reboot);
                });
        }

        public void ErrorHandled()
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (!m_isCallbackSet) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(
                delegate ()
                {
                    m_callback.ErrorHandled();
                });
        }

        public void CompleteHandled()
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (!m_isCallbackSet) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(
                delegate ()
                {
                    m_callback.CompleteHandled();
                });
        }

        public void OnUIError()
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (!m_isCallbackSet) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(
                delegate ()
                {
                    m_callback.OnUIError();
                });
        }

        public void SetPauseSetup(bool pause)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (!m_isCallbackSet) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(
                delegate ()
                {
                    m_callback.SetPauseSetup(pause);
                });
        }

        #endregion
    }


}
