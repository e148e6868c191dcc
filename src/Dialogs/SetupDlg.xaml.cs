/*
 * Drives a setup dialog through its screens, tracked in m_displayState: an entry screen prepared
 * by one of three Init methods, then a progress screen, then a cancelled, completed or failed
 * screen. The constructor reads the requested action, languages and option flags from the given
 * ManagedStandardUIData. The primary button packs the user's choices into a fresh
 * ManagedStandardUIData and hands it to the MTA interface queue to start setup. Status, progress
 * and completion then come back through SetStatusText, SetProgress, SetupComplete and the Show
 * methods. Screen and focus changes are announced as self-voicing jobs through the audio manager,
 * and closing is vetoed until SetupComplete has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ManagedSetupSupport.Standard;
using ManagedSetupSupport.UI;
using ManagedSetupUI.Audio;
using StandardSetupTypeLib;
using LocalizerDotNetAPI;

namespace ManagedSetupUI.Dialogs
{
    public partial class SetupDlg
    {
        /// <summary>
        /// Copies the arguments into fields, builds the language lists, reads the setup action and
        /// previous-version flags from data, then loads the XAML and wires the controls. The order
        /// matters: InitLanguages and the Get calls need m_givenData set first, and SetupComponents
        /// touches named XAML elements, which exist only after InitializeComponent. The constructor
        /// throws if the language 'enu' cannot be resolved, or if the action is not Install,
        /// Repair, Uninstall or Layout.
        /// </summary>
        public SetupDlg(
            UIMTAInterfaceQueue        mtaInterfaceQueue,
            ManagedStandardUIData      data,
            string                     productName,
            string                     companyName,
            string                     bannerFilePath,
            AudioManager               audioManager,
            bool                       useLargeFont,
            bool                       enableSetupLanguageSelection,
            bool                       enableMultiLanguagesSelection,
            bool                       enablePreviousJAWSVersion2Selection,
            bool                       enablePreviousJAWSVersion1Selection,
            bool                       enableAllowSilentMigrationSelection) :
            base(useLargeFont, audioManager, mtaInterfaceQueue)
        {
            // Progress below 10 percent is never spoken; the first announcement comes once
            // SetProgress sees 10 or more.
            m_nextSpokenProgressPercent                = 10;
            // Until a step has been reached, focusing the progress bar speaks the 0 percent
            // element.
            m_currentProgressPercentSelfVoicingId      = SelfVoicingElementId.Percent0;
            // Starts on the entry screen. TransitionToProgress and the Show methods move it on,
            // and the voicing and button handlers branch on it.
            m_displayState                             = UIDisplayState.DisplayStateSetupAction;
            m_supportedLanguages                       = new List<Language>();
            // Stays empty if the data's selected-language string does not parse; see
            // InitLanguages.
            m_selectedLanguages                        = new List<Language>();
            m_productName                              = productName;
            m_companyName                              = companyName;
            m_bannerFilePath                           = bannerFilePath;
            m_givenData                                = data;
            m_enableSetupLanguageSelection             = enableSetupLanguageSelection;
            m_enableMultiLanguagesSelection            = enableMultiLanguagesSelection;
            m_enablePreviousJAWSVersion2Selection      = enablePreviousJAWSVersion2Selection;
            m_enablePreviousJAWSVersion1Selection      = enablePreviousJAWSVersion1Selection;
            m_enableSilentMigrationSelection           = enableAllowSilentMigrationSelection;
            
            // Initialize the supported languages and available languages for setup
            InitLanguages();

            // The ref local starts at Unknown, and whatever GetSetupAction leaves in it becomes
            // m_setupAction, which is used for titles, voicing and the option rules.
            StandardSetupAction actionType = StandardSetupAction.StandardSetupActionUnknown;
            m_givenData.GetSetupAction(ref actionType);
            m_setupAction = actionType;

            m_useLargeFont = useLargeFont;
            
            // The previous-version flags are read by ref straight into the fields.
            // OptionsButtonOnClick may overwrite them, and PrimaryButtonOnClick sends them on.
            m_givenData.GetIsPreviousJAWSVersion2Selected(ref m_isPreviousJAWSVersion2Selected);
            m_givenData.GetIsPreviousJAWSVersion1Selected(ref m_isPreviousJAWSVersion1Selected);

            // Title is set before InitializeComponent. HandleCancel reuses it as the caption of
            // the cancel confirmation.
            Title = UIHelper.CreateProductSetupTitleString(m_productName, actionType);

            InitializeComponent();

            // Must follow InitializeComponent, since it sets content, handlers and the banner on
            // XAML-named controls.
            SetupComponents();
        }

        /// <summary>
        /// Fills m_supportedLanguages from the data's comma-separated codes, and
        /// m_selectedLanguages from the selected-language string, using LanguageUtil to turn codes
        /// into Language objects. Codes that GetLanguage rejects are dropped without notice, so a
        /// string of three codes with one unknown code yields two entries. m_givenData and both
        /// lists must already exist when this runs.
        /// </summary>
        private void InitLanguages()
        {
            LanguageUtil langUtil = new LanguageUtil();

            string supportedLanguagesString = null;
            m_givenData.GetSupportedSetupLanguages(ref supportedLanguagesString);

            string selectedLanguagesString = null;

            // Needs a non-null string from GetSupportedSetupLanguages, since Split is called on it
            // directly. Splitting is on commas only, so any spaces around a code are passed to
            // GetLanguage as they are.
            var supportedLanguageArray = supportedLanguagesString.Split(',');
            foreach (var supportedLanguageTLA in supportedLanguageArray)
            {
                Language languageToAdd;
                if (langUtil.GetLanguage(supportedLanguageTLA, out languageToAdd))
                {
                    m_supportedLanguages.Add(languageToAdd);
                }
            }

            // Unlike the supported codes, this string is handed to GetLanguages whole instead of
            // being split here.
            m_givenData.GetSelectedSetupLanguages(ref selectedLanguagesString);

            List<Language> selectLanguages;
            // The selection is replaced only when GetLanguages reports success; otherwise the
            // empty list from the constructor stays.
            if (langUtil.GetLanguages(selectedLanguagesString, out selectLanguages))
            {
                m_selectedLanguages = selectLanguages;
            }

            Language defaultLanguage;
            // 'enu' is the one language that must resolve. It becomes m_defaultLanguage, which
            // OptionsDlg receives, and the fallback for an empty supported list.
            if (langUtil.GetLanguage("enu", out defaultLanguage))
            {
                m_defaultLanguage = defaultLanguage;

                // Should really never happen, but if we error getting the supported languages set 
                // default to English US. However, this should never happen
                if (m_supportedLanguages.Count == 0)
                {
                    // Example: if every supported code fails to resolve, the list ends up holding
                    // only the 'enu' language, so OptionsDlg never receives an empty list.
                    m_supportedLanguages.Add(m_defaultLanguage);
                }
            }
            else
            {
                // Thrown from inside the constructor, so the dialog is never built without a
                // default language.
                throw new InvalidOperationException("InitLanguages(): Can't get default language - 'enu'");
            }
        }

        /// <summary>
        /// Prepares the entry screen when no license has to be accepted. The Options button is
        /// shown only when AreAnyOptionsEnabled is true and the action is Layout.
        /// </summary>
        public void InitSetupDlg()
        {
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Enter to begin.");

            bool needButtonsSpaceForOptions = false;
            if (AreAnyOptionsEnabled() && m_setupAction == StandardSetupAction.StandardSetupActionLayout)
            {
                needButtonsSpaceForOptions = true;
                SetupDlgButtons.OptionsButton.Visibility = Visibility.Visible;
            }

            // Tab indexes start at 2 here, and the header texts get none from this method.
            // Example: with Options shown, primary gets 2, cancel 3 and options 4.
            int setupControlTabIndex = 2;
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, setupControlTabIndex++);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, setupControlTabIndex++);
            if (needButtonsSpaceForOptions)
            {
                KeyboardNavigation.SetTabIndex(SetupDlgButtons.OptionsButton, setupControlTabIndex++);
            }
        }

        /// <summary>
        /// Prepares the entry screen with a license to accept. It shows the license section and its
        /// URL, adds an Options button for a fresh install, and adds the silent-migration checkbox
        /// when that option is enabled for a fresh install. The primary button starts disabled, and
        /// only the accept checkbox's state event enables it. A second call would subscribe every
        /// handler again, so each event would then run its handler twice.
        /// </summary>
        public void InitLicenseSetupDlg(string licenseURL)
        {
            LicenseAgreementSection.SetLicenseURL(licenseURL);
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Spacebar to accept the License Agreement followed by Enter to begin.");
            LicenseAgreementSection.Visibility = Visibility.Visible;
            LicenseAgreementSection.AcceptCheckboxStateChangedEvent += LicenseAgreementSectionOnAcceptCheckboxStateChangedEvent;

            bool isUpgrade = false;
            // Upgrades count as not fresh: neither the Options button nor the migration checkbox
            // appears for them.
            m_givenData.GetIsUpgrade(ref isUpgrade);

            bool needButtonsSpaceForOptions = false;
            // Options appear here only for Install. InitSetupDlg shows them only for Layout.
            if (AreAnyOptionsEnabled() && m_setupAction == StandardSetupAction.StandardSetupActionInstall && !isUpgrade)
            {
                needButtonsSpaceForOptions = true;
                SetupDlgButtons.OptionsButton.Visibility = Visibility.Visible;
            }

            if (m_enableSilentMigrationSelection && m_setupAction == StandardSetupAction.StandardSetupActionInstall && !isUpgrade)
            {
                SilentMigrationCheckbox.Visibility = Visibility.Visible;
                bool isSilentMigrationSelected = false;
                // The checkbox starts from the value stored in the data, so a preselected
                // migration shows as checked. Setting it from a bool also keeps it from being
                // indeterminate, which the .Value and cast reads rely on.
                m_givenData.GetIsSilentMigrationSelected(ref isSilentMigrationSelected);
                SilentMigrationCheckbox.IsChecked = isSilentMigrationSelected;
                SilentMigrationCheckbox.Content = Localizer.Localize("Migrate Previous JAWS Settings");
                // Checked and Unchecked both route to CheckboxStateChangedEvent, which speaks
                // Selected or Unselected.
                SilentMigrationCheckbox.Checked += OnSilentMigrationCheckboxChecked;
                SilentMigrationCheckbox.Unchecked += OnSilentMigrationCheckboxUnchecked;
            }
            else
            {
                // Hidden keeps the checkbox's layout space and leaves its IsVisible false.
                // PrimaryButtonOnClick relies on that to skip sending the migration choice.
                SilentMigrationCheckbox.Visibility = Visibility.Hidden;
            }

            //
            // This sets the tab index of the elements in each section of the Setup
            // Dlg. We will only include/exclude what is being used.
            //
            int setupControlTabIndex = 1;
            // Example without migration or options: welcome 1, instruct 2, accept checkbox 3,
            // primary 4, cancel 5, hyperlink 6. With both, migration takes 4, primary 5, cancel 6,
            // options 7 and the hyperlink 8. The migration checkbox gets an index whenever
            // m_enableSilentMigrationSelection is set.
            KeyboardNavigation.SetTabIndex(SetupDlgHeaderText.DlgWelcomeText, setupControlTabIndex++);
            KeyboardNavigation.SetTabIndex(SetupDlgHeaderText.DlgInstructText, setupControlTabIndex++);
            KeyboardNavigation.SetTabIndex(LicenseAgreementSection.AcceptCheckbox, setupControlTabIndex++);
            if (m_enableSilentMigrationSelection) {
                KeyboardNavigation.SetTabIndex(SilentMigrationCheckbox, setupControlTabIndex++);
            }
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, setupControlTabIndex++);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, setupControlTabIndex++);
            if (needButtonsSpaceForOptions)
            {
                KeyboardNavigation.SetTabIndex(SetupDlgButtons.OptionsButton, setupControlTabIndex++);
            }
            KeyboardNavigation.SetTabIndex(LicenseAgreementSection.LicenseHyperlink, setupControlTabIndex++);

            // The Primary Button should be disabled until the License checkbox is checked
            SetupDlgButtons.PrimaryButton.IsEnabled = false;
            
            // These focus handlers come from the base class. GetControlSelfVoicingJobs below maps
            // the hyperlink and both checkboxes to their spoken elements.
            LicenseAgreementSection.LicenseHyperlink.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            LicenseAgreementSection.LicenseHyperlink.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            LicenseAgreementSection.AcceptCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            LicenseAgreementSection.AcceptCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            // Subscribed whether or not the migration checkbox is shown.
            SilentMigrationCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            SilentMigrationCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
        }

        /// <summary>
        /// Prepares the uninstall entry screen. The checkbox states come from the data whether or
        /// not the section is shown, and both checkboxes always get state and focus handlers.
        /// shouldDisplayUninstallOptions chooses between the options section and the plain 'Press
        /// Enter' instruction. shouldDisplayRemoveUserSettingsOption only matters when the section
        /// is shown.
        /// </summary>
        public void InitUninstallOptionsSetupDlg(bool shouldDisplayRemoveUserSettingsOption, bool shouldDisplayUninstallOptions)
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

            bool removeShared = false;
            m_givenData.GetRemoveShared(ref removeShared);
            // IsChecked is assigned a bool, so neither checkbox starts indeterminate. The .Value
            // reads in PrimaryButtonOnClick and in the voicing helpers depend on that.
            UninstallOptionsSection.RemoveSharedCheckbox.IsChecked = removeShared;

            bool removeUserSettings = false;
            m_givenData.GetRemoveUserSettings(ref removeUserSettings);
            UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked = removeUserSettings;

            // Hook up handlers for the Remove Shared uninstall options check box
            UninstallOptionsSection.RemoveSharedCheckboxStateChangedEvent += CheckboxStateChangedEvent;
            UninstallOptionsSection.RemoveSharedCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            UninstallOptionsSection.RemoveSharedCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            // Hook up handlers for the Remove User Settings uninstall options check box
            UninstallOptionsSection.RemoveUserSettingsCheckboxStateChangedEvent += CheckboxStateChangedEvent;
            UninstallOptionsSection.RemoveUserSettingsCheckbox.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            UninstallOptionsSection.RemoveUserSettingsCheckbox.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
    
            if (shouldDisplayUninstallOptions)
            {
                UninstallOptionsSection.Visibility = Visibility.Visible;

                // Hiding only the user-settings row leaves the remove-shared row where it is,
                // since Hidden keeps layout space.
                if (!shouldDisplayRemoveUserSettingsOption)
                {
                    UninstallOptionsSection.RemoveUserSettingsCheckboxText.Visibility = Visibility.Hidden;
                    UninstallOptionsSection.RemoveUserSettingsCheckbox.Visibility     = Visibility.Hidden;
                }
            }
            else
            {
                // With the section hidden, PrimaryButtonOnClick takes both remove flags from the
                // data instead of the checkboxes.
                UninstallOptionsSection.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Records the final state and forces the bar to 100. Setting m_isSetupComplete lets
        /// DlgOnClosing allow the window to close, and m_setupCompleteState decides whether the
        /// cancel button is voiced as Close. The screen itself is not changed here; the Show
        /// methods do that.
        /// </summary>
        public void SetupComplete(UISetupState state)
        {
            m_isSetupComplete = true;
            m_setupCompleteState = state;

            // Just in case we don't get 100 percent progress notification
            // we will set it to 100 so the progress bar draws correctly
            SetProgress(100);

            // Stop the progress ticks as the progress has reached 100%
            m_audioManager.StopPlayingProgressTicks();
        }

        /// <summary>
        /// Inserts text into the localized 'Status: {0}' pattern. An empty string, as
        /// SetupComponents passes, leaves only the pattern's fixed words.
        /// </summary>
        public void SetStatusText(string text)
        {
            string statusString = string.Format(Localizer.Localize("Status: {0}"), text);
            ProgressSection.StatusTextBlock.Text = statusString;
        }

        /// <summary>
        /// Moves the bar and, at each new ten-percent step, records the matching percent element
        /// and may speak it. m_nextSpokenProgressPercent holds the next threshold, so updates below
        /// it are only drawn. The step chosen is the one that contains the current value, not every
        /// step passed: a jump from 5 to 47 speaks 40 percent once and sets the threshold to 50,
        /// and 10, 20 and 30 are never spoken.
        /// </summary>
        public void SetProgress(uint progressPercent)
        {
            // Update the progress bar
            ProgressSection.ProgressBar.Value = progressPercent;

            // See if we need to self voice the progress percent
            if (progressPercent >= m_nextSpokenProgressPercent)
            {
                // Stays Unknown when no branch matches, as for a repeated 100, and then nothing is
                // recorded or spoken.
                SelfVoicingElementId selfVoicingElementId = SelfVoicingElementId.Unknown;

                if (progressPercent >= 10 && progressPercent < 20)
                {
                    selfVoicingElementId = SelfVoicingElementId.Percent10;
                    m_nextSpokenProgressPercent = 20;
                }
                else if (progressPercent >= 20 && progressPercent < 30)
                {
                    selfVoicingElementId = SelfVoicingElementId.Percent20;
                    m_nextSpokenProgressPercent = 30;
                }
                else if (progressPercent >= 30 && progressPercent < 40)
                {
                    selfVoicingElementId = SelfVoicingElementId.Percent30;
                    m_nextSpokenProgressPercent = 40;
                }
                else if (progressPercent >= 40 && progressPercent < 50)
                {
                    selfVoicingElementId = SelfVoicingElementId.Percent40;
                    m_nextSpokenProgressPercent = 50;
                }
                else if (progressPercent >= 50 && progressPercent < 60)
                {
                    selfVoicingElementId = SelfVoicingElementId.Percent50;
                    m_nextSpokenProgressPercent = 60;
                }
                else if (progressPercent >= 60 && progressPercent < 70)
                {
                    selfVoicingElementId = SelfVoicingElementId.Percent60;
                    m_nextSpokenProgressPercent = 70;
                }
                else if (progressPercent >= 70 && progressPercent < 80)
                {
                    selfVoicingElementId = SelfVoicingElementId.Percent70;
                    m_nextSpokenProgressPercent = 80;
                }
                else if (progressPercent >= 80 && progressPercent < 90)
                {
                    selfVoicingElementId = SelfVoicingElementId.Percent80;
                    m_nextSpokenProgressPercent = 90;
                }
                else if (progressPercent >= 90 && progressPercent < 100)
                {
                    selfVoicingElementId = SelfVoicingElementId.Percent90;
                    m_nextSpokenProgressPercent = 100;
                }
                else if (progressPercent >= 100 && m_currentProgressPercentSelfVoicingId != SelfVoicingElementId.Percent100)
                {
                    // We don't want to keep self voicing every time we receive a progress update of 100 percent
                    // once we've voiced 100 the first time we shouldn't voice it again.
                    selfVoicingElementId = SelfVoicingElementId.Percent100;
                    // No value below 100 reaches 110, and any later value of 100 or more fails the
                    // Percent100 check above, so 100 is recorded and spoken at most once.
                    m_nextSpokenProgressPercent = 110;
                }

                if (selfVoicingElementId != SelfVoicingElementId.Unknown)
                {
                    // Recorded even when it is not spoken, so focusing the progress bar later
                    // reads the latest step.
                    m_currentProgressPercentSelfVoicingId = selfVoicingElementId;

                    // Speaks only on the progress screen and only while the window is active,
                    // using the WPF Window.IsActive property.
                    if (m_displayState == UIDisplayState.DisplayStateProgress && IsActive)
                    {
                        m_audioManager.AddSelfVoicingJobs(new SelfVoicingJob[] { new SelfVoicingJob(m_currentProgressPercentSelfVoicingId) });
                    }
                }                
            }
        }

        /// <summary>
        /// Turns the progress screen into a cancelled screen with a focused Close button. On any
        /// other screen it closes the window instead. Close raises Closing, so DlgOnClosing vetoes
        /// it unless SetupComplete has already run.
        /// </summary>
        public void ShowCancel()
        {
            // If we are canceling from the SetupDlg instead of MessageDlg we need to change 
            // the text to show that setup was cancelled and remove the cancel button
            if (m_displayState == UIDisplayState.DisplayStateProgress)
            {
                SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupCancelledString(m_productName, m_setupAction);
                // The automation name is copied from the new text, so UI Automation clients read
                // the cancelled message rather than the old performing text.
                SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);

                SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Hidden;
                ProgressSection.Visibility = Visibility.Hidden;
                SetupDlgButtons.OptionsButton.Visibility = Visibility.Hidden;
                SetupDlgButtons.PrimaryButton.Visibility = Visibility.Hidden;

                // Re-enabled because SecondaryButtonOnClick disables it after a confirmed cancel.
                SetupDlgButtons.CancelButton.IsEnabled = true;
                SetupDlgButtons.CancelButton.Content   = Localizer.Localize("Close", "Close");
                SetupDlgButtons.CancelButton.Focus();

                KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 3);

                // Set before SelfVoiceEntireWindow, so GetWindowDescriptionSelfVoicingJobs picks
                // the cancel branch.
                m_displayState = UIDisplayState.DisplayStateCancel;

                SelfVoiceEntireWindow();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Shows the completed screen with a focused Close button. The new display state makes
        /// SecondaryButtonOnClick close the window instead of prompting to cancel.
        /// </summary>
        public void ShowComplete()
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupCompletedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);

            SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Hidden;
            ProgressSection.Visibility = Visibility.Hidden;
            SetupDlgButtons.OptionsButton.Visibility = Visibility.Hidden;
            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Hidden;

            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content   = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();
             
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 3);

            // Must precede SelfVoiceEntireWindow, which reads the state to pick the completion
            // text.
            m_displayState = UIDisplayState.DisplayStateComplete;

            SelfVoiceEntireWindow();
        }

        // NOTE: The message is displayed in the ErrorSection of the window (like an error)
        //       but with a Close button (more like a complete)

        public void ShowCompleteWithMessage(string message)
        {
            // The welcome line reuses the normal completion string. The extra message goes into
            // ErrorSection, and its text is also spoken as the footer of the window description.
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupCompletedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);

            SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Hidden;
            ProgressSection.Visibility = Visibility.Hidden;
            ErrorSection.Visibility = Visibility.Visible;
            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Hidden;

            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content   = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();

            ErrorSection.StatusTextBlock.Text = message;
            
            // The message gets a tab stop ahead of Close, so keyboard users can reach it: message
            // 3, Close 4.
            KeyboardNavigation.SetTabIndex(ErrorSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 4);

            m_displayState = UIDisplayState.DisplayStateCompleteWithMessage;

            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// Shows completion with the activation text, which is built from the product name alone
        /// rather than from the action.
        /// </summary>
        public void ShowCompleteWithActivation()
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupCompletedWithActivationString(m_productName);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);

            SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Hidden;
            ProgressSection.Visibility = Visibility.Hidden;
            ErrorSection.Visibility = Visibility.Hidden;
            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Hidden;

            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content   = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 3);

            // In every action branch of GetWindowDescriptionSelfVoicingJobs, this state speaks the
            // install activation element.
            m_displayState = UIDisplayState.DisplayStateCompleteWithActivation;

            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// Shows the failed screen with the error text in ErrorSection and a focused Close button.
        /// The same text is spoken as the footer of the window description.
        /// </summary>
        public void ShowError(string error)
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupFailedString(m_productName, m_setupAction);
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, SetupDlgHeaderText.DlgWelcomeText.Text);

            SetupDlgHeaderText.DlgInstructText.Visibility = Visibility.Hidden;
            ProgressSection.Visibility = Visibility.Hidden;
            ErrorSection.Visibility = Visibility.Visible;
            SetupDlgButtons.OptionsButton.Visibility = Visibility.Hidden;
            SetupDlgButtons.PrimaryButton.Visibility = Visibility.Hidden;

            SetupDlgButtons.CancelButton.IsEnabled = true;
            SetupDlgButtons.CancelButton.Content   = Localizer.Localize("Close", "Close");
            SetupDlgButtons.CancelButton.Focus();

            ErrorSection.StatusTextBlock.Text = error;
            
            KeyboardNavigation.SetTabIndex(ErrorSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 4);

            // Set before SelfVoiceEntireWindow, so the error branch and its footer text are used.
            m_displayState = UIDisplayState.DisplayStateError;

            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// Builds what is spoken for the whole window: title, message, instruction and footer,
        /// chosen first by m_setupAction and then by m_displayState. End screens leave the
        /// instruction Unknown, and only the message and error states fill the footer, from
        /// ErrorSection's text. An action outside the four known ones gives a single Unknown job. A
        /// display state outside the seven listed throws InvalidOperationException.
        /// </summary>
        protected override SelfVoicingJob[] GetWindowDescriptionSelfVoicingJobs()
        {
            switch (m_setupAction)
            {
                case StandardSetupAction.StandardSetupActionInstall:
                {
                    SelfVoicingElementId messageTypeElementId = SelfVoicingElementId.Unknown;
                    SelfVoicingElementId instructionElementId = SelfVoicingElementId.Unknown;
                    string footerText = "";

                    if (m_displayState == UIDisplayState.DisplayStateSetupAction)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallWelcomeText;
                        // The install entry screen speaks the license instruction only while the
                        // license section is visible, as after InitLicenseSetupDlg.
                        instructionElementId = LicenseAgreementSection.IsVisible ? SelfVoicingElementId.LicenseBeginInstructText : SelfVoicingElementId.BeginInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateProgress)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallPerformText;
                        instructionElementId = SelfVoicingElementId.CancelInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCancel)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallCancelText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateComplete)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallCompleteText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCompleteWithMessage)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallCompleteText;
                        footerText           = ErrorSection.StatusTextBlock.Text;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCompleteWithActivation)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallCompleteWithActivationText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateError)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallErrorText;
                        footerText           = ErrorSection.StatusTextBlock.Text;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }

                    // Each action branch returns exactly four jobs, even when the instruction is
                    // Unknown and the footer is empty.
                    return new SelfVoicingJob[] {
                        new SelfVoicingJob(SelfVoicingElementId.ProductInstallDlgTitle),
                        new SelfVoicingJob(messageTypeElementId),
                        new SelfVoicingJob(instructionElementId),
                        new SelfVoicingJob(footerText)
                    };
                }
                case StandardSetupAction.StandardSetupActionRepair:
                {
                    SelfVoicingElementId messageTypeElementId = SelfVoicingElementId.Unknown;
                    SelfVoicingElementId instructionElementId = SelfVoicingElementId.Unknown;
                    string footerText = "";

                    if (m_displayState == UIDisplayState.DisplayStateSetupAction)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductRepairWelcomeText;
                        // Repair has no license or options variant here, so its entry instruction
                        // is always the plain begin text.
                        instructionElementId = SelfVoicingElementId.BeginInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateProgress)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductRepairPerformText;
                        instructionElementId = SelfVoicingElementId.CancelInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCancel)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductRepairCancelText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateComplete)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductRepairCompleteText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCompleteWithMessage)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductRepairCompleteText;
                        footerText           = ErrorSection.StatusTextBlock.Text;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCompleteWithActivation)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallCompleteWithActivationText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateError)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductRepairErrorText;
                        footerText           = ErrorSection.StatusTextBlock.Text;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }

                    return new SelfVoicingJob[] {
                        new SelfVoicingJob(SelfVoicingElementId.ProductRepairDlgTitle),
                        new SelfVoicingJob(messageTypeElementId),
                        new SelfVoicingJob(instructionElementId),
                        new SelfVoicingJob(footerText)
                    };
                }
                case StandardSetupAction.StandardSetupActionUninstall:
                {
                    SelfVoicingElementId messageTypeElementId = SelfVoicingElementId.Unknown;
                    SelfVoicingElementId instructionElementId = SelfVoicingElementId.Unknown;
                    string footerText = "";

                    if (m_displayState == UIDisplayState.DisplayStateSetupAction)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductUninstallWelcomeText;

                        // Based on whether the uninstall options section is displayed set the instruction type accordingly
                        if (UninstallOptionsSection.IsVisible)
                        {
                            // Matches the instruction text set by InitUninstallOptionsSetupDlg:
                            // the options instruction only while the options section is shown.
                            instructionElementId = SelfVoicingElementId.OptionsInstructText;
                        }
                        else
                        {
                            instructionElementId = SelfVoicingElementId.BeginInstructText;
                        }
                        
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateProgress)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductUninstallPerformText;
                        instructionElementId = SelfVoicingElementId.CancelInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCancel)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductUninstallCancelText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateComplete)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductUninstallCompleteText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCompleteWithMessage)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductUninstallCompleteText;
                        footerText           = ErrorSection.StatusTextBlock.Text;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCompleteWithActivation)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallCompleteWithActivationText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateError)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductUninstallErrorText;
                        footerText           = ErrorSection.StatusTextBlock.Text;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }

                    return new SelfVoicingJob[] {
                        new SelfVoicingJob(SelfVoicingElementId.ProductUninstallDlgTitle),
                        new SelfVoicingJob(messageTypeElementId),
                        new SelfVoicingJob(instructionElementId),
                        new SelfVoicingJob(footerText)
                    };
                }
                case StandardSetupAction.StandardSetupActionLayout:
                {
                    SelfVoicingElementId messageTypeElementId = SelfVoicingElementId.Unknown;
                    SelfVoicingElementId instructionElementId = SelfVoicingElementId.Unknown;
                    string footerText = "";

                    if (m_displayState == UIDisplayState.DisplayStateSetupAction)
                    {
                        messageTypeElementId    = SelfVoicingElementId.ProductLayoutWelcomeText;
                        instructionElementId    = SelfVoicingElementId.BeginInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateProgress)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductLayoutPerformText;
                        instructionElementId = SelfVoicingElementId.CancelInstructText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCancel)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductLayoutCancelText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateComplete)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductLayoutCompleteText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCompleteWithMessage)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductLayoutCompleteText;
                        footerText           = ErrorSection.StatusTextBlock.Text;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateCompleteWithActivation)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductInstallCompleteWithActivationText;
                    }
                    else if (m_displayState == UIDisplayState.DisplayStateError)
                    {
                        messageTypeElementId = SelfVoicingElementId.ProductLayoutErrorText;
                        footerText           = ErrorSection.StatusTextBlock.Text;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }

                    return new SelfVoicingJob[] {
                        new SelfVoicingJob(SelfVoicingElementId.ProductLayoutDlgTitle),
                        new SelfVoicingJob(messageTypeElementId),
                        new SelfVoicingJob(instructionElementId),
                        new SelfVoicingJob(footerText)
                    };
                }
                default:
                {
                   // Reached for Unknown or any other action value.
                   return new SelfVoicingJob[] {  new SelfVoicingJob(SelfVoicingElementId.Unknown) };
                }                
            }
        }
        
        /// <summary>
        /// Maps a focused control to the jobs spoken for it. It compares with Equals in a fixed
        /// order and returns on the first match. Checkboxes are voiced by their current state, and
        /// the uninstall checkboxes and the progress bar speak a label first. Null or any other
        /// element gives a single Unknown job.
        /// </summary>
        protected override SelfVoicingJob[] GetControlSelfVoicingJobs(object element)
        {
            if (element != null)
            {
                if (element.Equals(LicenseAgreementSection.LicenseHyperlink))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.LicenseHyperlink) };
                }
                
                if (element.Equals(LicenseAgreementSection.AcceptCheckbox))
                {
                    // The state is read when speaking, so the announcement follows the current
                    // check state.
                    return new SelfVoicingJob[] { new SelfVoicingJob(GetLicenseAcceptCheckboxSelfVoicingElementId()) };
                }

                if (element.Equals(SilentMigrationCheckbox))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(GetSilentMigrationCheckboxSelfVoicingElementId()) };
                }
                
                if (element.Equals(SetupDlgButtons.OptionsButton))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.OptionsButton) };
                }
                
                if (element.Equals(SetupDlgButtons.PrimaryButton))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(GetPrimaryButtonSelfVoicingElementId()) };
                }
                
                if (element.Equals(SetupDlgButtons.CancelButton))
                {
                    // The cancel button is voiced as Close or Cancel from m_setupCompleteState,
                    // not from the display state.
                    return new SelfVoicingJob[] { new SelfVoicingJob(GetSecondaryButtonSelfVoicingElementId()) };
                }
                
                if (element.Equals(UninstallOptionsSection.RemoveSharedCheckbox))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.ProductRemoveSharedComponentsLabel), new SelfVoicingJob(GetRemoveSharedCheckboxSelfVoicingElementId()) };
                }
                
                if (element.Equals(UninstallOptionsSection.RemoveUserSettingsCheckbox))
                {
                    return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.RemoveUserSettingsLabel), new SelfVoicingJob(GetRemoveUserSettingsCheckboxSelfVoicingElementId()) };
                }
                
                if (element.Equals(ProgressSection.ProgressBar))
                {
                    // Example: after SetProgress(47), focusing the bar speaks its label and then
                    // the 40 percent element.
                    return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.ProgressBar), new SelfVoicingJob(m_currentProgressPercentSelfVoicingId) };
                }
            }

            return new SelfVoicingJob[] { new SelfVoicingJob(SelfVoicingElementId.Unknown) };
        }

        /// <summary>
        /// On any end screen this button closes the window. On the entry or progress screen it asks
        /// whether to cancel. After a confirmed cancel the button is disabled, so the prompt cannot
        /// be opened again from it.
        /// </summary>
        private void SecondaryButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            if (m_displayState == UIDisplayState.DisplayStateCancel ||
                m_displayState == UIDisplayState.DisplayStateComplete ||
                m_displayState == UIDisplayState.DisplayStateCompleteWithMessage ||
                m_displayState == UIDisplayState.DisplayStateCompleteWithActivation ||
                m_displayState == UIDisplayState.DisplayStateError)
            {
                // Close goes through DlgOnClosing, which lets it through only after SetupComplete.
                Close();
            }
            else
            {
                HandleCancel(this);

                // HandleCancel sets m_isCancelled only when the user answers Yes.
                if (m_isCancelled)
                {
                    SetupDlgButtons.CancelButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Starts setup. It maps the button's action back to a setup action, collects every choice
        /// into a new ManagedStandardUIData, passes it with this window's handle to StartSetup,
        /// then switches to the progress screen. Choices shown on screen come from the controls;
        /// hidden ones come from the given data or the stored fields.
        /// </summary>
        private void PrimaryButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            StandardSetupAction action = StandardSetupAction.StandardSetupActionUnknown;

            // m_primaryButtonAction always holds one of these four cases after construction,
            // because SetupPrimaryButton throws for any other action.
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
                default:
                    throw new Exception();
            }
            
            // Pass the action type to the engine for setup to process
            var uiData = new ManagedStandardUIData();
            uiData.SetSetupAction(action);

            bool isUpgrade = false;
            // The upgrade flag is passed through unchanged from the data.
            m_givenData.GetIsUpgrade(ref isUpgrade);
            uiData.SetIsUpgrade(isUpgrade);
            
            // The .Value reads need non-null checkboxes, which InitUninstallOptionsSetupDlg
            // ensures by setting them from bools.
            if (UninstallOptionsSection.IsVisible)
            {
                uiData.SetRemoveShared(UninstallOptionsSection.RemoveSharedCheckbox.IsChecked.Value);
                uiData.SetRemoveUserSettings(UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked.Value);

                // Hidden after reading, so the progress screen does not show the options.
                UninstallOptionsSection.Visibility = Visibility.Hidden;
            }
            else
            {
                bool removeShared = false;
                m_givenData.GetRemoveShared(ref removeShared);
                uiData.SetRemoveShared(removeShared);

                bool removeUserSettings = false;
                m_givenData.GetRemoveUserSettings(ref removeUserSettings);
                uiData.SetRemoveUserSettings(removeUserSettings);
            }

            // Even if the setup language is hidden we still want to set it
            string supportedLanguagesString = string.Join(",", m_supportedLanguages.Select(language => language.TLA));
            // Joined by TLA with commas: languages with TLAs 'aaa' and 'bbb' give 'aaa,bbb', and
            // an empty list gives an empty string.
            uiData.SetSupportedSetupLanguages(supportedLanguagesString);
            
            // Even if the setup language is hidden we still want the selected languages to be set if it 
            // has changed from our default
            string selectedLanguagesString = string.Join(",", m_selectedLanguages.Select(language => language.TLA));
            // Reflects any change made in OptionsDlg, since OptionsButtonOnClick replaces
            // m_selectedLanguages.
            uiData.SetSelectedSetupLanguages(selectedLanguagesString);
            
            // Even if the previous JAWS versions radio button is hidden we still want the previous 
            // radio button to be what is selected on the right, if it has changed from defaults
            uiData.SetIsPreviousJAWSVersion2Selected(m_isPreviousJAWSVersion2Selected);
            uiData.SetIsPreviousJAWSVersion1Selected(m_isPreviousJAWSVersion1Selected);

            // The migration choice is set on uiData only when the checkbox is on screen. Otherwise
            // nothing is set for it.
            if(SilentMigrationCheckbox.IsVisible) {
                // The cast throws if IsChecked is null. InitLicenseSetupDlg sets it from a bool.
                uiData.SetIsSilentMigrationSelected((bool)SilentMigrationCheckbox.IsChecked);
                SilentMigrationCheckbox.Visibility = Visibility.Hidden;
            }

            // The handle becomes the owner handle passed to StartSetup.
            WindowInteropHelper owner = new WindowInteropHelper(this);
            m_mtaInterfaceQueue.StartSetup(uiData, (owner != null ? owner.Handle : IntPtr.Zero));

            // TransitionToProgress sets the progress display state before SelfVoiceEntireWindow
            // runs, so the progress description is spoken. Disabling the primary button keeps
            // setup from being started a second time.
            TransitionToProgress();                
            SetupDlgButtons.PrimaryButton.IsEnabled = false;
            SelfVoiceEntireWindow();
        }

        /// <summary>
        /// Opens OptionsDlg modally with the current lists and flags. Its languages and
        /// previous-version flags are then copied back however the dialog was closed, so the next
        /// opening and the primary click both see them.
        /// </summary>
        private void OptionsButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            OptionsDlg optionsDlg = new OptionsDlg(m_useLargeFont,
                                                   m_supportedLanguages,
                                                   m_selectedLanguages,
                                                   m_defaultLanguage,
                                                   m_enableMultiLanguagesSelection,
                                                   m_mtaInterfaceQueue,
                                                   m_enablePreviousJAWSVersion2Selection,
                                                   m_isPreviousJAWSVersion2Selected,
                                                   m_enablePreviousJAWSVersion1Selection,
                                                   m_isPreviousJAWSVersion1Selected);

            optionsDlg.ShowDialog();

            // So that we can remember the selected languages / checkbox selection, then use them the next time
            // we clicked the [Options] button
            m_selectedLanguages = optionsDlg.SelectedLanguages;
            m_isPreviousJAWSVersion2Selected = optionsDlg.IsPreviousJAWSVersion2Selected;
            m_isPreviousJAWSVersion1Selected = optionsDlg.IsPreviousJAWSVersion1Selected;
        }

        /// <summary>
        /// Closing handler. Before SetupComplete, every close attempt shows the cancel prompt
        /// through HandleCancel and is then vetoed, even if the user confirms cancelling. After
        /// SetupComplete the window closes without a prompt.
        /// </summary>
        private void DlgOnClosing(object sender, CancelEventArgs e)
        {
            bool shouldCancel = false;

            if (m_isSetupComplete)
            {
                shouldCancel = false;
            }
            else
            {
                // If a cancel is already pending, HandleCancel returns at once, and the close is
                // still vetoed.
                HandleCancel(this);

                // The window is never closed while setup has not completed yet
                shouldCancel = true;
            }

            e.Cancel = shouldCancel;
        }

        /// <summary>
        /// On the license screen, the accept checkbox is what enables or disables the primary
        /// button. The same state change is then voiced like any other checkbox.
        /// </summary>
        private void LicenseAgreementSectionOnAcceptCheckboxStateChangedEvent(bool isChecked)
        {
            SetupDlgButtons.PrimaryButton.IsEnabled = isChecked;
            CheckboxStateChangedEvent(isChecked);
        }
        
        /// <summary>
        /// By load time SetupComponents has already set both buttons' content.
        /// </summary>
        private void DlgOnLoaded(object sender, RoutedEventArgs e)
        {
            UIHelper.ResizeButtons(ref SetupDlgButtons.PrimaryButton, ref SetupDlgButtons.CancelButton);
        }
        
        /// <summary>
        /// Switches to the progress screen: performing text, Escape instruction, visible progress
        /// section, new tab order, progress ticks started and focus on the bar.
        /// </summary>
        private void TransitionToProgress()
        {
            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupPerformingString(m_productName, m_setupAction);
            // The automation name gets a trailing period, so text 'X' becomes the name 'X.'.
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, string.Format("{0}.", SetupDlgHeaderText.DlgWelcomeText.Text));
            SetupDlgHeaderText.DlgInstructText.Text = Localizer.Localize("Press Escape to Cancel.");

            LicenseAgreementSection.Visibility = Visibility.Hidden;
            SetupDlgButtons.OptionsButton.Visibility = Visibility.Hidden;
            ProgressSection.Visibility = Visibility.Visible;

            // The bar's focus handlers are added here, so GetControlSelfVoicingJobs is consulted
            // for it once it takes focus.
            ProgressSection.ProgressBar.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            ProgressSection.ProgressBar.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
            
            // Example of the resulting order: status text 3, bar 4, primary 5, cancel 6.
            KeyboardNavigation.SetTabIndex(ProgressSection.StatusTextBlock, 3);
            KeyboardNavigation.SetTabIndex(ProgressSection.ProgressBar, 4);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.PrimaryButton, 5);
            KeyboardNavigation.SetTabIndex(SetupDlgButtons.CancelButton, 6);

            // Set before focusing the bar and before the caller's SelfVoiceEntireWindow. This
            // state is also what lets SetProgress speak percents.
            m_displayState = UIDisplayState.DisplayStateProgress;

            // Ticks run until SetupComplete or HandleCancel stops them. HandleCancel restarts them
            // after its prompt if they were playing.
            m_audioManager.BeginPlayingProgressTicks(m_progressTickMSInterval);

            ProgressSection.ProgressBar.Focus();
        }

        /// <summary>
        /// Shared setup done once from the constructor: the primary button's action and caption,
        /// the Cancel caption, the banner image, the welcome text, and the click and focus handlers
        /// for all three buttons.
        /// </summary>
        private void SetupComponents()
        {
            SetupPrimaryButton();
            SetupDlgButtons.CancelButton.Content = Localizer.Localize("Cancel", "Cancel");

            // new Uri needs an absolute path or URI, so a relative m_bannerFilePath throws
            // UriFormatException here, inside the constructor.
            ImageBanner.Source = new BitmapImage(new Uri(m_bannerFilePath));

            SetupDlgHeaderText.DlgWelcomeText.Text = UIHelper.CreateProductSetupWelcomeString(m_productName, m_setupAction);
            // The automation name gets a trailing period, as in TransitionToProgress.
            SetupDlgHeaderText.DlgWelcomeText.SetValue(AutomationProperties.NameProperty, string.Format("{0}.", SetupDlgHeaderText.DlgWelcomeText.Text));
            // Example: with a window FontSize of 12, the welcome text is drawn at 18.
            SetupDlgHeaderText.DlgWelcomeText.FontSize = FontSize + 6;

            SetupDlgButtons.OptionsButton.Click += OptionsButtonOnClick;
            SetupDlgButtons.PrimaryButton.Click += PrimaryButtonOnClick;
            SetupDlgButtons.CancelButton.Click += SecondaryButtonOnClick;

            // Starts the status line as the pattern with empty text.
            SetStatusText("");

            SetupDlgButtons.OptionsButton.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            SetupDlgButtons.OptionsButton.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            SetupDlgButtons.PrimaryButton.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            SetupDlgButtons.PrimaryButton.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;

            SetupDlgButtons.CancelButton.GotKeyboardFocus += HandleControlSelfVoicingOnKeyboardFocus;
            SetupDlgButtons.CancelButton.LostKeyboardFocus += HandleControlSelfVoicingOnLostKeyboardFocus;
        }

        /// <summary>
        /// Asks the user to confirm cancelling, in a modal MessageDlg owned by window. Setup is
        /// paused and progress ticks are silenced while the dialog is open. On Yes it sends a
        /// cancel end status and sets m_isCancelled, so later calls return without prompting again.
        /// </summary>
        private void HandleCancel(Window window)
        {
            if (m_isCancelled)
            {
                // If we are already in the process of cancelling just return without displaying the dlg
                return;
            }

            // Stop playing the progress ticks while a message box is displayed
            bool wasPlayingProgressTicks = false;

            if (m_audioManager.IsPlayingProgressTicks())
            {
                wasPlayingProgressTicks = true;
                m_audioManager.StopPlayingProgressTicks();
            }

            MessageDlg messageDlg = new MessageDlg(Title, m_useLargeFont, m_mtaInterfaceQueue, m_audioManager);

            messageDlg.Owner = window;
            messageDlg.InitCancelDlg();

            // The finally block resumes setup even if ShowDialog throws, so the pause is always
            // undone once this point is reached.
            m_mtaInterfaceQueue.SetPauseSetup(true);
            try
            {
                messageDlg.ShowDialog();
            }
            finally
            {
                m_mtaInterfaceQueue.SetPauseSetup(false);
            }

            // Determine if we need to cancel the currently running setup process
            if (messageDlg.Result == MessageDlg.MessageDlgResult.Yes)
            {
                // Notify the setup process cancel has been selected 
                // We set this as a pending cancel because the complete message is asynchronous
                m_mtaInterfaceQueue.EndSetup(EndSetupStatus.EndSetupStatusCancel);
                
                m_isCancelled = true;
                SetStatusText(Localizer.Localize("Cancelling..."));
            }

            // Ticks resume whether or not the user cancelled.
            if (wasPlayingProgressTicks)
            {
                m_audioManager.BeginPlayingProgressTicks(m_progressTickMSInterval);
            }
        }

        /// <summary>
        /// Reads the action from the data again and sets both the button action and the button
        /// caption. Any action other than the four known ones throws ArgumentException, which
        /// aborts the constructor.
        /// </summary>
        private void SetupPrimaryButton()
        {
            StandardSetupAction setupAction = default(StandardSetupAction);
            m_givenData.GetSetupAction(ref setupAction);

            switch (setupAction)
            {
                case StandardSetupAction.StandardSetupActionInstall:
                    m_primaryButtonAction = ButtonAction.ButtonActionInstall;
                    break;
                case StandardSetupAction.StandardSetupActionRepair:
                    m_primaryButtonAction = ButtonAction.ButtonActionRepair;
                    break;
                case StandardSetupAction.StandardSetupActionUninstall:
                     m_primaryButtonAction = ButtonAction.ButtonActionUninstall;
                    break;
                case StandardSetupAction.StandardSetupActionLayout:
                    m_primaryButtonAction = ButtonAction.ButtonActionLayout;
                    break;
                default:
                     throw new ArgumentException();
            }

            SetupDlgButtons.PrimaryButton.Content = UIHelper.CreateStandardSetupActionString(setupAction);
        }

        /// <summary>
        /// Keyed on m_setupAction from the constructor. An unknown action gives Unknown rather than
        /// throwing.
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

        /// <summary>
        /// m_setupCompleteState is assigned in SetupComplete, so until then the button is voiced as
        /// Cancel. Afterwards the cancelled, complete and failed states voice it as Close.
        /// </summary>
        private SelfVoicingElementId GetSecondaryButtonSelfVoicingElementId()
        {
            switch (m_setupCompleteState) {
            case UISetupState.UISetupStateCancelled:
            case UISetupState.UISetupStateComplete:
            case UISetupState.UISetupStateFailed:
                return SelfVoicingElementId.CloseButton;
            default:
                break;
            }

            return SelfVoicingElementId.CancelButton;
        }

        /// <summary>
        /// Reads .Value, so the checkbox must not be indeterminate. The same holds for the three
        /// helpers below.
        /// </summary>
        private SelfVoicingElementId GetLicenseAcceptCheckboxSelfVoicingElementId()
        {
            if (LicenseAgreementSection.AcceptCheckbox.IsChecked.Value)
            {
                return SelfVoicingElementId.LicenseCheckboxTextChecked;
            }
            else
            {
                return SelfVoicingElementId.LicenseCheckboxTextNotChecked;
            }
        }
        
        private SelfVoicingElementId GetRemoveSharedCheckboxSelfVoicingElementId()
        {
            if (UninstallOptionsSection.RemoveSharedCheckbox.IsChecked.Value)
            {
                return SelfVoicingElementId.RemoveSharedComponentsChecked;
            }
            else
            {
                return SelfVoicingElementId.RemoveSharedComponentsNotChecked;
            }
        }
        
        private SelfVoicingElementId GetRemoveUserSettingsCheckboxSelfVoicingElementId()
        {
            if (UninstallOptionsSection.RemoveUserSettingsCheckbox.IsChecked.Value)
            {
                return SelfVoicingElementId.RemoveUserSettingsChecked;
            }
            else
            {
                return SelfVoicingElementId.RemoveUserSettingsNotChecked;
            }
        }

        private SelfVoicingElementId GetSilentMigrationCheckboxSelfVoicingElementId()
        {
            if (SilentMigrationCheckbox.IsChecked.Value)
            {
                return SelfVoicingElementId.SilentMigrationChecked;
            }
            else
            {
                return SelfVoicingElementId.SilentMigrationNotChecked;
            }
        }

        /// <summary>
        /// Shared by the license, uninstall and migration checkboxes. Current self-voicing audio is
        /// stopped first, so the new state is the next thing voiced.
        /// </summary>
        private void CheckboxStateChangedEvent(bool isChecked)
        {
            var selfVoicingElementId = isChecked ? SelfVoicingElementId.Selected : SelfVoicingElementId.Unselected;

            m_audioManager.StopPlayingSelfVoicingAudio();
            m_audioManager.AddSelfVoicingJobs(new SelfVoicingJob[] { new SelfVoicingJob(selfVoicingElementId) });
        }

        private void OnSilentMigrationCheckboxChecked(object sender, RoutedEventArgs e)
        {
            CheckboxStateChangedEvent(true);
        }

        private void OnSilentMigrationCheckboxUnchecked(object sender, RoutedEventArgs e)
        {
            CheckboxStateChangedEvent(false);
        }

        /// <summary>
        /// Only the language flag and the two previous-version flags count. The silent-migration
        /// flag has its own checkbox and does not make the Options button appear.
        /// </summary>
        private bool AreAnyOptionsEnabled()
        {
            return m_enableSetupLanguageSelection || 
                    m_enablePreviousJAWSVersion2Selection || 
                    m_enablePreviousJAWSVersion1Selection;
        }
    }
}
