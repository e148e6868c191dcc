/*
 * Drives a setup dialog through its stages: choosing an action, progress, and a cancelled,
 * completed or failed end. Each stage is set up by toggling section visibility, header texts, tab
 * order and button states, and is recorded in m_displayState. The primary button packs the chosen
 * action and uninstall options into a ManagedStandardUIData and passes it to
 * m_mtaInterfaceQueue.StartSetup before switching to progress. The cancel button and window
 * closing both go through HandleCancel, which pauses the queue around a modal confirmation. The
 * public SetProgress, SetupComplete, SetStatusText and Show methods report setup results, and self
 * voicing reads m_displayState, m_setupAction and checkbox states to choose audio cues.
 */
using ManagedSetupSupport;
using ManagedSetupSupport.Standard;
using ManagedSetupSupport.UI;
using ManagedSetupUI.Audio;
using SetupResourceId;
using StandardSetupTypeLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using LocalizerDotNetAPI;

namespace ManagedSetupUI.Dialogs
{
	/// <summary>
	/// Interaction logic for SetupDlg.xaml
	/// </summary>
	public partial class SetupDlg
	{
		/// <summary>
		/// Action bound to the primary button; PrimaryButtonOnClick maps each named value
		/// one-to-one onto a StandardSetupAction and throws for ButtonActionUnknown.
		/// </summary>
		protected enum ButtonAction
		{
			ButtonActionUnknown,
			ButtonActionInstall,
			ButtonActionRepair,
			ButtonActionUninstall,
			ButtonActionLayout
		}

		/// <summary>
		/// Stage the dialog is showing; the voicing methods pick their cues from it, and
		/// GetWindowDescriptionSelfVoicingJobs throws InvalidOperationException for
		/// DisplayStateUnknown.
		/// </summary>
		private enum UIDisplayState
		{
			DisplayStateUnknown,
			DisplayStateSetupAction,
			DisplayStateProgress,
			DisplayStateCancel,
			DisplayStateComplete,
            DisplayStateError
		}

        /// <summary>
        /// Interval in milliseconds passed to BeginPlayingProgressTicks, so a tick plays every 5
        /// seconds while progress is shown.
        /// </summary>
        private const int m_progressTickMSInterval = 5000;

        /// <summary>
        /// Size used to increase welcome text from default Window font on demand.
        /// </summary> 
        private const double welcomeTextFontSizeIncrease = 6;

        /// <summary>
        /// Queue for Progress() messages from the setup logic in the MTA to the UI logic in the STA.
        /// </summary>
        private UIMTAInterfaceQueue m_mtaInterfaceQueue;
		/// <summary>
		/// Read only by PrimaryButtonOnClick to decide which setup action is started.
		/// </summary>
		private ButtonAction m_primaryButtonAction;
		private string m_productName;
		private string m_companyName;
		private string m_bannerFilePath;
		/// <summary>
		/// Set once the user confirms cancellation in HandleCancel; afterwards HandleCancel returns
		/// at once and the cancel button stays disabled.
		/// </summary>
		private bool m_isCancelled;
		/// <summary>
		/// Set by SetupComplete; DlgOnClosing lets the window close only after this is true.
		/// </summary>
		private bool m_isSetupComplete;
		/// <summary>
		/// End state passed to SetupComplete; it decides whether the secondary button is voiced as
		/// Close or Cancel.
		/// </summary>
		private UISetupState m_setupCompleteState;
        /// <summary>
        /// Initial uninstall options; they seed the checkboxes and are sent unchanged when the
        /// options section is not visible.
        /// </summary>
        private ManagedStandardUIData m_givenData;
        /// <summary>
        /// Lowest progress percent that may produce the next spoken cue; SetProgress raises it in
        /// steps of ten and finally to 110 so nothing more is spoken.
        /// </summary>
        private int m_nextSpokenProgressPercent = 0;
        /// <summary>
        /// Latest percent cue chosen by SetProgress; it stays Unknown below 10 percent and is also
        /// spoken when the progress bar gets focus.
        /// </summary>
        private SelfVoicingElementId m_currentProgressPercentSelfVoicingId = SelfVoicingElementId.Unknown;
        /// <summary>
        /// Setup action used to build the header strings, the window title cue and the primary
        /// button cue.
        /// </summary>
        private StandardSetupAction m_setupAction;
        private bool m_useLargeFont = false;
        /// <summary>
        /// Current stage; ShowCancel, ShowComplete, ShowError and TransitionToProgress each set it
        /// after changing the controls.
        /// </summary>
        private UIDisplayState m_displayState;

        /// <summary>
        /// Add values to setup UI window after XAML has initialized the UI state.
        /// </summary>
        public void InitSetupDlg()
		{
		    // Plain setup flow with no license or options section; only the two buttons get tab
		    // indexes here.
		    SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to begin.");

            // Set the order keyboard navigation visits these controls.
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, 2);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 3);
        }

		/// <summary>
		/// Add values to setup UI window with accept license agreement check after XAML has initialized the UI state.
		/// </summary>
		public void InitLicenseSetupDlg(string licenseFilePath)
		{
			// The instruction text changes because the primary button stays disabled until the
			// license checkbox is ticked.
			SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Spacebar to accept the License Agreement followed by Enter to begin.");

			// The license text is loaded before the section is made visible, so the textbox
			// already holds it when it first appears.
			LicenseAgreementSection.LoadLicenseFile(licenseFilePath);
			LicenseAgreementSection.Visibility = Visibility.Visible;
			// Ticking or clearing the accept checkbox enables or disables the primary button and
			// plays the checked or unchecked cue.
			LicenseAgreementSection.AcceptCheckboxStateChangedEvent += LicenseAgreementSectionOnAcceptCheckboxStateChangedEvent;

			// Set the order keyboard navigation visits these controls. 
			KeyboardNavigation.SetTabIndex(SetupDlgHeaderText.DlgWelcomeText, 1);
            // Tab order runs header texts, accept checkbox, primary and cancel buttons, and the
            // license textbox last at 6, so Enter and Spacebar targets are reached before the long
            // text.
            KeyboardNavigation.SetTabIndex(SetupDlgHeaderText.DlgInstructText, 2);
            KeyboardNavigation.SetTabIndex(LicenseAgreementSection.AcceptCheckbox, 3);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, 4);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 5);
            KeyboardNavigation.SetTabIndex(LicenseAgreementSection.LicenseAgreementTextbox, 6);

            // Disable install button initially until user accepts license agreement.
            SetupDlgButtons.PrimaryButton.IsEnabled = false;

            // Keyboard focus and key down events used to produce self voicing for the license agreement textbox.
            LicenseAgreementSection.LicenseAgreementTextbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            // Entering the textbox voices it as a read-only edit via GetControlSelfVoicingJobs;
            // leaving it goes to the lost-focus handler.
            LicenseAgreementSection.LicenseAgreementTextbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
            // KeyDown lets the license be read aloud with Ctrl+P while the textbox has focus.
            LicenseAgreementSection.LicenseAgreementTextbox.KeyDown += LicenseAgreementTextbox_KeyDown;

            // Keyboard focus events used to produce self voicing for the license accept checkbox.
            LicenseAgreementSection.AcceptCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            // Focus on the checkbox speaks its current checked or unchecked state through
            // GetLicenseAcceptCheckboxSelfVoicingElementId.
            LicenseAgreementSection.AcceptCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
        }

        /// <summary>
        /// Modifiers is tested with HasFlag, so any combination that includes Control works;
        /// Ctrl+Shift+P also starts reading.
        /// </summary>
        private void LicenseAgreementTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard handler to read the license file when CTRL-P is pressed.
            if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.P)
            {
                // Speech in progress is stopped first, so the license reading starts now instead
                // of waiting behind queued cues.
                m_audioManager.StopPlayingSelfVoicingAudio();
                m_audioManager.AddSelfVoicingJobs(new SelfVoicingJob[]
                {
                    new SelfVoicingJob(SelfVoicingElementId.EULA)
                });
            }
        }

        /// <summary>
        /// Add values to setup UI window with uninstall options after XAML has initialized the UI state.
        /// </summary>
        public void InitUninstallOptionsSetupDlg(bool shouldDisplayRemoveUserSettingsOption)
		{
			// Options flow for uninstall; the checkboxes are filled from m_givenData before their
			// events are wired.
			SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Select options, then press Enter to begin.");

			// Uses m_productName and m_companyName, so those fields must be filled before this
			// call.
			UninstallOptionsSection.InitSection(m_productName, m_companyName);
			UninstallOptionsSection.Visibility = Visibility.Visible;

			bool removeShared;
			// GetRemoveShared writes through an out parameter, so removeShared needs no initial
			// value.
			m_givenData.GetRemoveShared(out removeShared);

			UninstallOptionsSection.RemoveSharedCheckbox.IsChecked = removeShared;

			// The ref parameter needs an initialized variable; false stays in place if the call
			// does not assign it.
			bool removeUserSettings = false;
			m_givenData.GetRemoveUserSettings(ref removeUserSettings);
			UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked = removeUserSettings;

            // Events to trigger cues for the choice.
			UninstallOptionsSection.RemoveSharedCheckboxStateChangedEvent += CheckboxStateChangedEvent;
            // Focus on a checkbox speaks its label followed by its state; see
            // GetControlSelfVoicingJobs.
            UninstallOptionsSection.RemoveSharedCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            UninstallOptionsSection.RemoveSharedCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            // Events to trigger cues for the choice.
			UninstallOptionsSection.RemoveUserSettingsCheckboxStateChangedEvent += CheckboxStateChangedEvent;
            // Same wiring as the shared-components checkbox: a state change plays a cue, and focus
            // speaks the label and state.
            UninstallOptionsSection.RemoveUserSettingsCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            UninstallOptionsSection.RemoveUserSettingsCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            // When the user settings option is hidden, its checkbox keeps the value loaded from the
            // given data, which is still sent when setup starts.
            if (!shouldDisplayRemoveUserSettingsOption)
			{
				// Both the label text and the checkbox are collapsed so the option is neither seen
				// nor reached by Tab.
				UninstallOptionsSection.RemoveUserSettingsCheckboxText.Visibility = Visibility.Collapsed;
				UninstallOptionsSection.RemoveUserSettingsCheckbox.Visibility = Visibility.Collapsed;
			}
		}

        /// <summary>
        /// Call from the MTA to transition the UI to a completed state.
        /// </summary>
        /// <param name="state">The state at which setup reached after it is complete.</param>
        public void SetupComplete(UISetupState state)
		{
			// m_isSetupComplete is set first so a later close attempt no longer goes through the
			// cancel prompt in DlgOnClosing.
			m_isSetupComplete = true;
			m_setupCompleteState = state;
            // Forcing 100 percent fills the bar and, while the progress stage is active, queues
            // the Percent100 cue even if the last report was lower.
            SetProgress(100);
            // Ticks stop here because no further progress will be reported.
            m_audioManager.StopPlayingProgressTicks();
        }

        /// <summary>
        /// Call from the MTA to update the status text.
        /// </summary>
        /// <param name="text">The current status to  write in the UI.</param>
        public void SetStatusText(string text)
		{
            // The text is inserted into a localized format; an empty string, as SetupComponents
            // passes, leaves only the localized "Status: " prefix.
            string message = string.Format(Localizer.Localize("Status: {0}"), text);
            ProgressSection.StatusTextBlock.Text = message;
        }

        /// <summary>
        /// Update the UI progress to reflect that the setup is at the given percent progress.
        /// </summary>
        /// <param name="progressPercent">The current progress of the setup. Must be in the range 0-100.</param>
		public void SetProgress(uint progressPercent)
		{
			// The bar always shows the exact value; only the spoken cues are limited to
			// ten-percent steps.
			ProgressSection.ProgressBar.Value = progressPercent;

            // Cues play only when progress reaches the threshold. For example, after 25 percent
            // speaks Percent20 and sets the threshold to 30, a report of 27 is skipped and 34
            // speaks Percent30.
            if (progressPercent >= m_nextSpokenProgressPercent)
            {
                // Stays Unknown below 10 percent, so early reports speak nothing and leave the
                // threshold unchanged.
                SelfVoicingElementId percentSelfVoicingID = SelfVoicingElementId.Unknown;

                // Speak a cue for various progress amounts. Pattern repeats so ranges of 10 to 19, 20 to 29 etc all will speak the same cue number.
                if (progressPercent >= 10 && progressPercent < 20)
                {
                    percentSelfVoicingID = SelfVoicingElementId.Percent10;
                    // Each branch also raises the threshold to the next multiple of ten. A jump
                    // from 15 to 55 speaks only Percent50, so the cues in between are skipped.
                    m_nextSpokenProgressPercent = 20;
                }
                else if (progressPercent >= 20 && progressPercent < 30)
                {
                    percentSelfVoicingID = SelfVoicingElementId.Percent20;
                    m_nextSpokenProgressPercent = 30;
                }
                else if (progressPercent >= 30 && progressPercent < 40)
                {
                    percentSelfVoicingID = SelfVoicingElementId.Percent30;
                    m_nextSpokenProgressPercent = 40;
                }
                else if (progressPercent >= 40 && progressPercent < 50)
                {
                    percentSelfVoicingID = SelfVoicingElementId.Percent40;
                    m_nextSpokenProgressPercent = 50;
                }
                else if (progressPercent >= 50 && progressPercent < 60)
                {
                    percentSelfVoicingID = SelfVoicingElementId.Percent50;
                    m_nextSpokenProgressPercent = 60;
                }
                else if (progressPercent >= 60 && progressPercent < 70)
                {
                    percentSelfVoicingID = SelfVoicingElementId.Percent60;
                    m_nextSpokenProgressPercent = 70;
                }
                else if (progressPercent >= 70 && progressPercent < 80)
                {
                    percentSelfVoicingID = SelfVoicingElementId.Percent70;
                    m_nextSpokenProgressPercent = 80;
                }
                else if (progressPercent >= 80 && progressPercent < 90)
                {
                    percentSelfVoicingID = SelfVoicingElementId.Percent80;
                    m_nextSpokenProgressPercent = 90;
                }
                else if (progressPercent >= 90 && progressPercent < 100)
                {
                    percentSelfVoicingID = SelfVoicingElementId.Percent90;
                    m_nextSpokenProgressPercent = 100;
                }
                else if (progressPercent >= 100 && m_currentProgressPercentSelfVoicingId != SelfVoicingElementId.Percent100)
                {
                    // The check on the current cue keeps Percent100 from being chosen twice, for
                    // example when a report of 100 is followed by SetupComplete.
                    percentSelfVoicingID = SelfVoicingElementId.Percent100;

                    // Set the next spoken progress number higher than the max so we stop speaking progress since we are done.
                    m_nextSpokenProgressPercent = 100 + 10; 
                }

                if (percentSelfVoicingID != SelfVoicingElementId.Unknown)
                {
                    // The current cue is stored even when nothing is spoken, so focusing the
                    // progress bar later still announces the latest percentage.
                    m_currentProgressPercentSelfVoicingId = percentSelfVoicingID;

                    // Only queue the self voicing cue if the dlg is active. 
                    // Cues may be queued asynchrously by the thread handling the setup progress().
                    // If we are in progress dlg state and the dlg is Window.IsActive.
                    if (m_displayState == UIDisplayState.DisplayStateProgress && IsActive)
                    {
                        // A cue is queued only in the progress stage while the window is active.
                        // Reports that arrive earlier or while another window is in front update
                        // the bar silently.
                        m_audioManager.AddSelfVoicingJobs(new SelfVoicingJob[]
                        {
                            new SelfVoicingJob(m_currentProgressPercentSelfVoicingId)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Change the Dlg to a state indicating that the operation was cancelled.
        /// If the Dlg was showing another state, then the Dlg will be closed on the next show cancel call.
        /// </summary>
		public void ShowCancel()
		{
			// Only a dialog in the progress stage switches to the cancelled view. In any other
			// stage Close is called, which still goes through the window's closing logic.
			if (m_displayState == UIDisplayState.DisplayStateProgress)
			{
                SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupCancelledString(m_productName, m_setupAction);
                // The automation name is set to the new header text so screen readers announce the
                // cancelled message rather than the previous one.
                SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);

                SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to close the setup.");

                ProgressSection.Visibility = Visibility.Collapsed;

                // The primary button is collapsed and the cancel button becomes Close, enabled
                // again in case an earlier cancel confirmation disabled it.
                SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;

                SetupDlgButtons.CancelButton.IsEnabled = true;
                SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
                SetupDlgButtons.CancelButton.Focus();

                // Tab index 3 moves Close back up to where it sat in the first stage; it was 6
                // during progress.
                KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 3);

                // The stage is set before voicing so SelfVoiceEntireWindow describes the cancelled
                // view.
                m_displayState = UIDisplayState.DisplayStateCancel;

                SelfVoiceEntireWindow();
            }
			else
			{
				Close();
			}
		}

        /// <summary>
        /// Change the Dlg to a state indicating that the operation was completed successfully.
        /// </summary>
		public void ShowComplete()
		{
            // Same layout change as ShowCancel, but it runs from any stage and uses the completed
            // header text.
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupCompletedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);

            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to close the setup.");

            ProgressSection.Visibility = Visibility.Collapsed;

            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;

            // The button is re-enabled because a confirmed cancel may have disabled it, and focus
            // moves to it so Enter closes the window.
            SetupDlgButtons.CancelButton.IsEnabled = true;
			SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
			SetupDlgButtons.CancelButton.Focus();

            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 3);

            // Setting DisplayStateComplete makes SecondaryButtonOnClick close the window instead
            // of asking to cancel.
            m_displayState = UIDisplayState.DisplayStateComplete;

            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// Change the Dlg to a state indicating that the operation failed.
        /// </summary>
        /// <param name="error">The error text reported by the setup</param>
		public void ShowError(string error)
        {
            // The failed header replaces the welcome or progress text, and its automation name is
            // updated to match.
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupFailedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);

            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to close the setup.");

            ProgressSection.Visibility = Visibility.Collapsed;
            // The error section replaces the progress section and shows the error text passed in.
            ErrorSection.Visibility = Visibility.Visible;

            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;

            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();

            ErrorSection.StatusTextBlock.Text = error;

            // The error text comes before Close in tab order, so keyboard users reach the message
            // first.
            KeyboardNavigation.SetTabIndex(ErrorSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 4);

            // In the error stage the window description voices the error text as its last item;
            // see GetWindowDescriptionSelfVoicingJobs.
            m_displayState = UIDisplayState.DisplayStateError;
            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// Called by SelfVoicingWindow base class to add self voicing elements for the window description.
        /// </summary>
        protected override SelfVoicingJob[] GetWindowDescriptionSelfVoicingJobs()
        {
            // Each action branch fills these three values, and only the error stage gives
            // statusText non-empty text.
            SelfVoicingElementId titleElementId, infoElementId, instructionElementId;
            string statusText;
            // Every recognised action returns four jobs in the same order: dialog title, stage
            // text, instruction and status text.
            switch (m_setupAction)
            {
                case StandardSetupAction.StandardSetupActionInstall:
                    titleElementId = SelfVoicingElementId.Unknown;
                    instructionElementId = SelfVoicingElementId.Unknown;
                    statusText = "";

                    if (m_displayState == UIDisplayState.DisplayStateSetupAction)
                    {
                        titleElementId = SelfVoicingElementId.ProductInstallWelcomeText;
                        // On install, the instruction cue depends on whether the license section
                        // is visible: the Spacebar-then-Enter instruction or the plain Enter
                        // instruction.
                        instructionElementId = LicenseAgreementSection.IsVisible ? SelfVoicingElementId.LicenseInstructText : SelfVoicingElementId.BeginInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateProgress)
                    {
                        titleElementId = SelfVoicingElementId.ProductInstallPerformText;
                        instructionElementId = SelfVoicingElementId.CancelInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCancel)
                    {
                        titleElementId = SelfVoicingElementId.ProductInstallCancelText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateComplete)
                    {
                        titleElementId = SelfVoicingElementId.ProductInstallCompleteText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateError)
                    {
                        titleElementId = SelfVoicingElementId.ProductInstallErrorText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                        statusText = ErrorSection.StatusTextBlock.Text;
                    }
                    else
                    {
                        // A dialog still in DisplayStateUnknown has no description, so the call
                        // fails rather than speaking partial cues.
                        throw new InvalidOperationException();
                    }

                    // The fourth job is built from a string, so the error text reported to
                    // ShowError is spoken as is.
                    return new SelfVoicingJob[]
                    {
                        new SelfVoicingJob(SelfVoicingElementId.ProductInstallDlgTitle),
                        new SelfVoicingJob(titleElementId),
                        new SelfVoicingJob(instructionElementId),
                        new SelfVoicingJob(statusText),
                    };

                case StandardSetupAction.StandardSetupActionRepair:
                    titleElementId = SelfVoicingElementId.Unknown;
                    instructionElementId = SelfVoicingElementId.Unknown;
                    statusText = "";

                    if (m_displayState == UIDisplayState.DisplayStateSetupAction)
                    {
                        titleElementId = SelfVoicingElementId.ProductRepairWelcomeText;
                        instructionElementId = SelfVoicingElementId.BeginInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateProgress)
                    {
                        titleElementId = SelfVoicingElementId.ProductRepairPerformText;
                        instructionElementId = SelfVoicingElementId.CancelInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCancel)
                    {
                        titleElementId = SelfVoicingElementId.ProductRepairCancelText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateComplete)
                    {
                        titleElementId = SelfVoicingElementId.ProductRepairCompleteText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateError)
                    {
                        titleElementId = SelfVoicingElementId.ProductRepairErrorText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                        statusText = ErrorSection.StatusTextBlock.Text;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }

                    return new SelfVoicingJob[]
                    {
                        new SelfVoicingJob(SelfVoicingElementId.ProductRepairDlgTitle),
                        new SelfVoicingJob(titleElementId),
                        new SelfVoicingJob(instructionElementId),
                        new SelfVoicingJob(statusText),
                    };

                case StandardSetupAction.StandardSetupActionUninstall:
                    titleElementId = SelfVoicingElementId.Unknown;
                    instructionElementId = SelfVoicingElementId.Unknown;
                    statusText = "";

                    if (m_displayState == UIDisplayState.DisplayStateSetupAction)
                    {
                        titleElementId = SelfVoicingElementId.ProductUninstallWelcomeText;
                        // The uninstall welcome stage asks the user to pick options first,
                        // matching the text set in InitUninstallOptionsSetupDlg.
                        instructionElementId = SelfVoicingElementId.OptionsInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateProgress)
                    {
                        titleElementId = SelfVoicingElementId.ProductUninstallPerformText;
                        instructionElementId = SelfVoicingElementId.CancelInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCancel)
                    {
                        titleElementId = SelfVoicingElementId.ProductUninstallCancelText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateComplete)
                    {
                        titleElementId = SelfVoicingElementId.ProductUninstallCompleteText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateError)
                    {
                        titleElementId = SelfVoicingElementId.ProductUninstallErrorText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                        statusText = ErrorSection.StatusTextBlock.Text;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }

                    return new SelfVoicingJob[]
                    {
                        new SelfVoicingJob(SelfVoicingElementId.ProductUninstallDlgTitle),
                        new SelfVoicingJob(titleElementId),
                        new SelfVoicingJob(instructionElementId),
                        new SelfVoicingJob(statusText),
                    };

                case StandardSetupAction.StandardSetupActionLayout:
                    titleElementId = SelfVoicingElementId.Unknown;
                    instructionElementId = SelfVoicingElementId.Unknown;
                    statusText = "";

                    if (m_displayState == UIDisplayState.DisplayStateSetupAction)
                    {
                        titleElementId = SelfVoicingElementId.ProductLayoutWelcomeText;
                        instructionElementId = SelfVoicingElementId.BeginInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateProgress)
                    {
                        titleElementId = SelfVoicingElementId.ProductLayoutPerformText;
                        instructionElementId = SelfVoicingElementId.CancelInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCancel)
                    {
                        titleElementId = SelfVoicingElementId.ProductLayoutCancelText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateComplete)
                    {
                        titleElementId = SelfVoicingElementId.ProductLayoutCompleteText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateError)
                    {
                        titleElementId = SelfVoicingElementId.ProductLayoutErrorText;
                        instructionElementId = SelfVoicingElementId.EndInstructText;
                        statusText = ErrorSection.StatusTextBlock.Text;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }

                    return new SelfVoicingJob[]
                    {
                        new SelfVoicingJob(SelfVoicingElementId.ProductLayoutDlgTitle),
                        new SelfVoicingJob(titleElementId),
                        new SelfVoicingJob(instructionElementId),
                        new SelfVoicingJob(statusText),
                    };

                // An unrecognised action yields a single Unknown job instead of the four-part
                // description.
                default:
                    return new SelfVoicingJob[]
                    {
                        new SelfVoicingJob(SelfVoicingElementId.Unknown),
                    };
            }
        }

        /// <summary>
        /// The focused element is compared with each known control in turn; the first match decides
        /// the cues, and anything else gets a single Unknown job.
        /// </summary>
        protected override SelfVoicingJob[] GetControlSelfVoicingJobs(object element)
        {
            // The window in focus was the license agreement textbox for the license file with a check box
            if (element != null && element.Equals(LicenseAgreementSection.LicenseAgreementTextbox))
            {
                return new SelfVoicingJob[]
                {
                    new SelfVoicingJob(SelfVoicingElementId.LicenseReadOnlyEdit)
                };
            }

            // The window in focus checkbox meaning the user accepts the license agreement.
            if (element != null && element.Equals(LicenseAgreementSection.AcceptCheckbox))
            {
                // The state is read at focus time, so the cue reflects whether the license is
                // accepted at that moment.
                return new SelfVoicingJob[]
                {
                    new SelfVoicingJob(GetLicenseAcceptCheckboxSelfVoicingElementId())
                };
            }

            // The window in focus was the primary button.
            if (element != null && element.Equals(SetupDlgButtons.PrimaryButton))
            {
                return new SelfVoicingJob[]
                {
                    new SelfVoicingJob(GetPrimaryButtonSelfVoicingElementId()),
                };
            }

            // The window in focus was the secondary button.
            if (element != null && element.Equals(SetupDlgButtons.CancelButton))
            {
                // Whether this is voiced as Cancel or Close depends on m_setupCompleteState, not
                // on the button's current label.
                return new SelfVoicingJob[]
                {
                    new SelfVoicingJob(GetSecondaryButtonSelfVoicingElementId()),
                };
            }

            // The window in focus was the remove shared components uninstall option.
            if (element != null && element.Equals(UninstallOptionsSection.RemoveSharedCheckbox))
            {
                // Option checkboxes speak two jobs, the option label and then its checked state.
                return new SelfVoicingJob[]
                {
                    new SelfVoicingJob(SelfVoicingElementId.ProductRemoveSharedComponentsLabel),
                    new SelfVoicingJob(GetRemoveSharedCheckboxSelfVoicingElementId()),
                };
            }

            // The window in focus was the remove user settings uninstall option.
            if (element != null && element.Equals(UninstallOptionsSection.RemoveUserSettingsCheckbox))
            {
                return new SelfVoicingJob[]
                {
                    new SelfVoicingJob(SelfVoicingElementId.RemoveUserSettingsLabel),
                    new SelfVoicingJob(GetRemoveUserSettingsCheckboxSelfVoicingElementId()),
                };
            }

            // The window in focus was the progress bar.
            if (element != null && element.Equals(ProgressSection.ProgressBar))
            {
                // The progress bar speaks its name and then the latest percent cue, which is
                // Unknown until SetProgress has reached 10 percent.
                return new SelfVoicingJob[]
                {
                    new SelfVoicingJob(SelfVoicingElementId.ProgressBar),
                    new SelfVoicingJob(m_currentProgressPercentSelfVoicingId)
                };
            }

            // The element is not currently recogonized or not intended to have self voicing.
            return new SelfVoicingJob[]
            {
                new SelfVoicingJob(SelfVoicingElementId.Unknown),
            };
        }

        /// <summary>
        /// In the end stages the button reads Close and closes the window; in the earlier stages it
        /// runs the cancel confirmation.
        /// </summary>
        private void SecondaryButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
            {
                switch (m_displayState)
                {
                    case UIDisplayState.DisplayStateCancel:
                    case UIDisplayState.DisplayStateComplete:
                    case UIDisplayState.DisplayStateError:
                        Close();
                        break;
                    default:
                        HandleCancel(this);
                        // The button is disabled only if the user confirmed the cancel. Declining
                        // the prompt leaves it usable for another try.
                        if (m_isCancelled)
                        {
                            SetupDlgButtons.CancelButton.IsEnabled = false;
                        }
                        break;
                }
        }

            /// <summary>
            /// Starts setup with the action bound to the button, then switches the dialog to its
            /// progress stage.
            /// </summary>
            private void PrimaryButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
			{

			StandardSetupAction setupAction = StandardSetupAction.StandardSetupActionUnknown;
			switch (m_primaryButtonAction)
			{
				case ButtonAction.ButtonActionInstall:
					setupAction = StandardSetupAction.StandardSetupActionInstall;
					break;
				case ButtonAction.ButtonActionRepair:
					setupAction = StandardSetupAction.StandardSetupActionRepair;
					break;
				case ButtonAction.ButtonActionUninstall:
					setupAction = StandardSetupAction.StandardSetupActionUninstall;
					break;
				case ButtonAction.ButtonActionLayout:
					setupAction = StandardSetupAction.StandardSetupActionLayout;
					break;
				default:
					// An unmapped button action aborts here, before any data is sent to the queue.
					throw new Exception();
			}

			// Apply any setup options set in the UI.
			ManagedStandardUIData updatedUIData = new ManagedStandardUIData();
			updatedUIData.SetSetupAction(setupAction);

			if (UninstallOptionsSection.IsVisible)
			{
				// IsChecked is cast to bool, so both option checkboxes must be two-state with a
				// definite value when setup starts.
				updatedUIData.SetRemoveShared((bool)UninstallOptionsSection.RemoveSharedCheckbox.IsChecked);
				updatedUIData.SetRemoveUserSettings((bool)UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked);

				// The options section is collapsed once its values are read, so they cannot be
				// changed during progress.
				UninstallOptionsSection.Visibility = Visibility.Collapsed;
			}
			else
			{
				// The respective uninstall options were not visible so use the initial values for uninstall options given to us.
				bool removeShared = false;
                m_givenData.GetRemoveShared(out removeShared);
				updatedUIData.SetRemoveShared(removeShared);

				bool removeUserSettings = false;
                m_givenData.GetRemoveUserSettings(ref removeUserSettings);
                updatedUIData.SetRemoveUserSettings(removeUserSettings);
			}

			// Setup is started before the stage changes, so the queue already has the request when
			// progress controls appear.
			m_mtaInterfaceQueue.StartSetup(updatedUIData);

			// TransitionToProgress must run before SelfVoiceEntireWindow so the spoken description
			// and SetProgress cues use the progress stage.
			TransitionToProgress();

			// Disabling the primary button stops the same setup from being started twice.
			SetupDlgButtons.PrimaryButton.IsEnabled = false;

            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// The window may close only after SetupComplete. Any earlier attempt shows the cancel
        /// prompt and vetoes the close, even when the user confirms, so the window stays open until
        /// setup reports its end.
        /// </summary>
        private void DlgOnClosing(object sender, CancelEventArgs e)
        {
            bool cancel = false;
            
            // After completion e.Cancel stays false and the close goes through.
            if (m_isSetupComplete)
            {
                cancel = false;
            }
            else
            {
                // Once a cancel is confirmed, HandleCancel returns at once, so later close
                // attempts are vetoed without prompting again.
                HandleCancel(this);
                cancel = true;
            }

            e.Cancel = cancel;
        }

        private void LicenseAgreementSectionOnAcceptCheckboxStateChangedEvent(bool isChecked)
        {
            // The primary button follows the checkbox directly, so clearing the checkbox disables
            // it again.
            SetupDlgButtons.PrimaryButton.IsEnabled = isChecked;

            // Use the same event as gets triggered for other checkboxes to get consistent self voicing cues speak.
            CheckboxStateChangedEvent(isChecked);
        }

        private void DlgOnLoaded(object sender, RoutedEventArgs e)
        {
            // These buttons are located outside of the configurable area of the dlg so we must modify them here.
            UIHelper.ResizeButtons(ref SetupDlgButtons.PrimaryButton, ref SetupDlgButtons.CancelButton);
        }

		private void TransitionToProgress()
		{
            // The header now shows the performing text for m_setupAction, and its automation name
            // gets a trailing period added.
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupPerformingString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, string.Format("{0}.", SetupDlgHeaderText.DlgWelcomeText.Text));

            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Escape to Cancel.");

            // The license section is collapsed, so the license instruction is no longer chosen in
            // the install description.
            LicenseAgreementSection.Visibility = Visibility.Collapsed;
            ProgressSection.Visibility = Visibility.Visible;

            // Allow keyboard focus to follow to the progress control.
            ProgressSection.ProgressBar.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            ProgressSection.ProgressBar.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            // Put the status text to where the keyboard will tab to next rather than on top of it, as would be physically present.
            KeyboardNavigation.SetTabIndex(ProgressSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(ProgressSection.ProgressBar, 4);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, 5);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 6);

            // The stage is set before ticks start and focus moves, so SetProgress begins speaking
            // cues from here on.
            m_displayState = UIDisplayState.DisplayStateProgress;

            m_audioManager.BeginPlayingProgressTicks(m_progressTickMSInterval);
            // Moving focus to the bar raises its GotKeyboardFocus, which voices the bar and the
            // current percent.
            ProgressSection.ProgressBar.Focus();
        }

		private void SetupComponents()
		{
			// Sets up the primary button, labels, banner image, header text and click and focus
			// handlers for the first stage.
			SetupPrimaryButton();
			SetupDlgButtons.CancelButton.Content = Localizer.Localize("Cancel", "Cancel");

			// m_bannerFilePath must be a valid absolute path or URI; the Uri constructor throws
			// otherwise.
			ImageBanner.Source = new BitmapImage(new Uri(m_bannerFilePath));

            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupWelcomeString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, string.Format("{0}.", SetupDlgHeaderText.DlgWelcomeText.Text));
            // The welcome text is the window font size plus 6, so a 12-point window font gives an
            // 18-point heading.
            SetupDlgHeaderText.DlgWelcomeText.FontSize = FontSize + welcomeTextFontSizeIncrease;

            SetupDlgButtons.PrimaryButton.Click += PrimaryButtonOnClick;
			SetupDlgButtons.CancelButton.Click += SecondaryButtonOnClick;

            // Clears the status line to its bare prefix before any status is reported.
            SetStatusText("");

            // Keyboard focus change events used to produce self voicing for the buttons.
            SetupDlgButtons.PrimaryButton.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            SetupDlgButtons.PrimaryButton.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
            SetupDlgButtons.CancelButton.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            SetupDlgButtons.CancelButton.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
        }

        /// <summary>
        /// Asks the user to confirm cancelling in a modal dialog owned by window and ends setup
        /// only if they answer Yes.
        /// </summary>
        private void HandleCancel(Window window)
        {
            if (m_isCancelled)
            {
                // Don't handle cancel two times.
                return;
            }

            // Stop any ticks because we will show a new dlg.
            bool shouldResumeProgressTicks = false;

            // Ticks are stopped only if they were playing, and the flag remembers to restart them,
            // so the prompt is heard without ticks in the background.
            if (m_audioManager.IsPlayingProgressTicks())
            {
                shouldResumeProgressTicks = true;
                m_audioManager.StopPlayingProgressTicks();
            }

            SelfVoicingElementId windowTitle = SelfVoicingElementId.Unknown;
            // The prompt's title cue follows m_setupAction; an unknown action leaves it Unknown.
            switch (m_setupAction)
            {
                case StandardSetupAction.StandardSetupActionInstall:
                    windowTitle = SelfVoicingElementId.ProductInstallDlgTitle;
                    break;
                case StandardSetupAction.StandardSetupActionRepair:
                    windowTitle = SelfVoicingElementId.ProductRepairDlgTitle;
                    break;
                case StandardSetupAction.StandardSetupActionUninstall:
                    windowTitle = SelfVoicingElementId.ProductUninstallDlgTitle;
                    break;
                case StandardSetupAction.StandardSetupActionLayout:
                    windowTitle = SelfVoicingElementId.ProductLayoutDlgTitle;
                    break;
                default:
                    break;
            }

            MessageDlg messageDlg = new MessageDlg(Title, windowTitle, m_audioManager, m_useLargeFont)
            {
                Owner = window
            };

            messageDlg.InitCancelDlg();

            // Suspend setup signals while dlg is shown. We don't want setup cancelling while the cancel dlg is active.
            m_mtaInterfaceQueue.SetPauseSetup(true);
            try
            {
                messageDlg.ShowDialog();
            }
            finally
            {
                m_mtaInterfaceQueue.SetPauseSetup(false);
            }

            // Any answer other than Yes leaves setup running and m_isCancelled false, so the user
            // can be asked again later.
            if (messageDlg.Result == MessageDlg.MessageDlgResult.Yes)
            {
                // The cancel is handed to the queue, and the flag is set so SecondaryButtonOnClick
                // disables the button and further calls return early.
                m_mtaInterfaceQueue.EndSetup(EndSetupStatus.EndSetupStatusCancel);
                m_isCancelled = true;
                SetStatusText(Localizer.Localize("Cancelling..."));
            }

            if (shouldResumeProgressTicks)
            {
                // Ticks resume at the same 5-second interval whether or not the cancel was
                // confirmed.
                m_audioManager.BeginPlayingProgressTicks(m_progressTickMSInterval);
            }
        }

        /// <summary>
        /// Voices the primary button by the setup action it starts; an unrecognised action gives
        /// Unknown.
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
                default:
                    return SelfVoicingElementId.Unknown;
            }
        }

        private SelfVoicingElementId GetSecondaryButtonSelfVoicingElementId()
        {
            // Until SetupComplete stores one of the three end states, the button is voiced as
            // Cancel.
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
        /// A checked box gives the Checked cue, and an unchecked one gives the NotChecked cue.
        /// </summary>
        private SelfVoicingElementId GetLicenseAcceptCheckboxSelfVoicingElementId()
        {
            // The window in focus was the license agreement checkbox, the user needs to check this if they accept.
            return !LicenseAgreementSection.AcceptCheckbox.IsChecked.Value
                ? SelfVoicingElementId.LicenseCheckboxTextNotChecked
                : SelfVoicingElementId.LicenseCheckboxTextChecked;
        }

        /// <summary>
        /// Returns the checked or not-checked cue for the shared-components option, read when the
        /// box gets focus.
        /// </summary>
        private SelfVoicingElementId GetRemoveSharedCheckboxSelfVoicingElementId()
        {
            // The window in focus is the remove shared components checkbox.
            return !UninstallOptionsSection.RemoveSharedCheckbox.IsChecked.Value
                ? SelfVoicingElementId.RemoveSharedComponentsNotChecked
                : SelfVoicingElementId.RemoveSharedComponentsChecked;
        }

        /// <summary>
        /// Returns the checked or not-checked cue for the user-settings option, read when the box
        /// gets focus.
        /// </summary>
        private SelfVoicingElementId GetRemoveUserSettingsCheckboxSelfVoicingElementId()
        {
            // The window in focus is the remove user settings checkbox.
            return !UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked.Value
                ? SelfVoicingElementId.RemoveUserSettingsNotChecked
                : SelfVoicingElementId.RemoveUserSettingsChecked;
        }

        /// <summary>
        /// Shared by every checkbox change, including the license checkbox, so all toggles sound
        /// the same.
        /// </summary>
        private void CheckboxStateChangedEvent(bool isChecked)
        {
            // Produce cue for new state of the checkbox.
            SelfVoicingElementId cue = isChecked ? SelfVoicingElementId.CheckedCue : SelfVoicingElementId.UncheckedCue;

            // Speech in progress is cut off first, so the checked or unchecked cue plays at once
            // instead of after queued speech.
            m_audioManager.StopPlayingSelfVoicingAudio();
            m_audioManager.AddSelfVoicingJobs(new SelfVoicingJob[]
            {
                new SelfVoicingJob(cue)
            });
        }
    }
}
