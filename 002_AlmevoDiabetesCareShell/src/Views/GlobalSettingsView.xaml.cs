using System;
using System.Windows;
using System.Windows.Controls;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Presenters;

namespace Almevo.DiabetesCare.Shell.Views
{
    public partial class GlobalSettingsView : UserControl
    {
        public GlobalSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks first; the database is then deleted off the UI thread, with the deleting text shown,
        /// and the program restarts on a new, empty one.
        /// </summary>
        private void DeleteDatabase_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(LocalizedTechnicalTextsService.Loc("TxtConfirmDeleteDatabase"), "GlucoContro",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            var presenter = (GlobalSettingsPresenter)DataContext;
            presenter.DatabaseDeletingVisibility = Visibility.Visible;
            ServiceBroker.RunInThread("DeleteDatabase", true, () =>
                {
                    presenter.DeleteDataBase();
                    Dispatcher.Invoke(new Action(() => presenter.ApplicationContext.Restart()));
                });
        }
    }
}
