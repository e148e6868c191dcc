namespace ManagedSetupUI.Dialogs
{
    public partial class SetupDlgHeaderText
    {
        /// <summary>
        /// Loads the welcome and instruction texts defined in XAML; the setup dialog fills them.
        /// </summary>
        public SetupDlgHeaderText()
        {
            this.InitializeComponent();
        }
    }
}
