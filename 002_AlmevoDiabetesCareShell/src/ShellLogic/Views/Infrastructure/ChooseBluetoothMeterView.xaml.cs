/*
 * Code-behind without behavior: constructing the control only builds the layout declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace Almevo.DiabetesCare.ShellLogic.Views.Infrastructure
{
    public partial class ChooseBluetoothMeterView : UserControl
    {
        public ChooseBluetoothMeterView()
        {
            InitializeComponent();
        }
    }
}
