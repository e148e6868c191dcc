namespace ManagedSetupUI.Dialogs
{
    public partial class ErrorSection
    {
        /// <summary>
        /// Loads the status text defined in XAML, which shows an error or a message.
        /// </summary>
        public ErrorSection()
        {
            this.InitializeComponent();
        }
    }
}
