/*
 * Shows two uninstall check boxes and passes each of their state changes to the owner as a bool
 * through its own event: one event for removing shared components, one for removing user settings.
 * InitSection fills in the explanatory text below the boxes. The Checked handlers raise their
 * event with true, and the Unchecked handlers raise it with false. Owners learn only about
 * changes, not about the boxes' starting state.
 */
using System.Windows.Controls;

namespace ManagedSetupUI.Dialogs
{
    public partial class UninstallOptionsSection : Grid
    {
        // Defines the custom event and delegate to propagate the user preference,
        // by telling the owner which check box, if any,
        // they want to be selected
        public delegate void RemoveSharedCheckboxStateHandler(bool isChecked);
        /// <summary>
        /// Raised with true when the shared-components box is checked and false when it is
        /// unchecked.
        /// </summary>
        public event RemoveSharedCheckboxStateHandler RemoveSharedCheckboxStateChangedEvent;
        public delegate void RemoveUserSettingsCheckboxStateHandler(bool isChecked);
        public event RemoveUserSettingsCheckboxStateHandler RemoveUserSettingsCheckboxStateChangedEvent;

        public UninstallOptionsSection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// productName fills {0} and companyName fills {1}. Every translation of the first string
        /// must keep to these two placeholders, or string.Format throws a FormatException.
        /// </summary>
        public void InitSection(string productName, string companyName)
        {
            RemoveSharedCheckboxText.Text = string.Format(LocalizerDotNetAPI.Localizer.Localize("If another version of {0} or other {1} products are installed, some functionality could be disabled by removing shared components."), productName, companyName);
            RemoveUserSettingsCheckboxText.Text = LocalizerDotNetAPI.Localizer.Localize("Leaving user settings will not harm your computer.");
        }

        private void OnRemoveSharedCheckboxChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The delegate is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation. With no subscribers, the change
            // is dropped.
            RemoveSharedCheckboxStateHandler handler = RemoveSharedCheckboxStateChangedEvent;
            if (handler != null)
            {
                handler(true);
            }
        }

        private void OnRemoveSharedCheckboxUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            RemoveSharedCheckboxStateHandler handler = RemoveSharedCheckboxStateChangedEvent;
            if (handler != null)
            {
                handler(false);
            }
        }

        private void OnRemoveUserSettingsCheckboxChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            RemoveUserSettingsCheckboxStateHandler handler = RemoveUserSettingsCheckboxStateChangedEvent;
            if (handler != null)
            {
                handler(true);
            }
        }

        private void OnRemoveUserSettingCheckboxUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same local-copy pattern as above. Reports false so the owner keeps user settings.
            RemoveUserSettingsCheckboxStateHandler handler = RemoveUserSettingsCheckboxStateChangedEvent;
            if (handler != null)
            {
                handler(false);
            }
        }
    }
}
