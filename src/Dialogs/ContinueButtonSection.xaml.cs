/*
 * Constructing the section only loads its markup-defined controls.
 */
namespace ManagedSetupUI.Dialogs
{
    public partial class ContinueButtonSection
    {
        public ContinueButtonSection()
        {
            this.InitializeComponent();
        }
    }
}
