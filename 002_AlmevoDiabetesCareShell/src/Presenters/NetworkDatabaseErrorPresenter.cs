/*
 * Shown when the shared network database fails. It displays the error details and offers a
 * restart, an exit, or turning sharing off and restarting. The constructor gets the sharing
 * service from StructureMap and gives it the configured shared drive letter, which
 * `DisableSharing` relies on when it clears the sharing settings.
 */
using System.Windows;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
using Almevo.DiabetesCare.Shell.Views;
using Almevo.DiabetesCare.Shell.Views.Dialogs;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters {
    internal class NetworkDatabaseErrorPresenter : AbstractPresenter {
        IDatabaseSharingService _databaseSharingService;
        string _errorDetails; 


        public NetworkDatabaseErrorPresenter(IApplicationContext applicationContext, string errorDetails) : base(applicationContext) {
            _databaseSharingService = ObjectFactory.GetInstance<IDatabaseSharingService>();
            // Sets the drive letter so that a later `ClearSharingSettings` acts on the configured
            // shared drive.
            _databaseSharingService.SetSharedDriveLetter(ApplicationContext.DatabaseSharingConfig.SharedDriveLetter);
            SetView(new NetworkDatabaseError());
            _errorDetails = errorDetails;
        }

        public string ErrorDetails {
            get { return _errorDetails; }
            set {
                _errorDetails = value;
                this.OnPropertyChanged(p => p.ErrorDetails);
            }
        }

        public ICommand Restart {
            get { return new DelegateCommand(() => ApplicationContext.Restart()); }
        }

        public ICommand Close {
            get { return new DelegateCommand(() => Application.Current.Shutdown()); }
        }

        public ICommand DisableSharing {
            get {
                return new DelegateCommand(
                    () => {
                        LocksManagementService.Disable();
                        // `ShowDialog` blocks until the progress dialog closes, so the
                        // configuration below is reset only after clearing finishes.
                        DatabaseSharingConfigurationInProgress progressView = new DatabaseSharingConfigurationInProgress(() => _databaseSharingService.ClearSharingSettings());
                        progressView.ShowDialog();
                        ApplicationContext.DatabaseSharingConfig.IsSharing = false;
                        ApplicationContext.DatabaseSharingConfig.IsHost = false;
                        ApplicationContext.DatabaseSharingConfig.NetworkPassword = string.Empty;
                        ApplicationContext.DatabaseSharingConfig.RemoteComputerName = string.Empty;
                        // Saved before the restart, so the application comes back up with sharing
                        // off, not as host, and with an empty password and remote name.
                        ApplicationContext.DatabaseSharingConfig.SaveSettings();
                        ApplicationContext.Restart();
                    });
            }
        }
    }
}
