using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using LocalizerDotNetAPI;
using ManagedSetupSupport.UI;

namespace ManagedSetupUI.Dialogs
{
    /// <summary>
    /// Interaction logic for OptionsDlg.xaml
    /// </summary>
    public partial class OptionsDlg : CustomWindow
    {
#region Member variables
        /// <summary>
        /// List of languages that can be used to install the product
        /// </summary>
        List<Language> m_supportedLanguages;

        /// <summary>
        /// Saves the original selection to be restored in case the user cancels the dialog.
        /// </summary>
        List<Language> m_originalSelectedLanguages;

        /// <summary>
        /// Saves the original selection of Previous JAWS Version 2 option to be restored in case the user Cancels the options dialog.
        /// </summary>
        private bool m_originalIsPreviousJAWSVersion2Selected;

        /// <summary>
        /// Saves the original selection of Previous JAWS Version 1 option to be restored in case the user Cancels the options dialog.
        /// </summary>
        private bool m_originalIsPreviousJAWSVersion1Selected;

        /// <summary>
        /// User click on OK or Cancel.
        /// </summary>
        bool m_saveChanges = false;

        /// <summary>
        /// Keep track if the selection support single language or multiple language selection.
        /// </summary>
        bool m_isMulitSelect;

        /// <summary>
        /// Default language, should be en-US.  Used to validate a selection.
        /// </summary>
        Language m_defaultLanguage;
#endregion


#region Constants
        /// <summary>
        /// TLA compared case-insensitively against each supported language so English can be
        /// dropped from the multi-select list; "ENU" and "enu" both match.
        /// </summary>
        const string USEnglishTLA = "enu";
#endregion


#region Properties
        /// <summary>
        /// Property that support binding for the selected items
        /// </summary>
        public bool IsPreviousJAWSVersion2Selected { get; private set; }
        /// <summary>
        /// Both JAWS flags stay false unless the matching checkbox is enabled, because the
        /// originals are only captured inside the enable branches and a cancel restores those
        /// originals.
        /// </summary>
        public bool IsPreviousJAWSVersion1Selected { get; private set; }
        /// <summary>
        /// Never empty after SetSelectedLanguages runs: if nothing but the default language was
        /// chosen, the default is put back as the only entry.
        /// </summary>
        public List<Language> SelectedLanguages { get; private set; } = new List<Language>();

#endregion

#region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="useLargeFont"></param>
        /// <param name="supportedLanguages"></param>
        /// <param name="selectedLanguages">current selected items</param>
        /// <param name="defaultLanguage">Default language, should be en-US.  Used to validate a selection</param>
        /// <param name="enableMultiLanguagesSelection"></param>
        /// <param name="mtaInterfaceQueue"></param>
        /// <param name="enablePreviousJAWSVersion2Selection"></param>
        /// <param name="isPreviousJAWSVersion2Selected">Option if Previous JAWS Version 2 is installed.</param>
        /// <param name="enablePreviousJAWSVersion1Selection"></param>
        /// <param name="isPreviousJAWSVersion1Selected">Option if Previous JAWS Version 1 is installed.</param>
        public OptionsDlg(bool useLargeFont,
                          List<Language> supportedLanguages,  List<Language> selectedLanguages, Language defaultLanguage,
                          bool enableMultiLanguagesSelection, UIMTAInterfaceQueue mtaInterfaceQueue,
                          bool enablePreviousJAWSVersion2Selection, bool isPreviousJAWSVersion2Selected,
                          bool enablePreviousJAWSVersion1Selection, bool isPreviousJAWSVersion1Selected) : base (useLargeFont,
                                                                                                                mtaInterfaceQueue)
        {
            InitializeComponent();
            this.Title = Localizer.Localize ("Options");
            this.m_supportedLanguages = supportedLanguages;
            // Kept by reference, not copied; cancel restores from this list, and in single-select
            // mode element 0 is read, so it must hold at least one language when the list box is
            // shown.
            this.m_originalSelectedLanguages = selectedLanguages;
            this.m_isMulitSelect = enableMultiLanguagesSelection;
            this.m_defaultLanguage = defaultLanguage;

            // Checked before SetSelectedLanguages, which silently does nothing without a default
            // language.
            if (this.m_defaultLanguage == null)
            {
                throw new InvalidOperationException("OptionsDlg(constructor):  The default language is not defined");
            }

            SetSelectedLanguages(this.m_originalSelectedLanguages);
            // With one or zero supported languages there is no choice to make, so the list and its
            // labels are hidden and DataContext is left unset.
            bool hasAdditionalLanguagesToSelect = this.m_supportedLanguages.Count > 1;

            if (hasAdditionalLanguagesToSelect)
            {
                DataContext = this;

                if (m_isMulitSelect)
                {
                    this.ProductLanguageListBox.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;

                    // English (enu) is a required language and the USEnglishTLA TLA in the list
                    // of supported languages.

                    // Remove English if it is in the list of supported languages.
                    this.m_supportedLanguages.RemoveAll(supportedLanguage => string.Compare(supportedLanguage.TLA, USEnglishTLA, true) == 0);

                    this.EnglishAlwaysInstalledLabel.Visibility = Visibility.Visible;
                    this.MultipleLanguageListLabel.Visibility = Visibility.Visible;
                    this.LanguageListLabel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.ProductLanguageListBox.SelectionMode = SelectionMode.Single;
                    this.EnglishAlwaysInstalledLabel.Visibility = Visibility.Collapsed;
                    this.MultipleLanguageListLabel.Visibility = Visibility.Collapsed;
                    this.LanguageListLabel.Visibility = Visibility.Visible;
                }

                this.ProductLanguageListBox.ItemsSource = this.m_supportedLanguages;
                this.ProductLanguageListBox.DisplayMemberPath = "DisplayName";

                // Set the original selection of the supported languages
                // selected items.

                if (m_isMulitSelect)
                {
                    // En-US (English) is default selection and is always selected in addition to
                    // the other selected languages.
                    this.m_originalSelectedLanguages.ForEach(lang => { this.ProductLanguageListBox.SelectedItems.Add(lang); });
                    // The default language is added to SelectedItems even though English was just
                    // removed from ItemsSource, so this only selects a visible item if the default
                    // is not the "enu" entry.
                    this.ProductLanguageListBox.SelectedItems.Add(m_defaultLanguage);
                }
                else
                {
                    // Scroll the item into view
                    // to avoid the need of the user to scroll to find the current selected item.
                    this.ProductLanguageListBox.ScrollIntoView(m_originalSelectedLanguages[0]);

                    // The handler is attached only after this assignment, so setting the initial
                    // selection does not overwrite SelectedLanguages.
                    this.ProductLanguageListBox.SelectedItem = this.m_originalSelectedLanguages[0];
                }

                this.ProductLanguageListBox.SelectionChanged += ProductLanguageListBox_SelectionChanged;
            }
            else
            {
                this.ProductLanguageListBox.Visibility = Visibility.Collapsed;
                this.LanguageListLabel.Visibility = Visibility.Collapsed;
                this.MultipleLanguageListLabel.Visibility = Visibility.Collapsed;
                this.EnglishAlwaysInstalledLabel.Visibility = Visibility.Collapsed;
            }

            this.OkCancelButtonsSection.OKButton.Click += OKButton_Click;
            this.OkCancelButtonsSection.CancelButton.Click += CancelButton_Click;

            if (enablePreviousJAWSVersion2Selection)
            {
                this.PreviousJAWSVersion2Checkbox.Visibility = Visibility.Visible;
                this.m_originalIsPreviousJAWSVersion2Selected = isPreviousJAWSVersion2Selected;
                this.PreviousJAWSVersion2Checkbox.IsChecked = this.m_originalIsPreviousJAWSVersion2Selected;
            }
            else
            {
                this.PreviousJAWSVersion2Checkbox.Visibility = Visibility.Collapsed;
            }

            if (enablePreviousJAWSVersion1Selection)
            {
                this.PreviousJAWSVersion1Checkbox.Visibility = Visibility.Visible;
                this.m_originalIsPreviousJAWSVersion1Selected = isPreviousJAWSVersion1Selected;
                this.PreviousJAWSVersion1Checkbox.IsChecked = this.m_originalIsPreviousJAWSVersion1Selected;
            }
            else
            {
                this.PreviousJAWSVersion1Checkbox.Visibility = Visibility.Collapsed;
            }

            // Update the tab index of the UI elements.
            int tabIndex = 1;
            if (hasAdditionalLanguagesToSelect)
            {
                KeyboardNavigation.SetTabIndex(ProductLanguageListBox, tabIndex++);
            }

            if (enablePreviousJAWSVersion2Selection)
            {
                KeyboardNavigation.SetTabIndex(this.PreviousJAWSVersion2Checkbox, tabIndex++);
            }

            if (enablePreviousJAWSVersion1Selection)
            {
                KeyboardNavigation.SetTabIndex(this.PreviousJAWSVersion1Checkbox, tabIndex++);
            }

            // OK Button
            KeyboardNavigation.SetTabIndex(this.OkCancelButtonsSection.OKButton, tabIndex++);

            // Cancel Button
            KeyboardNavigation.SetTabIndex(this.OkCancelButtonsSection.CancelButton, tabIndex++);
        }
#endregion

#region Language selection
        /// <summary>
        /// Process the user's language selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductLanguageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilt from SelectedItems on every change, so the result reflects the whole current
            // selection rather than the delta in e.
            List<Language> selectedLanguages = new List<Language>();

            // if we allow multi-selection we need to get in the loop to iterate the collection
            foreach (var item in ProductLanguageListBox.SelectedItems)
            {
                var lang = item as Language;
                if (lang != null)
                {
                    selectedLanguages.Add(lang);
                }
            }

            SetSelectedLanguages(selectedLanguages);
        }

        /// <summary>
        /// Window closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing by the window frame leaves m_saveChanges false, so it is treated the same as
            // Cancel.
            if (!m_saveChanges)
            {
                // restore the old values if the user cancel the options dialog
                SetSelectedLanguages(m_originalSelectedLanguages);
                IsPreviousJAWSVersion2Selected = m_originalIsPreviousJAWSVersion2Selected;
                IsPreviousJAWSVersion1Selected = m_originalIsPreviousJAWSVersion1Selected;
            }
            else
            {
                // Not when English is already in the list, as when SetSelectedLanguages put the
                // default back because nothing else was selected.
                if (m_isMulitSelect && !SelectedLanguages.Exists(language => string.Compare(language.TLA, USEnglishTLA, true) == 0))
                {
                    // MSI localization needs to know that English is also installed.
                    Language english = new Language();
                    english.TLA = USEnglishTLA;
                    // Added after SetSelectedLanguages has filtered out the default, so the saved
                    // result carries English by TLA alone; this instance has only TLA set.
                    SelectedLanguages.Add(english);
                }
            }
        }


        /// <summary>
        /// Load the button colors
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DlgOnLoaded(object sender, RoutedEventArgs e)
        {
            // Done on Loaded because button sizes depend on laid-out content.
            UIHelper.ResizeButtons(ref this.OkCancelButtonsSection.OKButton, ref this.OkCancelButtonsSection.CancelButton);
        }
#endregion

#region OKButton_Click and Cancel_Click
        /// <summary>
        /// The OK button is clicked by the user.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.m_saveChanges = true;
            this.Close();
        }

        /// <summary>
        /// The cancel button is clicked by the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            m_saveChanges = false;
            this.Close();
        }
#endregion

        /// <summary>
        /// Event handler for when the checkbox is checked.
        /// Sets the value of the Previous JAWS Version 2 option.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPreviousJAWSVersion2CheckboxChecked(object sender, RoutedEventArgs e)
        {
            IsPreviousJAWSVersion2Selected = true;
        }

        /// <summary>
        /// Event handler for when the checkbox is unchecked.
        /// Sets the value of the Previous JAWS Version 2 option.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPreviousJAWSVersion2CheckboxUnchecked(object sender, RoutedEventArgs e)
        {
            IsPreviousJAWSVersion2Selected = false;
        }

        /// <summary>
        /// Event handler for when the checkbox is checked.
        /// Sets the value of the Previous JAWS Version 1 option.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPreviousJAWSVersion1CheckboxChecked(object sender, RoutedEventArgs e)
        {
            IsPreviousJAWSVersion1Selected = true;
        }

        /// <summary>
        /// Event handler for when the checkbox is unchecked.
        /// Sets the value of the Previous JAWS Version 1 option.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPreviousJAWSVersion1CheckboxUnchecked(object sender, RoutedEventArgs e)
        {
            IsPreviousJAWSVersion1Selected = false;
        }

        /// <summary>
        /// Update the selected language list.  Always add the default language to the selection.
        /// </summary>
        /// <param name="languages"></param>
        private void SetSelectedLanguages(List<Language> languages)
        {
            // Without a default language the previous SelectedLanguages contents are left
            // untouched.
            if(this.m_defaultLanguage == null)
            {
                // The constructor already rejects a missing default language.
                return;
            }

            this.SelectedLanguages.Clear();

            if (languages != null && languages.Count > 0)
            {
                foreach (var language in languages)
                {
                    // The default language is filtered out here and only re-added when it would
                    // otherwise leave the list empty; e.g. {en-US, de-DE} yields {de-DE}, {en-US}
                    // yields {en-US}.
                    if (!language.Equals(this.m_defaultLanguage))
                    {
                        // only add if the language not the default language.
                        this.SelectedLanguages.Add(language);
                    }
                }
            }

            if (this.SelectedLanguages.Count == 0)
            {
                // add default back
                this.SelectedLanguages.Add(this.m_defaultLanguage);
            }

        }
    }
}
