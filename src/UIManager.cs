/*
 * Drives the setup user interface from engine notifications. It picks and shows the main setup
 * dialog for the requested action, turns state changes into localized status text, and shows help,
 * error and restart dialogs. Replies to the engine, such as EndSetup, ErrorHandled, RebootHandled
 * and CompleteHandled, go through the UIMTAInterfaceQueue passed to Initialize, so they are queued
 * rather than called directly. The notification and setting methods throw
 * InvalidOperationException until Initialize has run. The Set and Enable methods only store flags
 * that take effect when HandleStartup builds the dialogs. SetState records how the run ended,
 * HandleComplete picks the final page from that, and CompleteHandled is queued once the dialog
 * closes.
 */
using LocalizerDotNetAPI;
using ManagedSetupSupport;
using ManagedSetupSupport.Standard;
using ManagedSetupSupport.UI;
using ManagedSetupUI.Audio;
using ManagedSetupUI.Dialogs;
using StandardSetupTypeLib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;


namespace ManagedSetupUI
{
    internal partial class UIManager : IDisposable
    {
        #region Constructor
        public UIManager()
        {
        }
        #endregion


        #region Private/Protected Properties

        /// <summary>
        /// Each status property calls Localizer.Localize on every read rather than caching the
        /// text. A later language change is therefore picked up the next time UpdateStatusText
        /// runs.
        /// </summary>
        string DetectingStatusText
        {
            get { return Localizer.Localize("Detecting..."); }
        }

        string PlanningStatusText
        {
            get { return Localizer.Localize("Planning..."); }
        }

        string AcquiringStatusText
        {
            get { return Localizer.Localize("Acquiring..."); }
        }

        string RollbackStatusText
        {
            get { return Localizer.Localize("Rolling Back..."); }
        }

        string ApplyingStatusText
        {
            get { return Localizer.Localize("Processing..."); }
        }

        #endregion


        #region Private/Protected Fields

        /// <summary>
        /// HandleStartup fills the two placeholders with the product name and m_language, in that
        /// order, for the install license page.
        /// </summary>
        readonly string m_licenseAgreementUrlFormat = "https://www.vendor.example/eula?product={0}&lang={1}";
        /// <summary>
        /// Created with the instance. Uninitialize uninitializes it and sets it to null, and
        /// Dispose disposes it only if it is still set.
        /// </summary>
        AudioManager m_audioManager = new AudioManager();

        #endregion


        #region Public/Internal Methods
        /// <summary>
        /// Stores the arguments, then starts the audio manager with the same interface queue and
        /// the setup source directory. The queue is used here but not initialized, and its methods
        /// throw unless the caller has already initialized it. m_isInitialized is set only after
        /// the audio manager's Initialize returns.
        /// </summary>
        public void Initialize(
            string productName,
            string companyName,
            UIMTAInterfaceQueue mtaInterfaceQueue,
            bool useLargeFont,
            string language)
        {
            m_productName = productName;
            m_companyName = companyName;
            m_MTAInterfaceQueue = mtaInterfaceQueue;
            m_useLargeFont = useLargeFont;
            m_language = language;

            string sourceDirectoryPath = ManagedAppInfo.SourceDirectoryPath;
            m_audioManager.Initialize(m_MTAInterfaceQueue, sourceDirectoryPath);

            m_isInitialized = true;
        }

        /// <summary>
        /// Tears down in order: first the setup dialog, then the audio manager, and last the shared
        /// interface queue, whose Uninitialize also releases the COM logging and callback objects.
        /// </summary>
        public void Uninitialize()
        {
            m_productName = string.Empty;
            m_companyName = string.Empty;

            // The dialog is closed while m_isInitialized is still true and the queue still exists,
            // because a Closed handler attached by HandleComplete calls CompleteHandled on that
            // queue.
            if (null != m_setupDlg) { EndSetupUI(); }
            if (null != m_audioManager) { m_audioManager.Uninitialize(); m_audioManager = null; }
            if (null != m_MTAInterfaceQueue) { m_MTAInterfaceQueue.Uninitialize(); m_MTAInterfaceQueue = null; }

            m_isInitialized = false;
        }
        
        /// <summary>
        /// Only forwards the callback to the queue. Until it is called, every queued engine reply
        /// such as EndSetup or ErrorHandled throws.
        /// </summary>
        public void SetCallback(IStandardUICallback callback)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_MTAInterfaceQueue.SetUICallback(callback);
        }
        
        /// <summary>
        /// The help actions are shown as modal dialogs and answered at once with
        /// EndSetupStatusUIOnly. Every other action creates the single main setup dialog, picks its
        /// first page by action, and shows it without blocking.
        /// </summary>
        public void HandleStartup(ManagedStandardUIData data)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            StandardSetupAction setupAction = default(StandardSetupAction);
            data.GetSetupAction(ref setupAction);

            m_productSetupActionText = string.Format(
                "{0} {1}",
                m_productName,
                UIHelper.CreateStandardSetupActionString(setupAction));

            bool uiOnlySetupActionHandled = false;
            HandleUIOnlySetupAction(setupAction, data, ref uiOnlySetupActionHandled);
            if (uiOnlySetupActionHandled)
            {
                m_MTAInterfaceQueue.EndSetup(EndSetupStatus.EndSetupStatusUIOnly);
                return;
            }

            // Only one setup dialog may exist at a time. A second startup before the first dialog
            // is closed or cleared throws here.
            if (null != m_setupDlg) { throw new InvalidOperationException(); }

            string sourceDirectoryPath = ManagedAppInfo.SourceDirectoryPath;
            // The bitmap is expected in the setup source directory. For example, source C:\Setup
            // gives C:\Setup\dlgbmp.bmp.
            string bitmapPath = string.Format(@"{0}\{1}", sourceDirectoryPath, m_bitmapFileName);
            // All three branches build the dialog with the same arguments. They differ only in the
            // Init call that sets the first page: license for install, uninstall options for
            // uninstall, and the plain page for any other action.
            if (setupAction == StandardSetupAction.StandardSetupActionInstall)
            {
                m_setupDlg = new SetupDlg(
                    m_MTAInterfaceQueue,
                    data,
                    m_productName,
                    m_companyName,
                    bitmapPath,
                    m_audioManager,
                    m_useLargeFont,
                    m_enableSetupLanguageSelection,
                    m_enableMultiLanguagesSelection,
                    m_enablePreviousJAWSVersion2Selection,
                    m_enablePreviousJAWSVersion1Selection,
                    m_enableSilentMigrationSelection);

                string licenseAgreementUrl = string.Format(m_licenseAgreementUrlFormat, m_productName, m_language);
                m_setupDlg.InitLicenseSetupDlg(licenseAgreementUrl);
            }
            else if (setupAction == StandardSetupAction.StandardSetupActionUninstall)
            {
                m_setupDlg = new SetupDlg(
                    m_MTAInterfaceQueue,
                    data,
                    m_productName,
                    m_companyName,
                    bitmapPath,
                    m_audioManager,
                    m_useLargeFont,
                    m_enableSetupLanguageSelection,
                    m_enableMultiLanguagesSelection,
                    m_enablePreviousJAWSVersion2Selection,
                    m_enablePreviousJAWSVersion1Selection,
                    m_enableSilentMigrationSelection);

                // Both flags are the values stored by their setters before this call, and both
                // default to true.
                m_setupDlg.InitUninstallOptionsSetupDlg(
                    m_shouldDisplayRemoveUserSettingsOption, 
                    m_shouldDisplayUninstallOptions);
            }
            else
            {
                m_setupDlg = new SetupDlg(
                    m_MTAInterfaceQueue,
                    data,
                    m_productName,
                    m_companyName,
                    bitmapPath,
                    m_audioManager,
                    m_useLargeFont,
                    m_enableSetupLanguageSelection,
                    m_enableMultiLanguagesSelection,
                    m_enablePreviousJAWSVersion2Selection,
                    m_enablePreviousJAWSVersion1Selection,
                    m_enableSilentMigrationSelection);

                m_setupDlg.InitSetupDlg();
            }
            // The splash screen is closed when the dialog has loaded, so it stays up until a
            // window is there to replace it.
            m_setupDlg.Loaded += new RoutedEventHandler(CloseSplashScreenOnWindowLoaded);
            // Show returns at once, so HandleStartup returns while the dialog stays open. The end
            // of the run is handled later through SetState and HandleComplete.
            m_setupDlg.Show();

            bool isUpgrade = false;
            data.GetIsUpgrade(ref isUpgrade);
            // The extra instruction dialog appears only for an install that is not an upgrade, and
            // never for the one product name compared against here.
            if ((m_productName != "JAWS Inspect") &&
                (setupAction == StandardSetupAction.StandardSetupActionInstall) &&
                (!isUpgrade))
            {
                m_setupDlg.HandleNarratorInstructDlg();
            }
        }

        /// <summary>
        /// The status text is refreshed before the completion status is set. A terminal state
        /// therefore shows an empty status line, since UpdateStatusText has no case for it and uses
        /// "".
        /// </summary>
        public void SetState(UISetupState state, bool clearCurrentComponent)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_currentState = state;

            if (clearCurrentComponent) { m_currentComponent = ""; }
            UpdateStatusText();

            // Only the three terminal states change m_completionStatus. Any other state leaves it
            // as it was.
            switch (m_currentState)
            {
                case UISetupState.UISetupStateComplete:
                    m_completionStatus = EndSetupStatus.EndSetupStatusDefault;
                    break;
                case UISetupState.UISetupStateCancelled:
                    m_completionStatus = EndSetupStatus.EndSetupStatusCancel;
                    break;
                case UISetupState.UISetupStateFailed:
                    m_completionStatus = EndSetupStatus.EndSetupStatusError;
                    break;
                default:
                    break;
            }

            // EndSetup is queued only for cancel or error. A normal completion, or a state before
            // the end, leaves the engine to go on. Because m_completionStatus is never reset, once
            // cancel or error is recorded, every later call that reaches this check queues
            // EndSetup again.
            if (m_completionStatus == EndSetupStatus.EndSetupStatusCancel ||
                m_completionStatus == EndSetupStatus.EndSetupStatusError)
            {
                m_MTAInterfaceQueue.EndSetup(m_completionStatus);
            }
        }
        
        /// <summary>
        /// The built text is kept for HandleComplete, which shows it if the run ends in error. It
        /// is also shown at once in its own modal dialog, but only while the state is Detecting.
        /// ErrorHandled is queued only after that dialog is dismissed.
        /// </summary>
        public void HandleError(ManagedStandardErrorData error)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_error = BuildErrorString(error);

            if (m_currentState == UISetupState.UISetupStateDetecting) { DisplayError(m_error); }

            m_MTAInterfaceQueue.ErrorHandled();
        }

        /// <summary>
        /// Logs the exception with the optional message. For example, exception e with message "m"
        /// logs e.ToString() followed by " Exception: m". Then it queues OnUIError and EndSetup
        /// with error status, in that order.
        /// </summary>
        public void HandleUIError(Exception e, string errorLogMsg = null)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            if (!string.IsNullOrEmpty(errorLogMsg))
            {
                string eventLogMessage = string.Format("{0} Exception: {1}", e, errorLogMsg);
                m_MTAInterfaceQueue.LogError(eventLogMessage);
            }
            else
            {
                string eventLogMessage = string.Format("{0} Exception", e);
                m_MTAInterfaceQueue.LogError(eventLogMessage);
            }

            m_MTAInterfaceQueue.OnUIError();
            m_MTAInterfaceQueue.EndSetup(EndSetupStatus.EndSetupStatusError);
        }
        
        public void HandleReboot(bool optional)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            MessageDlg dlg = new MessageDlg(
                string.Format(Localizer.Localize("{0} Setup Information"), m_productName),
                m_useLargeFont,
                m_MTAInterfaceQueue,
                m_audioManager);

            // When a setup dialog exists it owns this window, so the message stays above it.
            if (null != m_setupDlg) { dlg.Owner = m_setupDlg; }
            if (optional) { dlg.InitRestartRequestedDlg(); }
            else { dlg.InitRestartRequiredDlg(); }

            dlg.ShowDialog();

            // Reboot is false only when the result is No. Any other result, however the dialog was
            // closed, gives true.
            bool reboot = dlg.Result != MessageDlg.MessageDlgResult.No;
            m_MTAInterfaceQueue.RebootHandled(reboot);
        }

        /// <summary>
        /// With a setup dialog, the final page depends on m_completionStatus from SetState. Error
        /// shows m_error from HandleError and cancel shows the cancel page. For a default
        /// completion, m_message from HandleMessage comes first, then the activation page if
        /// HandleActivation ran, then the plain page. Any other status closes the dialog at once.
        /// Without a dialog, CompleteHandled is queued directly.
        /// </summary>
        public void HandleComplete()
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            if (null != m_setupDlg)
            {
                m_setupDlg.SetupComplete(m_currentState);

                // The handler is attached before any Show call, so a close in any branch,
                // including EndSetupUI below, reaches SetupDialogClosed and queues
                // CompleteHandled.
                m_setupDlg.Closed += new EventHandler(SetupDialogClosed);
                if (m_completionStatus == EndSetupStatus.EndSetupStatusError) { m_setupDlg.ShowError(m_error); }
                else if (m_completionStatus == EndSetupStatus.EndSetupStatusCancel) { m_setupDlg.ShowCancel(); }
                else if (m_completionStatus == EndSetupStatus.EndSetupStatusDefault)
                {
                    if (!string.IsNullOrEmpty(m_message)) { m_setupDlg.ShowCompleteWithMessage(m_message); }
                    else if (m_activated) { m_setupDlg.ShowCompleteWithActivation(); }
                    else { m_setupDlg.ShowComplete(); }
                }
                else { EndSetupUI(); }
            }
            else { m_MTAInterfaceQueue.CompleteHandled(); }
        }
        
        public void SetShouldDisplayRemoveUserSettingsOption(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_shouldDisplayRemoveUserSettingsOption = display;
        }

        public void SetShouldDisplayPrimaryLanguageInfo(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_shouldDisplayPrimaryLanguageInfo = display;
        }
        
        public void SetShouldDisplayDisableExternalServicesInfo(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_shouldDisplayDisableExternalServicesInfo = display;
        }
        
        public void SetShouldDisplayDisableExternalAIServicesInfo(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_shouldDisplayDisableExternalAIServicesInfo = display;
        }

        public void SetShouldDisplayUninstallOptions(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_shouldDisplayUninstallOptions = display;
        }

        public void SetUILanguage(string language)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_language = language;

            // Only the stored language and the audio directory change here. The directory passed
            // is the same source directory that Initialize used.
            m_audioManager.SetAudioFileDirectory(ManagedAppInfo.SourceDirectoryPath);
        }

        public void EnableSetupLanguageSelection(bool enableSetupLanguageSelection, bool enableMultiLanguagesSelection)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_enableSetupLanguageSelection = enableSetupLanguageSelection;
            // Multi-language selection is forced off when setup language selection is off. For
            // example, arguments (false, true) store false and false.
            m_enableMultiLanguagesSelection = enableSetupLanguageSelection ? enableMultiLanguagesSelection : false;
        }

        public void EnablePreviousJAWSVersion2Selection(bool enable)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_enablePreviousJAWSVersion2Selection = enable;
        }

        public void EnablePreviousJAWSVersion1Selection(bool enable)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_enablePreviousJAWSVersion1Selection = enable;
        }

        public void EnableSilentMigrationSelection(bool enable)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_enableSilentMigrationSelection = enable;
        }

        /// <summary>
        /// Clears m_setupDlg before queuing CompleteHandled. Later SetProgress and UpdateStatusText
        /// calls then find no dialog, and HandleStartup may create a new one.
        /// </summary>
        void SetupDialogClosed(object sender, EventArgs e)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_setupDlg = null;

            m_MTAInterfaceQueue.CompleteHandled();
        }

        public void SetCurrentComponent(string componentName)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_currentComponent = componentName;
            UpdateStatusText();
        }
        
        public void SetProgress(uint progressPercent)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            // Progress reported while no dialog exists is dropped.
            if (null != m_setupDlg) { m_setupDlg.SetProgress(progressPercent); }
        }
        
        public void HandleMessage(ManagedStandardErrorData message)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            // The message is only stored. On a default completion, HandleComplete shows it in
            // place of the activation or plain page.
            m_message = BuildErrorString(message);
        }

        public void HandleActivation()
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            // Read only by HandleComplete, and only when no message was stored.
            m_activated = true;
        }
        #endregion


        #region Private/Protected Methods

        /// <summary>
        /// If HandleComplete attached SetupDialogClosed, Close raises Closed and reaches that
        /// handler as well, so CompleteHandled is queued.
        /// </summary>
        void EndSetupUI()
        {
            if (null != m_setupDlg)
            {
                m_setupDlg.Close();
                m_setupDlg = null;
            }
        }

        /// <summary>
        /// handled is reset first, so the caller's value does not matter. It becomes true only for
        /// the help and more-help actions, whose modal dialogs are the whole UI for that run.
        /// </summary>
        void HandleUIOnlySetupAction(StandardSetupAction setupAction, ManagedStandardUIData data, ref bool handled)
        {
            handled = false;
            
            switch (setupAction)
            {
                case StandardSetupAction.StandardSetupActionHelp:
                    DisplayHelp();
                    handled = true;
                    break;
                case StandardSetupAction.StandardSetupActionMoreHelp:
                    DisplayMoreHelp(data);
                    handled = true;
                    break;
                default:
                    break;
            }
        }

        void DisplayHelp()
        {
            HelpDlg dlg = new HelpDlg(m_useLargeFont, m_MTAInterfaceQueue, m_enableSetupLanguageSelection, m_enableMultiLanguagesSelection, m_shouldDisplayPrimaryLanguageInfo, m_shouldDisplayDisableExternalServicesInfo, m_shouldDisplayDisableExternalAIServicesInfo);
            dlg.InitHelpDlg(string.Format(Localizer.Localize("{0} Setup Help"), m_productName));

            dlg.Loaded += new RoutedEventHandler(CloseSplashScreenOnWindowLoaded);
            dlg.ShowDialog();
        }

        void DisplayMoreHelp(ManagedStandardUIData data)
        {
            HelpDlg dlg = new HelpDlg(m_useLargeFont, m_MTAInterfaceQueue, m_enableSetupLanguageSelection, m_enableMultiLanguagesSelection, m_shouldDisplayPrimaryLanguageInfo, m_shouldDisplayDisableExternalServicesInfo, m_shouldDisplayDisableExternalAIServicesInfo);

            List<Language> languages = new List<Language>();
            LanguageUtil languageUtil = new LanguageUtil();
            string supportedSetupLanguagesString = default(string);
            data.GetSupportedSetupLanguages(ref supportedSetupLanguagesString);
            // The supported list is split on commas without trimming. For example, "en, de" gives
            // "en" and " de". Any code for which GetLanguage returns false is skipped.
            string[] languageCodes = supportedSetupLanguagesString.Split(',');
            foreach (string code in languageCodes)
            {
                Language language;
                if (languageUtil.GetLanguage(code, out language))
                {
                    languages.Add(language);
                }
            }
            dlg.InitMoreHelpDlg(string.Format(Localizer.Localize("{0} Setup More Help"), m_productName), languages);

            dlg.Loaded += new RoutedEventHandler(CloseSplashScreenOnWindowLoaded);
            dlg.ShowDialog();
        }

        void DisplayError(string text)
        {
            // Progress tick audio is stopped before the modal error dialog opens.
            m_audioManager.StopPlayingProgressTicks();

            MessageDlg dlg = new MessageDlg(string.Format(Localizer.Localize("{0} Setup Error"), m_productName), m_useLargeFont, m_MTAInterfaceQueue, m_audioManager);

            if (null != m_setupDlg) { dlg.Owner = m_setupDlg; }
            dlg.InitErrorDlg(text);

            // This error can appear while detecting, before any setup dialog has loaded, so this
            // dialog's load also closes the splash screen.
            dlg.Loaded += new RoutedEventHandler(CloseSplashScreenOnWindowLoaded);
            dlg.ShowDialog();
        }
        
        void CloseSplashScreenOnWindowLoaded(object sender, RoutedEventArgs e)
        {
            CloseSplashScreen();
        }
        void UpdateStatusText()
        {
            if (null == m_setupDlg) { return; }

            string statusText;
            switch (m_currentState)
            {
                case UISetupState.UISetupStateDetecting:
                    statusText = DetectingStatusText;
                    break;
                case UISetupState.UISetupStatePlanning:
                    statusText = PlanningStatusText;
                    break;
                case UISetupState.UISetupStateAcquiring:
                    statusText = AcquiringStatusText;
                    break;
                case UISetupState.UISetupStateApplying:
                    statusText = ApplyingStatusText;
                    break;
                case UISetupState.UISetupStateRollback:
                    statusText = RollbackStatusText;
                    break;
                default:
                    statusText = "";
                    break;
            }
            // Called on every state or component change, so the line always shows the text for the
            // latest state.
            m_setupDlg.SetStatusText(statusText);
        }
        
        /// <summary>
        /// Works with the splash screen through two named, system-wide events. Each constructor
        /// opens the event if it already exists, and otherwise creates it already signaled. If
        /// neither event exists yet, the wait returns at once and Set signals an event no one is
        /// waiting on.
        /// </summary>
        void CloseSplashScreen()
        {
            using (EventWaitHandle minDisplayTimeEvent = new EventWaitHandle(
                true,
                EventResetMode.ManualReset,
                "SetupSplashScreenMinDisplayTimeEvent"))
            {
                // Waits until the event is signaled or for at most 5000 ms. The result is ignored,
                // so the close event below is set either way.
                minDisplayTimeEvent.WaitOne(5000);
            }

            using (EventWaitHandle closeEvent = new EventWaitHandle(
                true,
                EventResetMode.ManualReset,
                "SetupSplashScreenCloseEvent"))
            {
                closeEvent.Set();
            }
        }

        /// <summary>
        /// Uses two calls. The first, with IntPtr.Zero, gets the description length, and the second
        /// fills a CoTaskMem buffer of errorDescLength bytes, read back as a UTF-16 string. A
        /// negative return, or a length of zero, means no description, and the localized generic
        /// text is used instead. A null error looks up type id 0.
        /// </summary>
        string BuildErrorString(ManagedStandardErrorData error)
        {
            string errorText = "";
            int errorDescLength = 0;
            if ((ManagedStandardErrorResources.GetErrorDescription(error?.ErrorTypeId ?? 0, ref errorDescLength, IntPtr.Zero) >= 0) &&
                errorDescLength > 0)
            {
                IntPtr uniBSTR = Marshal.AllocCoTaskMem(errorDescLength);
                if (ManagedStandardErrorResources.GetErrorDescription(error?.ErrorTypeId ?? 0, ref errorDescLength, uniBSTR) < 0)
                {
                    errorText = "";
                }
                else
                {
                    errorText = Marshal.PtrToStringUni(uniBSTR);
                }
                // The buffer is freed on both the success and the failure path of the second call.
                Marshal.FreeCoTaskMem(uniBSTR);
            }
            else
            {
                errorText = "";
            }

            string displayText;
            if (errorText.Length > 0)
            {
                displayText = errorText;
            }
            else
            {
                displayText = Localizer.Localize("An unexpected error has occurred. Please restart your computer and run the setup again. If the error continues to occur, contact technical support.");
            }

            // Placeholders are replaced literally, and null strings become "". For example,
            // "Failed %s1 (%hr)" with String1 "disk" and Hresult 255 gives "Failed disk (FF)".
            if (null != error)
            {
                displayText = displayText.Replace("%s1", error.String1 ?? "");
                displayText = displayText.Replace("%s2", error.String2 ?? "");
                displayText = displayText.Replace("%s3", error.String3 ?? "");

                displayText = displayText.Replace("%hr", error.Hresult.ToString("X"));
            }

            return displayText;
        }
        #endregion


        #region IDisposable

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        bool m_disposed = false;
        /// <summary>
        /// Only the audio manager is disposed. The queue and dialog are left to Uninitialize, and
        /// after Uninitialize m_audioManager is null, so nothing is disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed) return;

            if (disposing)
            {
                if (null != m_audioManager) { m_audioManager.Dispose(); }
            }

            //  indicate that the instance has been disposed
            m_disposed = true;
        }
        #endregion


        #region Private/Protected Fields

        string m_productName;
        string m_companyName;
        string m_currentComponent;
        UISetupState m_currentState;
        string m_productSetupActionText;

        UIMTAInterfaceQueue m_MTAInterfaceQueue;
        SetupDlg m_setupDlg;
        /// <summary>
        /// Both default to true, so the uninstall page shows these options unless a setter is
        /// called with false before HandleStartup.
        /// </summary>
        bool m_shouldDisplayRemoveUserSettingsOption = true;
        bool m_shouldDisplayUninstallOptions = true;

        string m_error;
        string m_message;
        bool m_activated;
        /// <summary>
        /// Set only by SetState's terminal states, and read by SetState and HandleComplete.
        /// </summary>
        EndSetupStatus m_completionStatus;
        bool m_useLargeFont = false;

        private string m_language;

        bool m_shouldDisplayPrimaryLanguageInfo;
        /// <summary>
        /// These flags are passed by value into each dialog as it is built, so a change after a
        /// dialog is created does not reach that dialog.
        /// </summary>
        bool m_enableSetupLanguageSelection;
        bool m_enableMultiLanguagesSelection;
        bool m_enablePreviousJAWSVersion2Selection;
        bool m_enablePreviousJAWSVersion1Selection;
        bool m_enableSilentMigrationSelection;
        bool m_shouldDisplayDisableExternalServicesInfo;
        bool m_shouldDisplayDisableExternalAIServicesInfo;

        const string m_bitmapFileName = "dlgbmp.bmp";
        private bool m_isInitialized;
        #endregion
    }
}
