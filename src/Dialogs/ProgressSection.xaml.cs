using System.Windows.Controls;

namespace ManagedSetupUI.Dialogs
{
    /// <summary>
    /// Interaction logic for ProgressSection.xaml
    /// </summary>
    public partial class ProgressSection : Grid
    {
        public ProgressSection()
        {
            InitializeComponent();
        }
    }
}
