/*
 * No logic here; creating the control just loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Almevo.DiabetesCare.Shell.Views
{
    public partial class SetupSharingView : UserControl
    {
        public SetupSharingView()
        {
            InitializeComponent();
        }
    }
}
