using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Commons.Enums;
using Almevo.DiabetesCare.Commons.Repositories;
using Almevo.DiabetesCare.Commons.Services;
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.DomainModel.Repositories.Readings;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Reports;
using Almevo.DiabetesCare.Shell.Presenters;
using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
using Almevo.DiabetesCare.Shell.Properties;
using Almevo.DiabetesCare.Shell.Views.Dialogs;
using Almevo.DiabetesCare.ShellLogic.Services;
using LicenceServer;
using StructureMap;

namespace Almevo.DiabetesCare.Shell
{
    /// <summary>
    /// The start: fills the container, sets the culture, hooks unhandled exceptions and opens the
    /// first screen in the shell window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;

            ObjectFactory.Initialize(x =>
                {
                    x.For<INHibernateFactory>().Singleton().Use<NHibernateFactory>();
                    x.For<IPatientRepository>().Use<PatientRepository>();
                    x.For<INormRepository>().Use<NormRepository>();
                    x.For<ICommentsRepository>().Use<CommentsRepository>();
                    x.For<IReadingsRepository>().Use<ReadingsRepository>();
                    x.For<IReadingsImportSetsRepository>().Use<ReadingsImportSetsRepository>();
                    x.For<ILocksRepository>().Use<LocksRepository>();
                    x.For<ISettingsRepository>().Use<SettingsRepository>();
                    x.For<ILocksManagementService>().Use<LocksManagementService>();
                    x.For<IDatabaseSharingService>().Use<DatabaseSharingService>();
                    x.For<IActivationService>().Use<ActivationService>();
                    x.For<IReportGenerator>().Use<ReportGenerator>();
                });

            // A station that shares the database reaches it through the share again.
            var sharing = new DatabaseSharingConfig();
            var joined = JoiningDatabaseResult.OKfinished;
            if (sharing.IsSharing)
            {
                var sharingService = ObjectFactory.GetInstance<IDatabaseSharingService>();
                sharingService.SetSharedDriveLetter(sharing.SharedDriveLetter);
                joined = sharingService.JoinDatabase(sharing.NetworkPassword, sharing.RemoteComputerName);
            }

            // The program starts in the language chosen in the settings, until one is chosen (or
            // while the database is out of reach) in the language of the user's system; WPF is
            // told it too, since it formats bound values in en-US otherwise.
            var language = joined == JoiningDatabaseResult.OKfinished
                ? ObjectFactory.GetInstance<ISettingsRepository>().GetKey("Language") : string.Empty;
            if (language.Length > 0)
                GlobalizationService.CurrentCultureName = language;
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(GlobalizationService.CurrentCultureInfo.IetfLanguageTag)));

            var window = new MainWindow();
            MainWindow = window;
            window.Show();

            UpdateManager.Instance = new UpdateManager(Settings.Default.UpdateFolder, typeof(App).Assembly.GetName().Version,
                                                       ObjectFactory.GetInstance<ISettingsRepository>());

            // With the shared database out of reach only the network error screen opens. Without
            // an active licence only the activation screen opens; activating it replaces and opens
            // the home screen. Then an update offered and not postponed is shown before it.
            if (joined != JoiningDatabaseResult.OKfinished)
                window.Open(new NetworkDatabaseErrorPresenter(window, string.Format("{0}: {1}", sharing.RemoteComputerName, joined)));
            else if (ObjectFactory.GetInstance<IActivationService>().GetActivationDetails() == null)
                window.Open(new ActivationPresenter(window, false));
            else if (UpdateManager.Instance.UpdateAvailable)
                window.Open(new UpdatePresenter(window));
            else
                window.NavigateHome();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            ShowUnhandledException(e.Exception);
        }

        /// <summary>
        /// Raised for exceptions of other threads; the runtime ends the program after it, so the
        /// window is shown on the UI thread first.
        /// </summary>
        private void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => ShowUnhandledException(e.ExceptionObject as Exception)));
        }

        /// <summary>
        /// Tells the user what went wrong and closes the program.
        /// </summary>
        private void ShowUnhandledException(Exception exception)
        {
            var window = new UnhandledExceptionWindow();
            window.label1.Text = string.Format(LocalizedTechnicalTextsService.Loc("TxtUnhandledException"),
                                               exception != null ? exception.Message : string.Empty);
            window.button1.Content = LocalizedTechnicalTextsService.Loc("TxtClose");
            if (MainWindow != null && MainWindow.IsVisible)
                window.Owner = MainWindow;
            window.ShowDialog();
            Shutdown();
        }
    }
}
