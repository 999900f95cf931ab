/*
 * The constructor only builds the layout declared in the XAML markup.
 */
using System.Windows.Controls;

namespace Almevo.DiabetesCare.Shell.Views
{
    public partial class ActivationView : UserControl
    {
        public ActivationView()
        {
            InitializeComponent();
        }
    }
}
