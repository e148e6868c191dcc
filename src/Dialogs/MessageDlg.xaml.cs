/*
 * Shows one of five prompts (cancel confirmation, restart request, restart requirement, narrator
 * instruction or a caller-supplied error), each with its own button set, and reports which choice
 * ended it. The caller constructs the dialog, calls exactly one Init method, shows it, and reads
 * Result once it has closed. Each Init method sets the text, reveals one button section, picks
 * where the window is centered, sets the tab order and records a display state. Button handlers
 * store a result and close the window. OnWindowClosed fills in a default result from the display
 * state when the window closed without a button.
 */
using System.Speech.Synthesis;
using System.Windows;
using ManagedSetupSupport.UI;
using LocalizerDotNetAPI;

namespace ManagedSetupUI.Dialogs
{
    public partial class MessageDlg : CustomWindow
    {
        /// <summary>
        /// Records which Init method configured the dialog, so OnWindowClosed can choose a result
        /// when no button was pressed.
        /// </summary>
        private enum UIDisplayState
        {
            DisplayStateUnknown = 0,
            DisplayStateCancel,
            DisplayStateRestartRequest,
            DisplayStateRestartRequire,
            DisplayStateNarratorInstruct,
            DisplayStateError
        }
        /// <summary>
        /// Unknown stays the result when no button was clicked and no Init method ran first.
        /// </summary>
        public enum MessageDlgResult
        {
            Unknown = 0,
            Yes,
            No,
            Ok,
            Continue
        }

        /// <summary>
        /// Starts as Unknown, the enum default, until a button handler or OnWindowClosed sets it.
        /// </summary>
        private MessageDlgResult m_result;
        private UIDisplayState m_displayState;
        /// <summary>
        /// Only the narrator state uses it, and it must be non-null whenever
        /// InitNarratorInstructDlg is called or the dialog is closed in that state.
        /// </summary>
        private ManagedSetupUI.Audio.AudioManager m_audioManager;

        /// <summary>
        /// Handlers are attached for every button section, but only the section an Init method
        /// makes visible can be clicked. Tab index 1 puts the message text first; the Init methods
        /// number the buttons 2 and 3.
        /// </summary>
        public MessageDlg(string title, bool useLargeFont, UIMTAInterfaceQueue mtaInterfaceQueue, ManagedSetupUI.Audio.AudioManager audioManager) :
            base(useLargeFont, mtaInterfaceQueue)
        {
            this.InitializeComponent();
            m_audioManager = audioManager;
            this.Title = title;
            this.YesNoButtonsSection.YesButton.Click += new RoutedEventHandler(OnYesButtonClick);
            this.YesNoButtonsSection.NoButton.Click += new RoutedEventHandler(OnNoButtonClick);
            this.OkButtonSection.OKButton.Click += new RoutedEventHandler(OnOKButtonClick);
            this.ContinueButtonSection.ContinueButton.Click += new RoutedEventHandler(OnContinueButtonClick);
            System.Windows.Input.KeyboardNavigation.SetTabIndex(this.Textbox, 1);
        }

        /// <summary>
        /// Call this after Owner is set and before showing the window, because the helper reads
        /// Owner at this moment: without an owner the window is centered on the screen.
        /// </summary>
        public void InitCancelDlg()
        {
            Textbox.Text = Localizer.Localize("Are you sure you want to cancel?");
            InitYesNoDialog();
            m_displayState = UIDisplayState.DisplayStateCancel;
        }

        public void InitRestartRequestedDlg()
        {
            Textbox.Text = Localizer.Localize("The setup has made changes that require you to restart your computer. Would you like to restart now?");
            InitYesNoDialog();
            m_displayState = UIDisplayState.DisplayStateRestartRequest;
        }

        public void InitRestartRequiredDlg()
        {
            Textbox.Text = Localizer.Localize("The setup has made changes that require you to restart your computer. Choose OK to restart now.");
            InitOkButtonDlg();
            m_displayState = UIDisplayState.DisplayStateRestartRequire;
        }

        public void InitNarratorInstructDlg()
        {
            Textbox.Text = Localizer.Localize("To start Narrator for speech, press Control + Windows Key + Enter");
            InitContinueButtonDlg();
            m_displayState = UIDisplayState.DisplayStateNarratorInstruct;
            // Speech is attempted only when SAPI text-to-speech is available. It reads the already
            // localized text in the current UI culture.
            if (m_audioManager.IsSAPITTSInstalled() == true)
            {
                m_audioManager.PlaySAPIAudio(Textbox.Text, System.Globalization.CultureInfo.CurrentUICulture);
            }
        }

        public void InitErrorDlg(string text)
        {
            // The text is shown as given, without passing through the localizer.
            Textbox.Text = text;
            InitOkButtonDlg();
            m_displayState = UIDisplayState.DisplayStateError;
        }

        public MessageDlgResult Result
        {
            get { return m_result; }
        }

        private void InitYesNoDialog()
        {
            YesNoButtonsSection.Visibility = System.Windows.Visibility.Visible;
            // Runs again in DlgOnLoaded, once layout has run, if this section is still visible.
            UIHelper.ResizeButtons(ref this.YesNoButtonsSection.YesButton, ref this.YesNoButtonsSection.NoButton);
            if (null != this.Owner)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            System.Windows.Input.KeyboardNavigation.SetTabIndex(YesNoButtonsSection.YesButton, 2);
            System.Windows.Input.KeyboardNavigation.SetTabIndex(YesNoButtonsSection.NoButton, 3);
        }

        private void InitOkButtonDlg()
        {
            OkButtonSection.Visibility = System.Windows.Visibility.Visible;
            if (null != this.Owner)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            System.Windows.Input.KeyboardNavigation.SetTabIndex(OkButtonSection.OKButton, 2);
        }

        private void InitContinueButtonDlg()
        {
            ContinueButtonSection.Visibility = System.Windows.Visibility.Visible;
            if (null != this.Owner)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            System.Windows.Input.KeyboardNavigation.SetTabIndex(ContinueButtonSection.ContinueButton, 2);
        }

        private void OnWindowClosed(object sender, System.EventArgs e)
        {
            // Only a close without a button press reaches this branch, so a clicked Yes, No, Ok or
            // Continue is never overwritten.
            if (MessageDlgResult.Unknown == m_result)
            {
                switch (m_displayState)
                {
                    // Dismissing a yes/no prompt counts as No, so the cancel is declined and no
                    // restart happens.
                    case UIDisplayState.DisplayStateCancel:
                    case UIDisplayState.DisplayStateRestartRequest:
                        m_result = MessageDlgResult.No;
                        break;
                    // Dismissing a one-button dialog counts as Ok. For the restart-required
                    // prompt, closing the window therefore means the same as agreeing to restart.
                    case UIDisplayState.DisplayStateRestartRequire:
                    case UIDisplayState.DisplayStateError:
                        m_result = MessageDlgResult.Ok;
                        break;
                    case UIDisplayState.DisplayStateNarratorInstruct:
                        m_result = MessageDlgResult.Continue;
                        // Stops the spoken instruction exactly as the Continue button does, so
                        // speech does not outlive the dialog.
                        m_audioManager.StopPlayingAllSAPIAudio();
                        break;
                    default:
                        // Reached when no Init method ran, so Result stays Unknown.
                        m_result = MessageDlgResult.Unknown;
                        break;
                }
            }
        }

        private void DlgOnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsVisible is false when InitYesNoDialog did not run, so the hidden buttons are not
            // resized.
            if (YesNoButtonsSection.IsVisible)
            {
                UIHelper.ResizeButtons(ref this.YesNoButtonsSection.YesButton, ref this.YesNoButtonsSection.NoButton);
            }
        }

        private void OnYesButtonClick(object sender, RoutedEventArgs e)
        {
            m_result = MessageDlgResult.Yes;
            // Closing with m_result already set makes OnWindowClosed keep this value.
            Window.GetWindow(this).Close();
        }

        private void OnNoButtonClick(object sender, RoutedEventArgs e)
        {
            m_result = MessageDlgResult.No;
            Window.GetWindow(this).Close();
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            m_result = MessageDlgResult.Ok;
            Window.GetWindow(this).Close();
        }

        private void OnContinueButtonClick(object sender, RoutedEventArgs e)
        {
            m_result = MessageDlgResult.Continue;
            // Speech is stopped before closing so the instruction is not still being read after
            // the dialog is gone.
            m_audioManager.StopPlayingAllSAPIAudio();
            Window.GetWindow(this).Close();
        }
    }
}
