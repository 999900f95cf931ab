/*
 * Dialog code-behind whose button sets DialogResult to true, and whose Closing handler sets it to
 * true as well when the window closes another way.
 */
using System.Windows;
using System.Windows.Controls;

namespace Almevo.DiabetesCare.Shell.Views.Dialogs {
	/// <summary>
	/// Interaction logic for UnhandledExceptionWindow.xaml
	/// </summary>
	public partial class UnhandledExceptionWindow : System.Windows.Window {
		public UnhandledExceptionWindow() {
			InitializeComponent();
			this.Closing += (sender, e) => {
				this.DialogResult = true;
			};
		}

		private void button1_Click(object sender, RoutedEventArgs e){
			this.DialogResult = true;
		}
	}
}
