namespace ManagedSetupUI.Dialogs
{
    public partial class YesNoButtonsSection
    {
        /// <summary>
        /// Loads the Yes and No buttons defined in XAML; Yes is the default button.
        /// </summary>
        public YesNoButtonsSection()
        {
            this.InitializeComponent();
        }
    }
}
