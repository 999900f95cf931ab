using System.Windows;

namespace Almevo.DiabetesCare.Shell.Views.Dialogs {
	/// <summary>
	/// Shown while an update is applied; its DataContext supplies the progress text, such as "42%".
	/// </summary>
	public partial class DownloadUpdateProgress : Window {
		public DownloadUpdateProgress() {
			InitializeComponent();
		}
	}
}
