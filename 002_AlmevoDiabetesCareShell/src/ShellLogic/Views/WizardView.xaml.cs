/*
 * The constructor only builds the layout declared in the XAML markup.
 */
using System.Windows.Controls;

namespace Almevo.DiabetesCare.ShellLogic.Views
{
    public partial class WizardView : UserControl
    {
        public WizardView()
        {
            InitializeComponent();
        }
    }
}
