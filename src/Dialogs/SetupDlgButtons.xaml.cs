namespace ManagedSetupUI.Dialogs
{
    public partial class SetupDlgButtons
    {
        /// <summary>
        /// Loads the setup dialog buttons defined in XAML. Enter presses the primary button and
        /// Escape the cancel button; the options button stays hidden until the dialog shows it.
        /// </summary>
        public SetupDlgButtons()
        {
            this.InitializeComponent();
        }
    }
}
