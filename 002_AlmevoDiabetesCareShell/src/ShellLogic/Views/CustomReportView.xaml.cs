/*
 * No logic of its own; the constructor just loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace Almevo.DiabetesCare.ShellLogic.Views
{
    public partial class CustomReportView : UserControl
    {
        public CustomReportView()
        {
            InitializeComponent();
        }
    }
}
