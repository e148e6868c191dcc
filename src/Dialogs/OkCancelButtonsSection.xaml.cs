namespace ManagedSetupUI.Dialogs
{
    public partial class OkCancelButtonsSection
    {
        /// <summary>
        /// Loads the OK and Cancel buttons defined in XAML; OK is the default button.
        /// </summary>
        public OkCancelButtonsSection()
        {
            this.InitializeComponent();
        }
    }
}
