/*
 * Constructing the section only loads its markup-defined controls.
 */
namespace ManagedSetupUI.Dialogs
{
    public partial class OkButtonSection
    {
        public OkButtonSection()
        {
            this.InitializeComponent();
        }
    }
}
