using System.Windows;

namespace Almevo.DiabetesCare.Shell.Views.Dialogs {
	/// <summary>
	/// Asks the question; Yes gives true to the caller of ShowDialog, No and closing give false.
	/// </summary>
	public partial class ConfirmResultsWithdraw : Window {
		public ConfirmResultsWithdraw() {
			InitializeComponent();
		}

		private void Yes_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = true;
		}
	}
}
