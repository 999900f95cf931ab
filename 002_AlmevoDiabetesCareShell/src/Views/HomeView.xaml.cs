/*
 * Code-behind for the patient list and its search box. The view keeps a localized watermark as the
 * search box's real Text while the box is empty and unfocused, so every handler compares Text with
 * that string before treating it as input. Up and Down move focus from the box into the list.
 * While the view is loaded, Ctrl+N on the hosting window runs the presenter's new-patient command.
 * Row selection and context-menu actions forward the row's PatientSummary, or just its Id, to the
 * HomePresenter found in DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Presenters;
using System.Windows.Threading;

using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;

namespace Almevo.DiabetesCare.Shell.Views {
	/// <summary>
	/// Interaction logic for HomeView.xaml
	/// </summary>
	public partial class HomeView : UserControl, ILocTechRes {
		/// <summary>
		/// Resolved once per view instance, when the view is constructed.
		/// </summary>
		private readonly string PATIENTSEARCH_WATERMARK = LocalizedTechnicalTextsService.Loc("TxtSearchProfile");
		private Window _parentWindow;

		public HomeView() {
			InitializeComponent();
			//keyboard navigation
			this.KeyUp += (sender, e) => FocusOnList(e);
			this.patientNameTextBox.KeyUp += (sender, e) => FocusOnList(e);
			this.listBox1.MouseUp += this.TakeFocus;

			this.Loaded += (sender, e) => {
				//register to the shell to hot keys
				_parentWindow = Window.GetWindow(this);
				// Hooked on the window rather than the view, so the hot key fires whichever
				// control holds focus.
				_parentWindow.KeyDown += new KeyEventHandler(this.HomeView_KeyDown);
				this.ShowWaterMark();
			};
			// The hot key is let go when the view leaves the window, so it is hooked once each time
			// the view is shown.
			this.Unloaded += (sender, e) => {
				if (_parentWindow != null) _parentWindow.KeyDown -= this.HomeView_KeyDown;
			};
		}

		private void HomeView_KeyDown(object sender, KeyEventArgs e) {
			//react just on new patient hotkey
			bool ctrlDown = Keyboard.IsKeyDown(Key.LeftCtrl);
			bool leftAltDown = Keyboard.IsKeyDown(Key.LeftAlt);
			bool rightAltDown = Keyboard.IsKeyDown(Key.RightAlt);
			//ctrl N only
			if (ctrlDown && (e.Key == Key.N) && !leftAltDown && !rightAltDown && ((System.Windows.Window)sender).DataContext is HomePresenter) {
				((HomePresenter)this.DataContext).GoToNewPatient.Execute();
			}
		}

		/// <summary>
		/// After a mouse-up on the list, asks the search box to move focus to the element before it
		/// in tab order.
		/// </summary>
		private void TakeFocus(object sender, RoutedEventArgs e) {
			this.patientNameTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
		}

		/// <summary>
		/// On Up or Down, focuses the first row's container unless the list or its selected row
		/// already has focus; if no container exists for index 0, as with an empty list, nothing
		/// happens.
		/// </summary>
		private void FocusOnList(KeyEventArgs e) {
			if (this.listBox1.IsFocused) return;
			// Stops arrow keys from stealing focus back to the first item while the user is
			// already moving within the list.
			// A selected item scrolled out of the virtualized list has no container.
			if (this.listBox1.SelectedIndex != -1 && (this.listBox1.ItemContainerGenerator.ContainerFromIndex(this.listBox1.SelectedIndex) as ListBoxItem)?.IsFocused == true) return;
			ListBoxItem itemContainerFromIndex = this.listBox1.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
			if (itemContainerFromIndex != null) {
				if (e.Key == Key.Down || e.Key == Key.Up) itemContainerFromIndex.Focus();
			}
		}

		/// <summary>
		/// Removes the watermark text only if it is still present, so text the user typed earlier
		/// is kept; the normal style set here is undone by ShowWaterMark.
		/// </summary>
		private void PatientSearch_GotFocus(object sender, RoutedEventArgs e) {
			if (this.patientNameTextBox.Text.Equals(this.PATIENTSEARCH_WATERMARK)) this.patientNameTextBox.Text = "";
			patientNameTextBox.Foreground = Brushes.Black;
			patientNameTextBox.FontStyle = FontStyles.Normal;
			patientNameTextBox.FontSize = 18;
		}

		private void PatientSearch_LostFocus(object sender, RoutedEventArgs e) {
			ShowWaterMark();
		}

		private void ShowWaterMark() {
			// Applies only to an empty box or one already holding the watermark, so real search
			// text is never replaced.
			if (String.IsNullOrEmpty(this.patientNameTextBox.Text) || this.patientNameTextBox.Text.Equals(PATIENTSEARCH_WATERMARK)) {
				this.patientNameTextBox.Text = PATIENTSEARCH_WATERMARK;
				this.patientNameTextBox.Foreground = Brushes.LightGray;
				this.patientNameTextBox.FontSize = 17;
				this.patientNameTextBox.FontStyle = FontStyles.Italic;
			}
		}

		/// <summary>
		/// Each menu handler reads the row's PatientSummary from the clicked item's DataContext and
		/// casts the view's DataContext to HomePresenter.
		/// </summary>
		private void EditPatientMenuClicked(object sender, RoutedEventArgs e) {
			if (this.DataContext != null) ((HomePresenter)this.DataContext).EditPatient((PatientSummary)((Control)sender).DataContext);
		}

		private void DeletePatientMenuClicked(object sender, RoutedEventArgs e) {
			if (this.DataContext != null) ((HomePresenter)this.DataContext).DeletePatient((PatientSummary)((Control)sender).DataContext);
		}

		private void PatientHomeMenuClicked(object sender, RoutedEventArgs e) {
			if (this.DataContext != null) ((HomePresenter)this.DataContext).GoToPatient((PatientSummary)((Control)sender).DataContext);
		}

		private void PatientDownloadReadingsMenuClicked(object sender, RoutedEventArgs e) {
			// The download commands get only the patient's Id, not the whole summary.
			if (this.DataContext != null) ((HomePresenter)this.DataContext).DownloadReadingsForPatient.Execute(((PatientSummary)((Control)sender).DataContext).Id);
		}

		private void PatientDownloadReadingsBluetoothMenuClicked(object sender, RoutedEventArgs e) {
			if (this.DataContext != null) ((HomePresenter)this.DataContext).DownloadReadingsForPatientBluetooth.Execute(((PatientSummary)((Control)sender).DataContext).Id);
		}

		/// <summary>
		/// A mouse selection takes the patient from the clicked element's DataContext, whereas the
		/// Return key path below uses the list's SelectedItem.
		/// </summary>
		private void PatientSelected(object sender, MouseButtonEventArgs e) {
			if (this.listBox1.SelectedItem == null) return;
			if (sender != null && this.DataContext != null) GoToPatient((PatientSummary)((Control)sender).DataContext);
		}

		private void GoToPatient(PatientSummary param) {
			((HomePresenter)this.DataContext).GoToPatient(param);
		}


		private void PatientSelected2(object sender, KeyEventArgs e) {
			if (this.listBox1.SelectedItem != null && e.Key == Key.Return) if (sender != null && this.DataContext != null) GoToPatient((PatientSummary)this.listBox1.SelectedItem);
		}

		/// <summary>
		/// While the box has focus it is left empty for typing; the watermark comes back only when
		/// the box is unfocused.
		/// </summary>
		private void imageClear_MouseDown(object sender, MouseButtonEventArgs e) {
			this.patientNameTextBox.Text = string.Empty;
			if (!this.patientNameTextBox.IsFocused) this.ShowWaterMark();
		}

		private void patientNameTextBox_TextChanged(object sender, TextChangedEventArgs e) {
			// The clear icon is hidden both for an empty box and for one showing the watermark.
			if (this.patientNameTextBox.Text != string.Empty && !this.patientNameTextBox.Text.Equals(this.PATIENTSEARCH_WATERMARK)) {
				this.imageClear.Visibility = Visibility.Visible;
			} else {
				this.imageClear.Visibility = Visibility.Hidden;
			}
		}

		private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{

		}

		private void ContextMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			//when the menu is shown, enable the bluetooth download item only if bluetooth is allowed
			if ((bool)e.NewValue) {
				ContextMenu menu = (ContextMenu)sender;
				foreach (var item in menu.Items) {
					MenuItem menuItem = item as MenuItem;
					if (menuItem == null) continue;
					//check only on bluetooth device
					if (menuItem.Name == "btnDownloadBluetoothForPatient") {
						// Evaluated again each time the menu becomes visible, so the item follows
						// the current Bluetooth permission.
						menuItem.IsEnabled = ContourWirelessDriverLoader.BluetoothAllowed();
					}					

				}
			
			}
		}


	}
}
