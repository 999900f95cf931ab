using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Locks.Enums;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Events;
using Almevo.DiabetesCare.Shell.Presenters;
using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
using StructureMap;

namespace Almevo.DiabetesCare.Shell
{
    /// <summary>
    /// The shell window: it shows the current presenter's body, toolbar and status line, and
    /// carries that presenter as its DataContext.
    /// </summary>
    public partial class MainWindow : Window, IApplicationContext
    {
        private readonly IDatabaseSharingConfig _databaseSharingConfig = new DatabaseSharingConfig();
        private readonly IEventAggregator _eventAggregator = new EventAggregator();
        private AbstractPresenter _homePresenter;

        public MainWindow()
        {
            InitializeComponent();
        }

        public AbstractPresenter CurrentPresenter { get; private set; }

        public Dispatcher UIDispatcher
        {
            get { return Dispatcher; }
        }

        public IDatabaseSharingConfig DatabaseSharingConfig
        {
            get { return _databaseSharingConfig; }
        }

        public IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
        }

        public void Open<TPresenter>(TPresenter presenter) where TPresenter : AbstractPresenter
        {
            CurrentPresenter = presenter;
            // Bound values are formatted in the language chosen last, also after a switch.
            Language = XmlLanguage.GetLanguage(GlobalizationService.CurrentCultureInfo.IetfLanguageTag);
            DataContext = presenter;
            body.Content = presenter.View.Body;

            // The buttons of the screen shown before are taken off, so each button has only one
            // parent when a screen is shown again.
            leftToolbar.Children.Clear();
            rightToolbar.Children.Clear();
            if (presenter.View.ToolbarElements == null)
                return;
            // AddButton keeps the requested alignment on the button itself.
            foreach (var button in presenter.View.ToolbarElements)
            {
                if (button.HorizontalAlignment == HorizontalAlignment.Right)
                    rightToolbar.Children.Add(button);
                else
                    leftToolbar.Children.Add(button);
            }
        }

        public void ReplaceHomePresenter(AbstractPresenter homePresenter)
        {
            _homePresenter = homePresenter;
        }

        /// <summary>
        /// Shows the home screen, building it the first time; refresh reloads the one kept.
        /// </summary>
        public void NavigateHome(bool refresh = false)
        {
            ReleasePatientLock();
            if (_homePresenter == null)
                _homePresenter = new HomePresenter(this);
            else if (refresh)
                _homePresenter.Refresh();
            Open(_homePresenter);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            ReleasePatientLock();
        }

        /// <summary>
        /// The patient opened is held while it is open; other stations may open it once this one
        /// is back on the patient list or closed.
        /// </summary>
        private void ReleasePatientLock()
        {
            if (_databaseSharingConfig.IsSharing)
                ObjectFactory.GetInstance<ILocksManagementService>().ReleaseLock(_databaseSharingConfig.StationUid, LockObjectType.Patient);
        }

        /// <summary>
        /// Starts a new instance of the program and closes this one, so every setting is read
        /// anew.
        /// </summary>
        public void Restart()
        {
            Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }
    }
}
