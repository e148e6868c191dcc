/*
 * Runs a self-voicing setup dialog through a fixed series of screens: a first screen (plain,
 * license, or uninstall options), then progress, then cancelled, complete or error. The
 * constructor reads the setup action from the supplied data and builds the shared controls. The
 * caller then picks one of the Init methods to shape the first screen. The primary button packs
 * the chosen options into new setup data, hands them to the interface queue and switches to the
 * progress screen. After that, the public SetProgress, SetStatusText, SetupComplete and Show
 * methods report on the run. The m_displayState field decides the spoken window description and
 * what the secondary button does, and the window refuses to close until SetupComplete has run.
 */
using System;
using System.ComponentModel;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using ManagedSetupSupport.Standard;
using ManagedSetupSupport.UI;
using ManagedSetupUI.Audio;
using StandardSetupTypeLib;
using LocalizerDotNetAPI;
using Color = System.Windows.Media.Color;

namespace ManagedSetupUI.Dialogs
{
    /// <summary>
    /// Interaction logic for SetupDlg.xaml
    /// </summary>
    public partial class SetupDlg : SelfVoicingWindow
    {
        /// <summary>
        /// Which screen the dialog is showing. GetWindowDescriptionSelfVoicingJobs picks its spoken
        /// text from it, and SecondaryButtonOnClick closes the window only in the Cancel, Complete
        /// and Error states. TransitionToProgress moves it from SetupAction to Progress.
        /// ShowComplete and ShowError set their states from any state, while ShowCancel moves to
        /// Cancel only from Progress.
        /// </summary>
        private enum UIDisplayState
        {
            DisplayStateSetupAction,
            DisplayStateProgress,
            DisplayStateCancel,
            DisplayStateComplete,
            DisplayStateError
        }

        /// <summary>
        /// The action the primary button will request. SetupPrimaryButton fixes it once from the
        /// given setup action, and PrimaryButtonOnClick turns it back into a StandardSetupAction.
        /// </summary>
        private enum ButtonAction
        {
            ButtonActionInstall,
            ButtonActionRepair,
            ButtonActionUninstall,
            ButtonActionLayout
        }

        /// <summary>
        /// Reads the setup action once, starting from Unknown before GetSetupAction fills it in,
        /// and keeps it in m_setupAction for titles and voicing. InitializeComponent must run
        /// before SetupComponents because the latter reaches the named XAML parts. SetupComponents
        /// throws ArgumentException through SetupPrimaryButton when the action is not install,
        /// repair, uninstall or layout, so construction fails for any other action.
        /// </summary>
        public SetupDlg(UIMTAInterfaceQueue mtaInterfaceQueue, ManagedStandardUIData data, string productName,
            string companyName, string bannerFilePath, AudioManager audioManager, bool useLargeFont)
            : base(useLargeFont, audioManager)
        {
            m_mtaInterfaceQueue = mtaInterfaceQueue;
            m_productName = productName;
            m_companyName = companyName;
            m_bannerFilePath = bannerFilePath;
            m_givenData = data;

            var standardSetupAction = StandardSetupAction.StandardSetupActionUnknown;
            m_givenData.GetSetupAction(ref standardSetupAction);
            m_setupAction = standardSetupAction;

            m_useLargeFont = useLargeFont;

            Title = UIHelper.CreateProductSetupTitleString(m_productName, standardSetupAction);

            InitializeComponent();
            SetupComponents();
        }

        /// <summary>
        /// First-screen setup for the plain case, with no license or options section shown; only
        /// the two buttons get explicit tab positions.
        /// </summary>
        public void InitSetupDlg()
        {
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to begin.");

            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, 2);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 3);
        }

        /// <summary>
        /// First-screen setup when a license must be accepted. The license section is loaded and
        /// shown, and the primary button starts disabled until the accept checkbox raises its
        /// state-changed event with true. The license text box takes tab position 6, after the
        /// accept checkbox and both buttons, so tabbing reaches every control before the long text.
        /// Its focus and key handlers voice the box and let Ctrl+P replay the agreement.
        /// </summary>
        public void InitLicenseSetupDlg(string licenseFilePath)
        {
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Spacebar to accept the License Agreement followed by Enter to begin.");

            LicenseAgreementSection.LoadLicenseFile(licenseFilePath);
            LicenseAgreementSection.Visibility = Visibility.Visible;
            LicenseAgreementSection.AcceptCheckboxStateChangedEvent += LicenseAgreementSectionOnAcceptCheckboxStateChangedEvent;

            KeyboardNavigation.SetTabIndex(SetupDlgHeaderText.DlgWelcomeText, 1);
            KeyboardNavigation.SetTabIndex(SetupDlgHeaderText.DlgInstructText, 2);
            KeyboardNavigation.SetTabIndex(LicenseAgreementSection.AcceptCheckbox, 3);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, 4);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 5);
            KeyboardNavigation.SetTabIndex(LicenseAgreementSection.LicenseAgreementTextbox, 6);

            SetupDlgButtons.PrimaryButton.IsEnabled = false;
            
            LicenseAgreementSection.LicenseAgreementTextbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            LicenseAgreementSection.LicenseAgreementTextbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
            LicenseAgreementSection.AcceptCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            LicenseAgreementSection.AcceptCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
            LicenseAgreementSection.LicenseAgreementTextbox.KeyDown += LicenseAgreementTextbox_KeyDown;
        }

        /// <summary>
        /// Ctrl+P while the license text has focus cuts off any current speech and queues the EULA
        /// voicing job, so the agreement can be heard again on demand; other keys pass through
        /// untouched.
        /// </summary>
        void LicenseAgreementTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            // HasFlag only checks that Control is among the held modifiers, so Ctrl+Shift+P also
            // matches.
            if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.P)
            {
                    m_audioManager.StopPlayingSelfVoicingAudio();
                    m_audioManager.AddSelfVoicingJobs(new SelfVoicingJob[]{new SelfVoicingJob(SelfVoicingElementId.EULA)});
            }
        }

        /// <summary>
        /// First-screen setup for uninstall. Both checkboxes start from the remove-shared and
        /// remove-user-settings values in the given data, and each change is voiced. When
        /// shouldDisplayRemoveUserSettingsOption is false, the user-settings checkbox and its label
        /// are collapsed but keep the value from the data. PrimaryButtonOnClick still reads that
        /// value because it checks only whether the whole section is visible.
        /// </summary>
        public void InitUninstallOptionsSetupDlg(bool shouldDisplayRemoveUserSettingsOption)
        {
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Select options, then press Enter to begin.");

            UninstallOptionsSection.InitSection(m_productName, m_companyName);
            UninstallOptionsSection.Visibility = Visibility.Visible;

            var dataRemoveShared = false;
            m_givenData.GetRemoveShared(ref dataRemoveShared);
            UninstallOptionsSection.RemoveSharedCheckbox.IsChecked = dataRemoveShared;
            var dataRemoveUserSettings = false;
            m_givenData.GetRemoveUserSettings(ref dataRemoveUserSettings);
            UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked = dataRemoveUserSettings;
            UninstallOptionsSection.RemoveSharedCheckboxStateChangedEvent += CheckboxStateChangedEvent;
            UninstallOptionsSection.RemoveSharedCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            UninstallOptionsSection.RemoveSharedCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
            
            UninstallOptionsSection.RemoveUserSettingsCheckboxStateChangedEvent += CheckboxStateChangedEvent;
            UninstallOptionsSection.RemoveUserSettingsCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            UninstallOptionsSection.RemoveUserSettingsCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            if (!shouldDisplayRemoveUserSettingsOption)
            {
                UninstallOptionsSection.RemoveUserSettingsCheckboxText.Visibility = Visibility.Collapsed;
                UninstallOptionsSection.RemoveUserSettingsCheckbox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Marks the run as finished, so DlgOnClosing lets the window close. It also records the
        /// final state that GetSecondaryButtonSelfVoicingElementId uses to voice the button as
        /// Close. Forcing the bar to 100 may voice the 100 percent band if the progress screen is
        /// still showing and the window is active; the progress ticks are then stopped. The screen
        /// itself is not changed; one of the Show methods does that.
        /// </summary>
        public void SetupComplete(UISetupState state)
        {
            m_isSetupComplete = true;
            m_setupCompleteState = state;

            SetProgress(100);
            m_audioManager.StopPlayingProgressTicks();
        }

        /// <summary>
        /// Wraps the text in the localized "Status: {0}" pattern, so even the empty string passed
        /// by SetupComponents shows the localized prefix.
        /// </summary>
        public void SetStatusText(string text)
        {
            var statusLabelText = String.Format(Localizer.Localize("Status: {0}"), text);
            ProgressSection.StatusTextBlock.Text = statusLabelText;
        }

        /// <summary>
        /// Updates the bar on every call but voices progress at most once per ten-percent band,
        /// using m_nextSpokenProgressPercent as the threshold for the next announcement. Each band
        /// sets the threshold to its own upper bound. For example, a jump from 5 to 47 passes the
        /// threshold of 10, lands in the 40 band, voices Percent40 and sets the threshold to 50;
        /// the bands in between are not replayed. Values under 10 never pass the first threshold.
        /// </summary>
        public void SetProgress(uint progressPercent)
        {
            ProgressSection.ProgressBar.Value = progressPercent;

            if (progressPercent >= m_nextSpokenProgressPercent)
            {
                var nextSelfVoicingId = SelfVoicingElementId.Unknown;
                if ((progressPercent >= 10) && (progressPercent < 20))
                {
                    nextSelfVoicingId = SelfVoicingElementId.Percent10;
                    m_nextSpokenProgressPercent = 20;
                }
                else if ((progressPercent >= 20) && (progressPercent < 30))
                {
                    nextSelfVoicingId = SelfVoicingElementId.Percent20;
                    m_nextSpokenProgressPercent = 30;
                }
                else if ((progressPercent >= 30) && (progressPercent < 40))
                {
                    nextSelfVoicingId = SelfVoicingElementId.Percent30;
                    m_nextSpokenProgressPercent = 40;
                }
                else if ((progressPercent >= 40) && (progressPercent < 50))
                {
                    nextSelfVoicingId = SelfVoicingElementId.Percent40;
                    m_nextSpokenProgressPercent = 50;
                }
                else if ((progressPercent >= 50) && (progressPercent < 60))
                {
                    nextSelfVoicingId = SelfVoicingElementId.Percent50;
                    m_nextSpokenProgressPercent = 60;
                }
                else if ((progressPercent >= 60) && (progressPercent < 70))
                {
                    nextSelfVoicingId = SelfVoicingElementId.Percent60;
                    m_nextSpokenProgressPercent = 70;
                }
                else if ((progressPercent >= 70) && (progressPercent < 80))
                {
                    nextSelfVoicingId = SelfVoicingElementId.Percent70;
                    m_nextSpokenProgressPercent = 80;
                }
                else if ((progressPercent >= 80) && (progressPercent < 90))
                {
                    nextSelfVoicingId = SelfVoicingElementId.Percent80;
                    m_nextSpokenProgressPercent = 90;
                }
                else if ((progressPercent >= 90) && (progressPercent < 100))
                {
                    nextSelfVoicingId = SelfVoicingElementId.Percent90;
                    m_nextSpokenProgressPercent = 100;
                }
                else if ((progressPercent >= 100) &&
                    (m_currentProgressPercentSelfVoicingId != SelfVoicingElementId.Percent100))
                {
                    // At 100 the threshold becomes 110, which no later value reaches, and the
                    // check on the current id keeps Percent100 from being chosen twice.
                    nextSelfVoicingId = SelfVoicingElementId.Percent100;
                    m_nextSpokenProgressPercent = 110;
                }
                // The current id is updated even when nothing is spoken, so the progress bar's
                // focus voicing reports the latest band reached. Speech is queued only on the
                // progress screen and only while this window is the active one, so while another
                // window, such as the cancel prompt, is active the band goes unspoken.
                if (SelfVoicingElementId.Unknown != nextSelfVoicingId)
                {
                    m_currentProgressPercentSelfVoicingId = nextSelfVoicingId;
                    if ((UIDisplayState.DisplayStateProgress == m_displayState) && IsActive)
                    {
                        m_audioManager.AddSelfVoicingJobs(new SelfVoicingJob[]{new SelfVoicingJob(m_currentProgressPercentSelfVoicingId)});
                    }
                }  
            }
        }

        /// <summary>
        /// Switches to the cancelled screen only from the progress screen. The header, its
        /// automation name and the instruction are rewritten, the progress section and primary
        /// button are hidden, and the secondary button becomes an enabled, focused Close button.
        /// The state is set before SelfVoiceEntireWindow because the voiced description is chosen
        /// from m_displayState. From any other state it calls Close, which DlgOnClosing allows only
        /// after SetupComplete. Otherwise the close is refused and the cancel prompt is offered
        /// again, unless a cancel was already confirmed.
        /// </summary>
        public void ShowCancel()
        {
            if (m_displayState == UIDisplayState.DisplayStateProgress)
            {
                SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupCancelledString(m_productName, m_setupAction);
                // SetupComponents and TransitionToProgress set the automation name explicitly. An
                // explicit name would keep announcing the old header, so it is kept in step with
                // the new text.
                SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty,
                    SetupDlgHeaderText.DlgWelcomeText.Text);
                SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to close the setup.");

                ProgressSection.Visibility = Visibility.Collapsed;

                SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;
                // SecondaryButtonOnClick disables this button after a confirmed cancel, so it is
                // re-enabled here to let the window be closed.
                SetupDlgButtons.CancelButton.IsEnabled = true;
                SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
                SetupDlgButtons.CancelButton.Focus();

                KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 3);

                m_displayState = UIDisplayState.DisplayStateCancel;
                
                SelfVoiceEntireWindow();
            }
            else
            {
                // if we previously tried to do a cancel, and we didn't get far enough to display the cancel dlg,
                // close the setup.
                Close();
            }
        }

        /// <summary>
        /// Shows the completed screen from whatever state the dialog is in, with the same layout
        /// changes as the cancelled screen; afterwards the secondary button closes the window. For
        /// that close to succeed, SetupComplete must also have been called.
        /// </summary>
        public void ShowComplete()
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupCompletedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty,
                SetupDlgHeaderText.DlgWelcomeText.Text);
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to close the setup.");

            ProgressSection.Visibility = Visibility.Collapsed;

            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;
            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();

            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 3);

            m_displayState = UIDisplayState.DisplayStateComplete;
            
            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// Shows the failed screen and puts the error text in the error section. That text takes
        /// tab position 3, ahead of the Close button, and GetWindowDescriptionSelfVoicingJobs also
        /// speaks it as its last job. m_displayState is set before SelfVoiceEntireWindow so the
        /// error branch is the one voiced.
        /// </summary>
        public void ShowError(string error)
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupFailedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty,
                SetupDlgHeaderText.DlgWelcomeText.Text);
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to close the setup.");

            ProgressSection.Visibility = Visibility.Collapsed;
            ErrorSection.Visibility = Visibility.Visible;

            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;
            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();

            ErrorSection.StatusTextBlock.Text = error;

            KeyboardNavigation.SetTabIndex(ErrorSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 4);

            m_displayState = UIDisplayState.DisplayStateError;

            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// Builds the spoken description of the whole window as four jobs: the dialog title for the
        /// action, a heading for the current screen, a closing instruction, and a free-text job.
        /// The free-text job holds the error text on the error screen and an empty string
        /// otherwise. For example, an install waiting for license acceptance yields
        /// ProductInstallDlgTitle, ProductInstallWelcomeText, LicenseInstructionText and "". An
        /// action outside the four cases yields a single Unknown job, and a display state outside
        /// the five throws InvalidOperationException.
        /// </summary>
        protected override SelfVoicingJob[] GetWindowDescriptionSelfVoicingJobs()
        {
            switch (m_setupAction)
            {
                case StandardSetupAction.StandardSetupActionInstall:
                    {
                        SelfVoicingElementId titleId = SelfVoicingElementId.Unknown;
                        SelfVoicingElementId closingId = SelfVoicingElementId.Unknown;
                        var extraString = "";

                        if (UIDisplayState.DisplayStateSetupAction == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductInstallWelcomeText;
                            // The install first screen ends differently depending on whether the
                            // license section is showing, which only InitLicenseSetupDlg turns on.
                            closingId = (LicenseAgreementSection.IsVisible ? SelfVoicingElementId.LicenseInstructionText : SelfVoicingElementId.BeginInstructText);
                        }
                        else if (UIDisplayState.DisplayStateProgress == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductInstallPerformText;
                            closingId = SelfVoicingElementId.CancelInstructText;
                        }
                        else if (UIDisplayState.DisplayStateCancel == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductInstallCancelText;
                            closingId = SelfVoicingElementId.EndInstructText;
                        }
                        else if (UIDisplayState.DisplayStateComplete == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductInstallCompleteText;
                            closingId = SelfVoicingElementId.EndInstructText;
                        }
                        else if (UIDisplayState.DisplayStateError == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductInstallErrorText;
                            closingId = SelfVoicingElementId.EndInstructText;
                            extraString = ErrorSection.StatusTextBlock.Text;
                        }
                        else
                        {
                            throw new InvalidOperationException();
                        }

                        var selfVoicingJobs = new SelfVoicingJob[]
                        {
                            new SelfVoicingJob(SelfVoicingElementId.ProductInstallDlgTitle), new SelfVoicingJob(titleId),
                            new SelfVoicingJob(closingId), new SelfVoicingJob(extraString)
                        };

                        return selfVoicingJobs;
                    }
                // Same four-job pattern as install with repair ids; the first screen always ends
                // with the begin instruction.
                case StandardSetupAction.StandardSetupActionRepair:
                    {
                        SelfVoicingElementId titleId = SelfVoicingElementId.Unknown;
                        SelfVoicingElementId closingId = SelfVoicingElementId.Unknown;
                        var extraString = "";

                        if (UIDisplayState.DisplayStateSetupAction == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductRepairWelcomeText;
                            closingId = SelfVoicingElementId.BeginInstructText;
                        }
                        else if (UIDisplayState.DisplayStateProgress == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductRepairPerformText;
                            closingId = SelfVoicingElementId.CancelInstructText;
                        }
                        else if (UIDisplayState.DisplayStateCancel == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductRepairCancelText;
                            closingId = SelfVoicingElementId.EndInstructText;
                        }
                        else if (UIDisplayState.DisplayStateComplete == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductRepairCompleteText;
                            closingId = SelfVoicingElementId.EndInstructText;
                        }
                        else if (UIDisplayState.DisplayStateError == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductRepairErrorText;
                            closingId = SelfVoicingElementId.EndInstructText;
                            extraString = ErrorSection.StatusTextBlock.Text;
                        }
                        else
                        {
                            throw new InvalidOperationException();
                        }

                        var selfVoicingJobs = new SelfVoicingJob[]
                        {
                            new SelfVoicingJob(SelfVoicingElementId.ProductRepairDlgTitle), new SelfVoicingJob(titleId),
                            new SelfVoicingJob(closingId), new SelfVoicingJob(extraString)
                        };

                        return selfVoicingJobs;
                    }
                // Same pattern with uninstall ids; the first screen ends with the options
                // instruction, matching the text InitUninstallOptionsSetupDlg sets.
                case StandardSetupAction.StandardSetupActionUninstall:
                    {
                        SelfVoicingElementId titleId = SelfVoicingElementId.Unknown;
                        SelfVoicingElementId closingId = SelfVoicingElementId.Unknown;
                        var extraString = "";

                        if (UIDisplayState.DisplayStateSetupAction == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductUninstallWelcomeText;
                            closingId = SelfVoicingElementId.OptionsInstructText;
                        }
                        else if (UIDisplayState.DisplayStateProgress == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductUninstallPerformText;
                            closingId = SelfVoicingElementId.CancelInstructText;
                        }
                        else if (UIDisplayState.DisplayStateCancel == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductUninstallCancelText;
                            closingId = SelfVoicingElementId.EndInstructText;
                        }
                        else if (UIDisplayState.DisplayStateComplete == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductUninstallCompleteText;
                            closingId = SelfVoicingElementId.EndInstructText;
                        }
                        else if (UIDisplayState.DisplayStateError == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductUninstallErrorText;
                            closingId = SelfVoicingElementId.EndInstructText;
                            extraString = ErrorSection.StatusTextBlock.Text;
                        }
                        else
                        {
                            throw new InvalidOperationException();
                        }

                        var selfVoicingJobs = new SelfVoicingJob[]
                        {
                            new SelfVoicingJob(SelfVoicingElementId.ProductUninstallDlgTitle),
                            new SelfVoicingJob(titleId), new SelfVoicingJob(closingId), new SelfVoicingJob(extraString)
                        };

                        return selfVoicingJobs;
                    }
                // Same pattern with layout ids; the first screen ends with the begin instruction.
                case StandardSetupAction.StandardSetupActionLayout:
                    {
                        SelfVoicingElementId titleId = SelfVoicingElementId.Unknown;
                        SelfVoicingElementId closingId = SelfVoicingElementId.Unknown;
                        var extraString = "";

                        if (UIDisplayState.DisplayStateSetupAction == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductLayoutWelcomeText;
                            closingId = SelfVoicingElementId.BeginInstructText;
                        }
                        else if (UIDisplayState.DisplayStateProgress == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductLayoutPerformText;
                            closingId = SelfVoicingElementId.CancelInstructText;
                        }
                        else if (UIDisplayState.DisplayStateCancel == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductLayoutCancelText;
                            closingId = SelfVoicingElementId.EndInstructText;
                        }
                        else if (UIDisplayState.DisplayStateComplete == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductLayoutCompleteText;
                            closingId = SelfVoicingElementId.EndInstructText;
                        }
                        else if (UIDisplayState.DisplayStateError == m_displayState)
                        {
                            titleId = SelfVoicingElementId.ProductLayoutErrorText;
                            closingId = SelfVoicingElementId.EndInstructText;
                            extraString = ErrorSection.StatusTextBlock.Text;
                        }
                        else
                        {
                            throw new InvalidOperationException();
                        }

                        var selfVoicingJobs = new SelfVoicingJob[]
                        {
                            new SelfVoicingJob(SelfVoicingElementId.ProductLayoutDlgTitle),
                            new SelfVoicingJob(titleId), new SelfVoicingJob(closingId), new SelfVoicingJob(extraString)
                        };

                        return selfVoicingJobs;
                    }
                // Reached only for an action outside the four, which SetupPrimaryButton already
                // rejects during construction.
                default:
                    {

                        var selfVoicingJobs = new SelfVoicingJob[]
                        {
                            new SelfVoicingJob(SelfVoicingElementId.Unknown)
                        };

                        return selfVoicingJobs;

                    }
            }
        }

        /// <summary>
        /// Maps the control that just gained focus to what should be spoken, comparing it with
        /// Equals against each known control. Uninstall checkboxes are voiced as their label
        /// followed by their current checked state. The progress bar is voiced as its name followed
        /// by the latest band recorded by SetProgress. A null element, or any control not listed,
        /// gives a single Unknown job.
        /// </summary>
        protected override SelfVoicingJob[] GetControlSelfVoicingJobs(object element)
        {

            if (element != null)
            {
                if (element.Equals(LicenseAgreementSection.LicenseAgreementTextbox))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.LicenseReadOnlyEdit) };
                }
                else if (element.Equals(LicenseAgreementSection.AcceptCheckbox))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(GetLicenseAcceptCheckboxSelfVoicingElementId()) };
                }
                else if (element.Equals(SetupDlgButtons.PrimaryButton))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(GetPrimaryButtonSelfVoicingElementId()) };
                }
                else if (element.Equals(SetupDlgButtons.CancelButton))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(GetSecondaryButtonSelfVoicingElementId()) };
                }
                else if (element.Equals(UninstallOptionsSection.RemoveSharedCheckbox))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.ProductRemoveSharedComponentsLabel),
                                                new SelfVoicingJob (GetRemoveSharedCheckboxSelfVoicingElementId())};
                }
                else if (element.Equals(UninstallOptionsSection.RemoveUserSettingsCheckbox))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.RemoveUserSettingsLabel),
                                                new SelfVoicingJob (GetRemoveUserSettingsCheckboxSelfVoicingElementId())};
                }
                else if (element.Equals(ProgressSection.ProgressBar))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.ProgressBar),new SelfVoicingJob (m_currentProgressPercentSelfVoicingId)};
                }
            }

            return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.Unknown) };
        }
		
        /// <summary>
        /// In the Cancel, Complete and Error states this button closes the window; before that it
        /// asks whether to cancel. The button is disabled only after the user confirms, so a
        /// declined prompt leaves it usable for another try.
        /// </summary>
        private void SecondaryButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            switch (m_displayState)
            {
                case UIDisplayState.DisplayStateCancel:
                case UIDisplayState.DisplayStateComplete:
                case UIDisplayState.DisplayStateError:
                    {
                        // Close goes through DlgOnClosing, so it succeeds only once SetupComplete
                        // has been called.
                        Close();
                        break;
                    }
                default:
                    {
                        HandleCancel(this);
                        if (m_isCancelled)
                        {
                            SetupDlgButtons.CancelButton.IsEnabled = false;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Turns the fixed primary action into setup data for the interface queue. The uninstall
        /// options come from the checkboxes when their section is visible, and reading them also
        /// collapses that section. Otherwise they are copied unchanged from the data passed to the
        /// constructor. Setup is started before the switch to the progress screen, and the button
        /// is then disabled so it raises no further clicks.
        /// </summary>
        private void PrimaryButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var action = StandardSetupAction.StandardSetupActionUnknown;

            switch (m_primaryButtonAction)
            {
                case ButtonAction.ButtonActionInstall:
                    action = StandardSetupAction.StandardSetupActionInstall;
                    break;
                case ButtonAction.ButtonActionRepair:
                    action = StandardSetupAction.StandardSetupActionRepair;
                    break;
                case ButtonAction.ButtonActionUninstall:
                    action = StandardSetupAction.StandardSetupActionUninstall;
                    break;
                case ButtonAction.ButtonActionLayout:
                    action = StandardSetupAction.StandardSetupActionLayout;
                    break;
                // Any value outside the four button actions throws a plain Exception.
                default:
                    throw new Exception();
            }

            // A fresh object is filled here, so only the action and the two removal flags are set
            // on what the queue receives.
            var stdUIData = new ManagedStandardUIData();
            stdUIData.SetSetupAction(action);
            if (UninstallOptionsSection.IsVisible)
            {
                stdUIData.SetRemoveShared(UninstallOptionsSection.RemoveSharedCheckbox.IsChecked.Value);
                stdUIData.SetRemoveUserSettings(UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked.Value);
                UninstallOptionsSection.Visibility = Visibility.Collapsed;
            }
            else
            {
                var dataRemoveShared = false;
                m_givenData.GetRemoveShared(ref dataRemoveShared);

                var dataRemoveUserSettings = false;
                m_givenData.GetRemoveUserSettings(ref dataRemoveUserSettings);

                stdUIData.SetRemoveShared(dataRemoveShared);
                stdUIData.SetRemoveUserSettings(dataRemoveUserSettings);
            }

            m_mtaInterfaceQueue.StartSetup(stdUIData);

            TransitionToProgress();

            SetupDlgButtons.PrimaryButton.IsEnabled = false;
            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// Refuses every close until SetupComplete has set m_isSetupComplete. Until then, a close
        /// attempt, whether from the title bar or from Close, runs HandleCancel instead.
        /// HandleCancel shows the cancel prompt unless a cancel was already confirmed. The close
        /// stays refused whatever the user answers, and the window closes only on a later attempt
        /// after SetupComplete.
        /// </summary>
        private void DlgOnClosing(object sender, CancelEventArgs e)
        {
            var cancel = false;
            if (m_isSetupComplete)
            {
                cancel = false;
            }
            else
            {
                HandleCancel(this);
                cancel = true;
            }

            e.Cancel = cancel;
        }

        /// <summary>
        /// On the license screen, accepting the license is what enables the primary button, and
        /// unchecking disables it again; the change is then voiced.
        /// </summary>
        private void LicenseAgreementSectionOnAcceptCheckboxStateChangedEvent(bool isChecked)
        {
            SetupDlgButtons.PrimaryButton.IsEnabled = isChecked;
            CheckboxStateChangedEvent(isChecked);
        }

        /// <summary>
        /// Passes both buttons by reference to UIHelper.ResizeButtons once the window has loaded,
        /// after their localized captions were set during construction.
        /// </summary>
        private void DlgOnLoaded(object sender, RoutedEventArgs e)
        {
            UIHelper.ResizeButtons(ref SetupDlgButtons.PrimaryButton, ref SetupDlgButtons.CancelButton);
        }

        /// <summary>
        /// Moves from the first screen to the progress screen. The header and instruction are
        /// rewritten, the license section is hidden, and the progress section is shown with its
        /// focus voicing hooked up and the tab order reset. The display state must be Progress
        /// before the ticks start, because SetProgress voices bands only in that state. Focusing
        /// the bar last fires its focus handler, which voices the bar and the current band.
        /// </summary>
        private void TransitionToProgress()
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupPerformingString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, String.Format("{0}.", SetupDlgHeaderText.DlgWelcomeText.Text));
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Escape to Cancel.");

            // The uninstall options section is not hidden here; PrimaryButtonOnClick collapses it
            // before this call.
            LicenseAgreementSection.Visibility = Visibility.Collapsed;
            ProgressSection.Visibility = Visibility.Visible;

            ProgressSection.ProgressBar.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            ProgressSection.ProgressBar.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            KeyboardNavigation.SetTabIndex(ProgressSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(ProgressSection.ProgressBar, 4);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, 5);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 6);

            m_displayState = UIDisplayState.DisplayStateProgress;


            m_audioManager.BeginPlayingProgressTicks(m_progressTickMSInterval);
            ProgressSection.ProgressBar.Focus();
        }

        /// <summary>
        /// Builds the parts shared by every first screen. These are the primary button's action and
        /// caption, the localized Cancel caption, the banner image, and the welcome header at six
        /// units above the window font size. It also wires both buttons' click handlers and focus
        /// voicing. The banner path goes straight into new Uri, so it must be an absolute path or
        /// URI, or construction throws UriFormatException.
        /// </summary>
        private void SetupComponents()
        {
            SetupPrimaryButton();
            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Cancel", "Cancel");

            ImageBanner.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(m_bannerFilePath));


            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupWelcomeString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, String.Format("{0}.", SetupDlgHeaderText.DlgWelcomeText.Text));

            SetupDlgHeaderText.DlgWelcomeText.FontSize = this.FontSize + 6;

            SetupDlgButtons.PrimaryButton.Click += PrimaryButtonOnClick;
            SetupDlgButtons.CancelButton.Click += SecondaryButtonOnClick;

            SetStatusText("");
            SetupDlgButtons.PrimaryButton.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            SetupDlgButtons.PrimaryButton.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
            SetupDlgButtons.CancelButton.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            SetupDlgButtons.CancelButton.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
        }

        /// <summary>
        /// Shows a modal cancel prompt owned by window and acts on the answer; once a cancel is
        /// confirmed, every later call returns at once. Progress ticks stop while the prompt is
        /// open and restart afterwards if they had been playing, whatever the answer. Setup is
        /// paused through the interface queue for the same span, and the finally block lifts the
        /// pause even if ShowDialog throws. Only Yes ends setup with the cancel status, sets
        /// m_isCancelled and shows the cancelling status.
        /// </summary>
        private void HandleCancel(Window window)
        {
            if (m_isCancelled)
            {
                return;
            }

            var paused = false;
            if (m_audioManager.IsPlayingProgressTicks())
            {
                paused = true;
                m_audioManager.StopPlayingProgressTicks();
            }

            // Title element for the prompt's voicing; an action outside the four leaves it
            // Unknown.
            var titleElementId = SelfVoicingElementId.Unknown;
            switch (m_setupAction)
            {
                case StandardSetupAction.StandardSetupActionInstall:
                    titleElementId = SelfVoicingElementId.ProductInstallDlgTitle;
                    break;
                case StandardSetupAction.StandardSetupActionRepair:
                    titleElementId = SelfVoicingElementId.ProductRepairDlgTitle;
                    break;
                case StandardSetupAction.StandardSetupActionUninstall:
                    titleElementId = SelfVoicingElementId.ProductUninstallDlgTitle;
                    break;
                case StandardSetupAction.StandardSetupActionLayout:
                    titleElementId = SelfVoicingElementId.ProductLayoutDlgTitle;
                    break;
            }

            var messageDlg = new MessageDlg(Title, titleElementId, m_audioManager, m_useLargeFont) { Owner = window };

            messageDlg.InitCancelDlg();
            m_mtaInterfaceQueue.SetPauseSetup(true);
            try
            {
                messageDlg.ShowDialog();
            }
            finally
            {
                m_mtaInterfaceQueue.SetPauseSetup(false);
            }

            if (messageDlg.Result == MessageDlg.MessageDlgResult.Yes)
            {
                m_mtaInterfaceQueue.EndSetup(EndSetupStatus.EndSetupStatusCancel);
                m_isCancelled = true;
                SetStatusText(Localizer.Localize("Cancelling..."));
            }

            if (paused)
            {
                m_audioManager.BeginPlayingProgressTicks(m_progressTickMSInterval);
            }
        }

        /// <summary>
        /// Reads the setup action again from the given data, fixes the primary button's action from
        /// it and sets its caption. Any action outside the four throws ArgumentException, which
        /// aborts construction.
        /// </summary>
        private void SetupPrimaryButton()
        {
            var standardSetupAction = StandardSetupAction.StandardSetupActionUnknown;
            m_givenData.GetSetupAction(ref standardSetupAction);
            switch (standardSetupAction)
            {
                case StandardSetupAction.StandardSetupActionInstall:
                {
                    m_primaryButtonAction = ButtonAction.ButtonActionInstall;
                    break;
                }
                case StandardSetupAction.StandardSetupActionRepair:
                {
                    m_primaryButtonAction = ButtonAction.ButtonActionRepair;
                    break;
                }
                case StandardSetupAction.StandardSetupActionUninstall:
                {
                    m_primaryButtonAction = ButtonAction.ButtonActionUninstall;
                    break;
                }
                case StandardSetupAction.StandardSetupActionLayout:
                {
                    m_primaryButtonAction = ButtonAction.ButtonActionLayout;
                    break;
                }
                default:
                {
                    throw new ArgumentException();
                }
            }
            SetupDlgButtons.PrimaryButton.Content = UIHelper.CreateStandardSetupActionString(standardSetupAction);
        }
        
        /// <summary>
        /// Voices the primary button by the setup action read at construction; any other action
        /// gives Unknown.
        /// </summary>
        private SelfVoicingElementId GetPrimaryButtonSelfVoicingElementId()
        {
            switch (m_setupAction)
            {
                case StandardSetupAction.StandardSetupActionInstall:
                    return SelfVoicingElementId.InstallButton;
                case StandardSetupAction.StandardSetupActionRepair:
                    return SelfVoicingElementId.RepairButton;
                case StandardSetupAction.StandardSetupActionUninstall:
                    return SelfVoicingElementId.UninstallButton;
                case StandardSetupAction.StandardSetupActionLayout:
                    return SelfVoicingElementId.LayoutButton;
            }

            return SelfVoicingElementId.Unknown;
        }

        /// <summary>
        /// Chooses by the final state recorded by SetupComplete rather than by m_displayState. The
        /// button is voiced as Close only after SetupComplete reports complete, cancelled or
        /// failed. Before that it is voiced as Cancel, even if a Show method has already relabelled
        /// it Close.
        /// </summary>
        private SelfVoicingElementId GetSecondaryButtonSelfVoicingElementId()
        {
            switch (m_setupCompleteState)
            {
                case UISetupState.UISetupStateComplete:
                case UISetupState.UISetupStateCancelled:
                case UISetupState.UISetupStateFailed: 
					return SelfVoicingElementId.CloseButton;
					
                default:
					return SelfVoicingElementId.CancelButton;
            }
        }

        /// <summary>
        /// This lookup and the two below read the checkbox state at the moment of voicing, so the
        /// spoken state matches what is shown; IsChecked.Value requires each checkbox to hold a
        /// non-null state.
        /// </summary>
        private SelfVoicingElementId GetLicenseAcceptCheckboxSelfVoicingElementId()
        {
            return (LicenseAgreementSection.AcceptCheckbox.IsChecked.Value ? SelfVoicingElementId.LicenseCheckboxTextChecked : SelfVoicingElementId.LicenseCheckboxTextNotChecked);
        }

        private SelfVoicingElementId GetRemoveSharedCheckboxSelfVoicingElementId()
        {
            return (UninstallOptionsSection.RemoveSharedCheckbox.IsChecked.Value ? SelfVoicingElementId.RemoveSharedComponentsChecked : SelfVoicingElementId.RemoveSharedComponentsNotChecked);
        }

        private SelfVoicingElementId GetRemoveUserSettingsCheckboxSelfVoicingElementId()
        {
            return (UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked.Value ? SelfVoicingElementId.RemoveUserSettingsChecked : SelfVoicingElementId.RemoveUserSettingsNotChecked);
        }

        /// <summary>
        /// Shared handler for the license checkbox and both uninstall checkboxes. It stops any
        /// speech in progress so the new state is heard at once. It picks between the
        /// LicenseCheckboxText checked and not-checked ids from the bool alone.
        /// </summary>
        private void CheckboxStateChangedEvent(bool isChecked)
        {
            var checkboxSelfVoicingElementId = (isChecked ? SelfVoicingElementId.LicenseCheckboxTextChecked : SelfVoicingElementId.LicenseCheckboxTextNotChecked);

            m_audioManager.StopPlayingSelfVoicingAudio();
            m_audioManager.AddSelfVoicingJobs(new SelfVoicingJob[]
                {new SelfVoicingJob(checkboxSelfVoicingElementId)});
        }

        /// <summary>
        /// Percent that the next progress announcement waits for. Starting at 10 means values from
        /// 0 to 9 are never voiced, and SetProgress raises it band by band up to 110.
        /// </summary>
        private int m_nextSpokenProgressPercent = 10;
        /// <summary>
        /// Latest band reached, voiced when the progress bar gets focus; Percent0 covers the time
        /// before the first band.
        /// </summary>
        private SelfVoicingElementId m_currentProgressPercentSelfVoicingId = SelfVoicingElementId.Percent0;
        /// <summary>
        /// Every dialog starts on its first screen; only TransitionToProgress and the Show methods
        /// change this.
        /// </summary>
        private UIDisplayState m_displayState = UIDisplayState.DisplayStateSetupAction;
    }
}
