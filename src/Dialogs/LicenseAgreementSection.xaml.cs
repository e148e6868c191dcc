using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using ManagedSetupSupport.Unmanaged;
using LocalizerDotNetAPI;

namespace ManagedSetupUI.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseAgreementSection.xaml
    /// </summary>
    public partial class LicenseAgreementSection : Grid
    {
        public LicenseAgreementSection()
        {
            InitializeComponent();

            // The link text is localized at construction; the target is set separately through
            // SetLicenseURL.
            LicenseHyperlink.Inlines.Add(Localizer.Localize("License agreement"));
        }

        #region License agreement

        /// <summary>
        /// Checkbox state changed delegate
        /// </summary>
        /// <param name="isChecked"></param>
        public delegate void AccecptCheckboxStateHandler(bool isChecked);

        /// <summary>
        /// Checkbox state changed event
        /// </summary>
        public event AccecptCheckboxStateHandler AcceptCheckboxStateChangedEvent;

        /// <summary>
        /// License agreement URL
        /// </summary>
        public string LicenseUrl { get; set; }

        /// <summary>
        /// Set a new license URL
        /// </summary>
        /// <param name="licenseUrl"></param>
        public void SetLicenseURL(string licenseUrl)
        {
            // Throws UriFormatException for a malformed or relative string and
            // ArgumentNullException for null.
            LicenseHyperlink.NavigateUri = new System.Uri(licenseUrl);
        }


        /// <summary>
        /// Checkbox state changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAcceptCheckboxChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null dereference.
            AccecptCheckboxStateHandler handler = AcceptCheckboxStateChangedEvent;
            // We want to be able to enable the next button if the user accepted the license agreement
            // or disable and show the license agreement label to let the user read the license agreement
            if (handler != null)
            {
                handler(true);
            }
        }

        /// <summary>
        /// Checkbox state changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAcceptCheckboxUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            AccecptCheckboxStateHandler handler = AcceptCheckboxStateChangedEvent;
            // We want to be able to enable the next button if the user accepted the license agreement
            // or disable and show the license agreement label to let the user read the license agreement
            if (handler != null)
            {
                handler(false);
            }
        }

        /// <summary>
        /// Launch the link
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenEulaLink(object sender, RequestNavigateEventArgs e)
        {
            // We want to launch the EULA in the user's browser. To ensure that
            // the browser launches, we make a call to LockSetForegroundWindow
            // before launching the browser.
            User32.LockSetForegroundWindow(User32.LSFW_UNLOCK);
            // Starting the absolute URI through the shell opens it in the registered handler
            // rather than inside the installer window.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marked handled so WPF does not try to navigate the hyperlink itself.
            e.Handled = true;
        }

        #endregion // License agreement
    }
}
