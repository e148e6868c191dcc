using System;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

using LocalizerDotNetAPI;

namespace ManagedSetupUI.Dialogs
{
    /// <summary>
    /// Main setup dialog
    /// </summary>
    public partial class SetupDlg : CustomWindow
    {
        /// <summary>
        /// Enum for the primary button content where the action depends on the setup action
        /// </summary>
        private enum ButtonAction
        {
            ButtonActionInstall,
            ButtonActionRepair,
            ButtonActionUninstall,
            ButtonActionLayout
        };

        private enum UIDisplayState
        {
            DisplayStateSetupAction,        // Initial dialog
            DisplayStateProgress,           // Progress
            DisplayStateCancel,             // Cancelling...
            DisplayStateComplete,           // Setup is complete
            DisplayStateCompleteWithMessage,// Setup is complete and contains a message
            DisplayStateCompleteWithActivation,                 // Setup is complete, activation required
            DisplayStateError               // Setup is complete but there was an error
        };

        /// <summary>
        /// Setup dialog constructor
        /// </summary>
        /// <param name="mtaInterfaceQueue">MTA Interface Wrapper</param>
        /// <param name="data">Setup action</param>
        /// <param name="productName">Product name</param>
        /// <param name="companyName">Company name</param>
        /// <param name="bannerFilePath">File path to banner</param>
        /// <param name="audioManager">The Audio Manager.</param>
        /// <param name="useLargeFont">Use large font in the user interface</param>
        /// <param name="enableSetupLanguageSelection">Enable Setup Language Selection</param>
        /// <param name="enableMultiLanguagesSelection">Enable Multi-Languages Selection</param>
        /// <param name="enablePreviousJAWSVersion2Selection">Enable Previous JAWS Version 2 Selection</param>
        /// <param name="enablePreviousJAWSVersion1Selection">Enable Previous JAWS Version 1 Selection</param>
        /// <param name="enableAllowSilentMigrationSelection">Enable Silent Migration Selection</param>
        public SetupDlg(
            UIMTAInterfaceQueue mtaInterfaceQueue,
            ManagedSetupSupport.Standard.ManagedStandardUIData data,
            string productName,
            string companyName,
            string bannerFilePath,
            Audio.AudioManager audioManager,
            bool useLargeFont,
            bool enableSetupLanguageSelection,
            bool enableMultiLanguagesSelection,
            bool enablePreviousJAWSVersion2Selection,
            bool enablePreviousJAWSVersion1Selection,
            bool enableAllowSilentMigrationSelection)
            : base(useLargeFont, mtaInterfaceQueue)

        {
            // The dialog starts on the setup-action page. The ShowXxx methods and
            // TransitionToProgress move it on, and SecondaryButtonOnClick and ShowCancel branch on
            // this state.
            m_displayState = UIDisplayState.DisplayStateSetupAction;
            m_supportedLanguages = new List<Language>();
            m_selectedLanguages = new List<Language>();

            // Initialize members
            m_productName = productName;
            m_companyName = companyName;
            m_bannerFilePath = bannerFilePath;
            m_audioManager = audioManager;

            // This must be assigned before InitLanguages, SetupComponents and the Get calls below,
            // because they all read setup data from it.
            m_givenData = data;

            m_enableSetupLanguageSelection = enableSetupLanguageSelection;
            m_enableMultiLanguagesSelection = enableMultiLanguagesSelection;
            m_enablePreviousJAWSVersion2Selection = enablePreviousJAWSVersion2Selection;
            m_enablePreviousJAWSVersion1Selection = enablePreviousJAWSVersion1Selection;
            m_enableSilentMigrationSelection = enableAllowSilentMigrationSelection;

            // This fills m_supportedLanguages, m_selectedLanguages and m_defaultLanguage. It
            // throws if the default language cannot be resolved, so the dialog is never built
            // without a default language.
            InitLanguages();

            // The action is read here as well as in SetupPrimaryButton, because the window title
            // needs it before InitializeComponent runs.
            StandardSetupTypeLib.StandardSetupAction action = StandardSetupTypeLib.StandardSetupAction.StandardSetupActionUnknown;

            m_givenData.GetSetupAction(ref action);

            m_setupAction = action;

            m_useLargeFont = useLargeFont;

            m_givenData.GetIsPreviousJAWSVersion2Selected(ref m_isPreviousJAWSVersion2Selected);
            m_givenData.GetIsPreviousJAWSVersion1Selected(ref m_isPreviousJAWSVersion1Selected);

            this.Title = ManagedSetupSupport.UI.UIHelper.CreateProductSetupTitleString(m_productName, action);

            // InitializeComponent creates the named XAML elements, so SetupComponents must come
            // after it.
            InitializeComponent();

            // SetupComponents throws an ArgumentException if the setup action is not Install,
            // Repair, Uninstall or Layout. The constructor then fails.
            SetupComponents();
        }

        /// <summary>
        /// Initialize supported and selected languages
        /// </summary>
        private void InitLanguages()
        {
            LanguageUtil languageUtil = new LanguageUtil();

            // Setup data supplies the supported languages as a comma-separated list of TLAs.
            // Entries that LanguageUtil cannot resolve are dropped without error.
            string supportedLanguageTLAs = null;
            m_givenData.GetSupportedSetupLanguages(ref supportedLanguageTLAs);

            foreach (String tla in supportedLanguageTLAs.Split(','))
            {
                Language language;
                if (languageUtil.GetLanguage(tla, out language))
                {
                    m_supportedLanguages.Add(language);
                }
            }

            string selectedLanguageTLAs = null;
            m_givenData.GetSelectedSetupLanguages(ref selectedLanguageTLAs);

            List<Language> languages;
            // The selected list is replaced only when the whole parse succeeds. Otherwise it stays
            // as the empty list created in the constructor.
            if (languageUtil.GetLanguages(selectedLanguageTLAs, out languages))
            {
                m_selectedLanguages = languages;
            }

            Language defaultLanguage;
            if (languageUtil.GetLanguage("enu", out defaultLanguage))
            {
                m_defaultLanguage = defaultLanguage;
                // The default language is added only when no supported language was resolved. This
                // keeps at least one supported language in the list, and the options dialog
                // receives that list.
                if (m_supportedLanguages.Count == 0)
                {
                    m_supportedLanguages.Add(m_defaultLanguage);
                }
            }
            else
            {
                throw new InvalidOperationException("InitLanguages(): Can't get default language - 'enu'");
            }
        }

        public void InitSetupDlg()
        {
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to begin.");

            // The options button is the only button on the initial setup dialog. It should only be accessible when:
            // 1. There are options that are enabled
            // 2. Current setup action is Layout.
            bool enableOptionsButton = false;
            // On this page the options button is shown only for Layout. Install gets its options
            // on the licence page instead.
            if (AreAnyOptionsEnabled() && (m_setupAction == StandardSetupTypeLib.StandardSetupAction.StandardSetupActionLayout))
            {
                enableOptionsButton = true;
                SetupDlgButtons.OptionsButton.Visibility = Visibility.Visible;
            }

            // Tab indices 0 and 1 belong to the two header text blocks, so the buttons start at 2.
            int tabIndexCounter = 2; // After the 2 text blocks
            KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.PrimaryButton, tabIndexCounter++);
            KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.CancelButton, tabIndexCounter++);

            if (enableOptionsButton)
            {
                KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.OptionsButton, tabIndexCounter++);
            }
        }

        public void InitLicenseSetupDlg(string licenseURL)
        {
            LicenseAgreementSection.SetLicenseURL(licenseURL);

            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize(
                "Press Spacebar to accept the License Agreement followed by Enter to begin.");
            LicenseAgreementSection.Visibility = Visibility.Visible;
            // The Accept checkbox is the only thing that enables the primary button, which is
            // disabled at the end of this method.
            LicenseAgreementSection.AcceptCheckboxStateChangedEvent += LicenseAgreementSectionOnAcceptCheckboxStateChangedEvent;

            // Options available:
            // Silent migration if it is an install
            // Setup language selection if Install or Repair is happening.

            bool isUpgrade = false;
            // An upgrade keeps its earlier choices, so neither the options button nor the
            // migration checkbox is offered.
            m_givenData.GetIsUpgrade(ref isUpgrade);

            bool enableOptionsButton = false;

            // Only install action supports additional setup options.
            if (AreAnyOptionsEnabled() && (m_setupAction == StandardSetupTypeLib.StandardSetupAction.StandardSetupActionInstall) && !isUpgrade)
            {
                enableOptionsButton = true;
                SetupDlgButtons.OptionsButton.Visibility = Visibility.Visible;
            }

            // Migrate silently is only supported when installing.
            if (m_enableSilentMigrationSelection && (m_setupAction == StandardSetupTypeLib.StandardSetupAction.StandardSetupActionInstall) && !isUpgrade)
            {
                SilentMigrationCheckbox.Visibility = Visibility.Visible;

                bool enableSilentMigration = false;
                m_givenData.GetIsSilentMigrationSelected(ref enableSilentMigration);
                // The checkbox starts from the value in setup data. PrimaryButtonOnClick reads it
                // back only while the checkbox is visible.
                SilentMigrationCheckbox.IsChecked = enableSilentMigration;
                SilentMigrationCheckbox.Content = Localizer.Localize("Migrate Previous JAWS Settings");
            }
            else
            {
                SilentMigrationCheckbox.Visibility = Visibility.Collapsed;
            }

            // The tab order runs header texts, Accept, migration, Primary, Cancel, Options, and
            // then the licence hyperlink last.
            int tabIndexCounter = 1; // Default value
            KeyboardNavigation.SetTabIndex(SetupDlgHeaderText.DlgWelcomeText, tabIndexCounter++);
            KeyboardNavigation.SetTabIndex(SetupDlgHeaderText.DlgInstructText, tabIndexCounter++);
            KeyboardNavigation.SetTabIndex(LicenseAgreementSection.AcceptCheckbox, tabIndexCounter++);
            if (m_enableSilentMigrationSelection)
            {
                KeyboardNavigation.SetTabIndex(SilentMigrationCheckbox, tabIndexCounter++);
            }

            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, tabIndexCounter++);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, tabIndexCounter++);

            if (enableOptionsButton)
            {
                KeyboardNavigation.SetTabIndex(SetupDlgButtons.OptionsButton, tabIndexCounter++);
            }

            KeyboardNavigation.SetTabIndex(LicenseAgreementSection.LicenseHyperlink, tabIndexCounter++);

            // This runs after the event hookup, so the button stays disabled until the user checks
            // Accept.
            SetupDlgButtons.PrimaryButton.IsEnabled = false;
        }

        public void InitUninstallOptionsSetupDlg(
            bool shouldDisplayRemoveUserSettingsOption,
            bool shouldDisplayUninstallOptions)
        {
            if (shouldDisplayUninstallOptions)
            {
                SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Select options, then press Enter to begin.");
            }
            else
            {
                SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to begin.");
            }

            UninstallOptionsSection.InitSection(m_productName, m_companyName);

            // The RemoveShared checkbox is preset even when the section is hidden. In that case
            // PrimaryButtonOnClick takes the value from setup data instead.
            bool removeShared = false;
            m_givenData.GetRemoveShared(ref removeShared);
            UninstallOptionsSection.RemoveSharedCheckbox.IsChecked = removeShared;

            if (shouldDisplayUninstallOptions)
            {
                UninstallOptionsSection.Visibility = Visibility.Visible;

                // Hiding both the checkbox and its text block removes the user-settings choice
                // entirely. The checkbox still carries a value that is read on submit.
                if (!shouldDisplayRemoveUserSettingsOption)
                {
                    UninstallOptionsSection.RemoveUserSettingsCheckboxText.Visibility = Visibility.Collapsed;
                    UninstallOptionsSection.RemoveUserSettingsCheckbox.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                UninstallOptionsSection.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Indicate that the setup transaction is complete
        /// </summary>
        /// <param name="state">Final UI state</param>
        public void SetupComplete(StandardSetupTypeLib.UISetupState state)
        {
            // Once this flag is set, DlgOnClosing lets the window close without asking for cancel
            // confirmation.
            m_isSetupComplete = true;
            m_setupCompleteState = state;

            // This has no effect if the progress bar has not loaded yet.
            SetProgress(100);

            m_audioManager.StopPlayingProgressTicks();
        }

        /// <summary>
        /// Update the current progress text
        /// </summary>
        /// <param name="text"></param>
        public void SetStatusText(string text)
        {
            //Prefix with "Status:"
            // ex. if text = "Installing.." then set to "Status: Installing.."
            string prefixStatusText = string.Format(Localizer.Localize("Status: {0}"), text);
            ProgressSection.StatusTextBlock.Text = prefixStatusText;
        }

        /// <summary>
        /// The value is clamped to the bar's range, so a value over the maximum such as 150 is
        /// shown as the maximum. Any exception from setting Value is swallowed, so a failed update
        /// never stops setup.
        /// </summary>
        public void SetProgress(uint progressPercent)
        {
            var progressBar = ProgressSection?.ProgressBar;
            // This covers the case where the progress section is missing or the bar is not yet
            // loaded.
            if (progressBar == null || !progressBar.IsLoaded)
            {
                // This method can be called before the dialog is loaded. In such cases we skip updating the progress.
                return;
            }

            // The uint is widened to double. For example, with Minimum 0 and Maximum 100, a value
            // of 37 gives 37.0.
            var percentage = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, progressPercent));
            try
            {
              progressBar.Value = percentage;
            } catch (Exception)
            {
              return;
            }
        }

        /// <summary>
        /// Show cancel state, i.e. the Close button
        /// </summary>
        public void ShowCancel()
        {
            // The cancelled page is shown only while progress is showing. From any other state the
            // window is closed, and DlgOnClosing handles that close.
            if (m_displayState == UIDisplayState.DisplayStateProgress)
            {
                // After the progress page is shown, UI works in some sort of modeless way, so CancelDlg can be modal
                SetupDlgHeaderText.DlgWelcomeText.Text = ManagedSetupSupport.UI.UIHelper.CreateProductSetupCancelledString(m_productName, m_setupAction);
                // The automation name is reset by hand so a screen reader announces the new header
                // text.
                SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);
                SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Collapsed;

                ProgressSection.Visibility = Visibility.Collapsed;
                SetupDlgButtons.OptionsButton.Visibility = Visibility.Collapsed;
                SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;

                SetupDlgButtons.CancelButton.IsEnabled = true;
                SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
                SetupDlgButtons.CancelButton.Focus();

                // Tab index 3 places Close after the two header text blocks.
                KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.CancelButton, 3);
                m_displayState = UIDisplayState.DisplayStateCancel;
            }
            else
            {
                Close();
            }
        }

        public void ShowComplete()
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = ManagedSetupSupport.UI.UIHelper.CreateProductSetupCompletedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);
            SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Collapsed;

            ProgressSection.Visibility = Visibility.Collapsed;
            SetupDlgButtons.OptionsButton.Visibility = Visibility.Collapsed;
            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;

            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();

            KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.CancelButton, 3);
            m_displayState = UIDisplayState.DisplayStateComplete;
        }

        public void ShowCompleteWithMessage(string message)
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = ManagedSetupSupport.UI.UIHelper.CreateProductSetupCompletedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);
            SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Collapsed;

            ProgressSection.Visibility = Visibility.Collapsed;
            ErrorSection.Visibility = Visibility.Visible;
            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;

            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();

            ErrorSection.StatusTextBlock.Text = message;

            // The message text block comes before Close so keyboard and screen-reader users reach
            // the message first.
            KeyboardNavigation.SetTabIndex(this.ErrorSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.CancelButton, 4);
            m_displayState = UIDisplayState.DisplayStateCompleteWithMessage;
        }

        public void ShowCompleteWithActivation()
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = ManagedSetupSupport.UI.UIHelper.CreateProductSetupCompletedWithActivationString(m_productName);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);
            SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Collapsed;

            ProgressSection.Visibility = Visibility.Collapsed;
            ErrorSection.Visibility = Visibility.Collapsed;
            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;

            SetupDlgButtons.CancelButton.IsEnabled = true;

            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();

            KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.CancelButton, 3);
            m_displayState = UIDisplayState.DisplayStateCompleteWithActivation;
        }

        public void ShowError(string error)
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = ManagedSetupSupport.UI.UIHelper.CreateProductSetupFailedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);
            SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Collapsed;

            ProgressSection.Visibility = Visibility.Collapsed;
            ErrorSection.Visibility = Visibility.Visible;
            SetupDlgButtons.OptionsButton.Visibility = Visibility.Collapsed;
            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Collapsed;

            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();

            // We don't use Button.Content since .NET paints over access key (stupid .NET).
            // Instead, we use a text block on the error screen to contain the error text.
            ErrorSection.StatusTextBlock.Text = error;

            // The error text is tab stop 3 and Close is tab stop 4, so the error is read before
            // the button.
            KeyboardNavigation.SetTabIndex(this.ErrorSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.CancelButton, 4);
            m_displayState = UIDisplayState.DisplayStateError;
        }

        private void SecondaryButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // If we're transitioning, we have to be on the last page of the setup dialog and the text will indicate a close.
            // Else, we're just cancelling.
            switch (m_displayState)
            {
                // Handled by CancelDlg modal
                case UIDisplayState.DisplayStateCancel:
                // On every finished or cancelled page the secondary button is labelled Close and
                // simply closes the window.
                case UIDisplayState.DisplayStateComplete:
                case UIDisplayState.DisplayStateCompleteWithMessage:
                case UIDisplayState.DisplayStateCompleteWithActivation:
                case UIDisplayState.DisplayStateError:
                    Close();
                    break;

                default: // Added explicit default to avoid Checkmarx query for switch statement that doesn't handle default.
                    // While setup is running or not yet started, this button asks for confirmation
                    // through HandleCancel.
                    HandleCancel(this);

                    // Let the user know we're cancelling by disabling the button
                    // (don't set keyboard focus until main thread has cancelled cleanly,
                    // or we'll screen reader say 'Cancelling...' when the dialog closes).
                    if (m_isCancelled)
                    {
                        // The button is disabled only if the user confirmed. If the user declined,
                        // it stays usable.
                        SetupDlgButtons.CancelButton.IsEnabled = false;
                    }

                    break;
            }
        }

        private void PrimaryButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            StandardSetupTypeLib.StandardSetupAction action = StandardSetupTypeLib.StandardSetupAction.StandardSetupActionUnknown;

            // The button action comes from SetupPrimaryButton, so every case here mirrors a case
            // there.
            switch (m_primaryButtonAction)
            {
                case ButtonAction.ButtonActionInstall:
                    action = StandardSetupTypeLib.StandardSetupAction.StandardSetupActionInstall;
                    break;

                case ButtonAction.ButtonActionRepair:
                    action = StandardSetupTypeLib.StandardSetupAction.StandardSetupActionRepair;
                    break;

                case ButtonAction.ButtonActionUninstall:
                    action = StandardSetupTypeLib.StandardSetupAction.StandardSetupActionUninstall;
                    break;

                case ButtonAction.ButtonActionLayout:
                    action = StandardSetupTypeLib.StandardSetupAction.StandardSetupActionLayout;
                    break;

                default:
                    throw new System.Exception(); // Shouldn't happen, safety net
            }

            // A fresh data object is sent to the setup thread. Every field is filled either from
            // the UI or from the values given at construction.
            ManagedSetupSupport.Standard.ManagedStandardUIData standardUIData = new ManagedSetupSupport.Standard.ManagedStandardUIData();
            standardUIData.SetSetupAction(action);

            // Retain from initially
            bool isUpgrade = false;
            m_givenData.GetIsUpgrade(ref isUpgrade);
            standardUIData.SetIsUpgrade(isUpgrade);

            // The uninstall options are read only when the section is visible. The section is then
            // collapsed, so the next pages do not show it.
            if (UninstallOptionsSection.IsVisible)
            {
                // IsChecked.Value assumes two-state checkboxes. A null IsChecked would throw here.
                standardUIData.SetRemoveShared(UninstallOptionsSection.RemoveSharedCheckbox.IsChecked.Value);
                standardUIData.SetRemoveUserSettings(UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked.Value);
                UninstallOptionsSection.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Retain from initial
                bool removeShared = false;
                m_givenData.GetRemoveShared(ref removeShared);
                standardUIData.SetRemoveShared(removeShared);

                bool removeUserSettings = false;
                m_givenData.GetRemoveUserSettings(ref removeUserSettings);
                standardUIData.SetRemoveUserSettings(removeUserSettings);
            }

            // The language lists are turned back into comma-separated TLA lists. For example, two
            // languages "enu" and "deu" become "enu,deu".
            string suppportedSetupLanguagesCSV = string.Join(",", m_supportedLanguages.Select(language => language.TLA));
            standardUIData.SetSupportedSetupLanguages(suppportedSetupLanguagesCSV);

            string selectedSetupLanguagesCSV = string.Join(",", m_selectedLanguages.Select(language => language.TLA));
            standardUIData.SetSelectedSetupLanguages(selectedSetupLanguagesCSV);

            standardUIData.SetIsPreviousJAWSVersion2Selected(m_isPreviousJAWSVersion2Selected);
            standardUIData.SetIsPreviousJAWSVersion1Selected(m_isPreviousJAWSVersion1Selected);

            // Retain from silent migration option
            if (SilentMigrationCheckbox.IsVisible)
            {
                bool isSilentMigrationSelected = SilentMigrationCheckbox.IsChecked.Value;

                standardUIData.SetIsSilentMigrationSelected(isSilentMigrationSelected);
                SilentMigrationCheckbox.Visibility = Visibility.Collapsed;
            }
            // The window handle goes to the setup thread together with the data.
            IntPtr windowHwnd = new WindowInteropHelper(this).Handle;

            // Send data to main thread, this starts the setup transaction
            m_mtaInterfaceQueue.StartSetup(standardUIData, windowHwnd);

            // The display switches to the progress view only after StartSetup has been queued.
            TransitionToProgress();

            // The primary button is disabled so a second click cannot start another setup.
            SetupDlgButtons.PrimaryButton.IsEnabled = false;
        }

        /// <summary>
        /// Button for options dialog, i.e. language selections
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        private void OptionsButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            OptionsDlg optionsDlg = new OptionsDlg(
                m_useLargeFont,
                m_supportedLanguages,
                m_selectedLanguages,
                m_defaultLanguage,
                m_enableMultiLanguagesSelection,
                m_mtaInterfaceQueue,
                m_enablePreviousJAWSVersion2Selection,
                m_isPreviousJAWSVersion2Selected,
                m_enablePreviousJAWSVersion1Selection,
                m_isPreviousJAWSVersion1Selected)
            {
            };
            // ShowDialog blocks until the options dialog closes. Its results are then copied back
            // however it was closed.
            optionsDlg.ShowDialog();
            m_selectedLanguages = optionsDlg.SelectedLanguages;
            m_isPreviousJAWSVersion2Selected = optionsDlg.IsPreviousJAWSVersion2Selected;
            m_isPreviousJAWSVersion1Selected = optionsDlg.IsPreviousJAWSVersion1Selected;
        }

        private void DlgOnClosing(object sender, CancelEventArgs e)
        {
            bool cancelEvent = false;
            // Once setup is complete, closing is allowed.
            if (m_isSetupComplete)
            {
                cancelEvent = false;
            }
            else
            {
                // Before completion, every close attempt asks for confirmation and is then vetoed,
                // whatever the answer. If the user confirmed, the close is vetoed too, and the
                // window closes later, once setup has been cancelled.
                HandleCancel(this);

                // Don't close main dialog if we're cancelling (we'll get a second closing event later when the main thread has cancelled clean)
                cancelEvent = true;
            }

            e.Cancel = cancelEvent;
        }

        private void LicenseAgreementSectionOnAcceptCheckboxStateChangedEvent(bool isChecked)
        {
            // The primary button follows the Accept checkbox. Unchecking it disables the button
            // again.
            this.SetupDlgButtons.PrimaryButton.IsEnabled = isChecked;
        }

        private void DlgOnLoaded(object sender, RoutedEventArgs e)
        {
            ManagedSetupSupport.UI.UIHelper.ResizeButtons(ref this.SetupDlgButtons.PrimaryButton, ref this.SetupDlgButtons.CancelButton);
        }

        private void TransitionToProgress()
        {
            // Update setup dialog to progress view
            SetupDlgHeaderText.DlgWelcomeText.Text = ManagedSetupSupport.UI.UIHelper.CreateProductSetupPerformingString(m_productName, m_setupAction);
            // The automation name is the visible text with a period added. For example,
            // "Installing X" becomes "Installing X.".
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, string.Format("{0}.", SetupDlgHeaderText.DlgWelcomeText.Text));
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Escape to Cancel.");
            LicenseAgreementSection.Visibility = Visibility.Collapsed;
            SetupDlgButtons.OptionsButton.Visibility = Visibility.Collapsed;
            ProgressSection.Visibility = Visibility.Visible;

            // The tab order on the progress page is status 3, bar 4, Primary 5, Cancel 6.
            KeyboardNavigation.SetTabIndex(this.ProgressSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(this.ProgressSection.ProgressBar, 4);
            KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.PrimaryButton, 5);
            KeyboardNavigation.SetTabIndex(this.SetupDlgButtons.CancelButton, 6);
            m_displayState = UIDisplayState.DisplayStateProgress;

            // Ticks play at m_progressTickMSInterval until SetupComplete stops them or
            // HandleCancel pauses them.
            m_audioManager.BeginPlayingProgressTicks(m_progressTickMSInterval);

            // Focus moves to the progress bar so the screen reader lands on the progress view.
            ProgressSection.ProgressBar.Focus();
        }

        private void SetupComponents()
        {
            SetupPrimaryButton();

            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Cancel", "Cancel");

            // m_bannerFilePath must be an absolute path or URI. A relative path makes the Uri
            // constructor throw.
            ImageBanner.Source = new BitmapImage(new Uri(m_bannerFilePath));

            SetupDlgHeaderText.DlgWelcomeText.Text = ManagedSetupSupport.UI.UIHelper.CreateProductSetupWelcomeString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, string.Format("{0}.", SetupDlgHeaderText.DlgWelcomeText.Text));
            // The welcome text is set 6 points larger than the window font.
            SetupDlgHeaderText.DlgWelcomeText.FontSize = FontSize + 6;

            // Register button clicks
            SetupDlgButtons.OptionsButton.Click += OptionsButtonOnClick;
            SetupDlgButtons.PrimaryButton.Click += PrimaryButtonOnClick;
            SetupDlgButtons.CancelButton.Click += SecondaryButtonOnClick;

            // Initialize this to expected value
            SetStatusText("");
        }

        private void HandleCancel(Window window)
        {
            // After a confirmed cancel, further cancel or close requests return at once without
            // asking again.
            if (m_isCancelled)
            {
                return;
            }

            bool wasPlayingTicks = false;

            // We know we have to cancel from this point and want the main thread to shutdown,
            // but cancelling the dialog might not mean we want to cancel the main thread so
            // check for intent after modal dialog box is clear.
            if (m_audioManager.IsPlayingProgressTicks())
            {
                wasPlayingTicks = true;
                m_audioManager.StopPlayingProgressTicks();
            }

            MessageDlg cancelModalDlg = new MessageDlg(
                this.Title,
                m_useLargeFont,
                m_mtaInterfaceQueue,
                m_audioManager)
            { Owner = window };

            cancelModalDlg.InitCancelDlg();

            // The setup thread is paused while the prompt is shown. The finally block resumes it
            // even if ShowDialog throws.
            m_mtaInterfaceQueue.SetPauseSetup(true);
            try
            {
                cancelModalDlg.ShowDialog();
            }
            finally
            {
                m_mtaInterfaceQueue.SetPauseSetup(false);
            }

            // Only Yes ends setup. Any other result lets setup carry on unchanged.
            if (cancelModalDlg.Result == MessageDlg.MessageDlgResult.Yes)
            {
                m_mtaInterfaceQueue.EndSetup(StandardSetupTypeLib.EndSetupStatus.EndSetupStatusCancel);
                // This flag is set after EndSetup, and it is what makes later calls return early.
                m_isCancelled = true;

                SetStatusText(Localizer.Localize("Cancelling..."));
            }

            if (wasPlayingTicks)
            {
                m_audioManager.BeginPlayingProgressTicks(m_progressTickMSInterval);
            }
        }
        public void HandleNarratorInstructDlg()
        {
            // The narrator instructions are skipped when a known speech product is already
            // running.
            if (ManagedSetupSupport.SetupUtility.IsKnownSpeechProductRunning())
            {
                return;
            }
            MessageDlg handleNarrInstructDlg = new MessageDlg(
                this.Title,
                m_useLargeFont,
                m_mtaInterfaceQueue,
                m_audioManager) { Owner = this };

            handleNarrInstructDlg.InitNarratorInstructDlg();
            handleNarrInstructDlg.ShowDialog();
        }

        private void SetupPrimaryButton()
        {
            StandardSetupTypeLib.StandardSetupAction action = StandardSetupTypeLib.StandardSetupAction.StandardSetupActionUnknown;
            m_givenData.GetSetupAction(ref action);

            switch (action)
            {
                case StandardSetupTypeLib.StandardSetupAction.StandardSetupActionInstall:
                    m_primaryButtonAction = ButtonAction.ButtonActionInstall;
                    break;

                case StandardSetupTypeLib.StandardSetupAction.StandardSetupActionRepair:
                    m_primaryButtonAction = ButtonAction.ButtonActionRepair;
                    break;

                case StandardSetupTypeLib.StandardSetupAction.StandardSetupActionUninstall:
                    m_primaryButtonAction = ButtonAction.ButtonActionUninstall;
                    break;

                case StandardSetupTypeLib.StandardSetupAction.StandardSetupActionLayout:
                    m_primaryButtonAction = ButtonAction.ButtonActionLayout;
                    break;

                // An unknown or unsupported action makes construction fail here.
                default:
                    throw new System.ArgumentException(); // Shouldn't happen, safety net
            }

            this.SetupDlgButtons.PrimaryButton.Content = ManagedSetupSupport.UI.UIHelper.CreateStandardSetupActionString(action);
        }

        private bool AreAnyOptionsEnabled()
        {
            // Silent migration is not counted as an option, because it has its own checkbox on the
            // licence page.
            return (m_enableSetupLanguageSelection || m_enablePreviousJAWSVersion2Selection || m_enablePreviousJAWSVersion1Selection);
        }
    }
}
