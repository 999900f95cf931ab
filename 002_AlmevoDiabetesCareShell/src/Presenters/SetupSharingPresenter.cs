/*
 * Lets the user make this station the host of a shared database, join another station's shared
 * database as a client, or clear sharing, through commands bound to SetupSharingView. Each command
 * hands the sharing-service call to a DatabaseSharingConfigurationInProgress dialog and reads the
 * captured result after ShowDialog returns. The result either updates and saves
 * DatabaseSharingConfig or shows a localized warning. The display getters read straight from the
 * application context's sharing config, so bound views refresh only when the commands raise
 * property-changed notifications. Every configuration command sets a changed flag, and the back
 * command then offers a restart instead of returning to global settings.
 */
namespace Almevo.DiabetesCare.Shell.Presenters
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Almevo.DiabetesCare.Commons;
    using Almevo.DiabetesCare.Commons.Entities;
    using Almevo.DiabetesCare.Commons.Enums;
    using Almevo.DiabetesCare.Globalization;
    using Almevo.DiabetesCare.Shell.Commands;
    using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
    using Almevo.DiabetesCare.Shell.Views;
    using Almevo.DiabetesCare.Shell.Views.Dialogs;
    using StructureMap;


    /// <summary>
    /// Presenter for database sharing configuration.
    /// </summary>
    internal class SetupSharingPresenter : AbstractPresenter, ILocTechRes
    {
        /// <summary>
        /// Resolved from the StructureMap container in the constructor; the share, join and clear
        /// commands each delegate their actual operation to it.
        /// </summary>
        private IDatabaseSharingService _databaseSharingService;
        /// <summary>
        /// Kept alongside the base ApplicationContext; every getter and command reads and writes
        /// DatabaseSharingConfig through this reference.
        /// </summary>
        private IApplicationContext _applicationContext;
        /// <summary>
        /// Set by each of the three configuration commands as soon as it runs, even when the
        /// operation later fails; BackToSettings uses it to choose between offering a restart and
        /// simply opening global settings.
        /// </summary>
        private bool _changed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetupSharingPresenter" /> class.
        /// </summary>
        /// <param name="applicationContext">The global application context.</param>
        public SetupSharingPresenter(IApplicationContext applicationContext) : base(applicationContext)
        {
            _databaseSharingService = ObjectFactory.GetInstance<IDatabaseSharingService>();
            _applicationContext = applicationContext;

            // Hands the stored drive letter to the service before any command can run, so share,
            // join and clear all work against the configured drive.
            _databaseSharingService.SetSharedDriveLetter(_applicationContext.DatabaseSharingConfig.SharedDriveLetter);

            // Adds the toolbar button that runs BackToSettings, labelled with localized text
            // looked up under this presenter.
            AddButton(LocalizedTechnicalTextsService.Loc(this, "TxtBackToSettings"), "Media/back.png", BackToSettings);
             
            // The sharing view becomes the body; ConfigureAsClient later casts View.Body back to
            // SetupSharingView to read its input controls.
            SetView(new SetupSharingView(), View.ToolbarElements);
        }

        /// <summary>
        /// Gets the configure as host command.
        /// </summary>
        /// <value>The configure as host command.</value>
        public ICommand ConfigureAsHost
        {
            get 
            {
                // A new command object is built on every get; the only state shared between
                // invocations lives in the fields and the application context.
                return new DelegateCommand(() =>
                {
                    _changed = true;

                    // Stays null unless the dialog's action assigns it; when ShowDialog does not
                    // return true it is replaced before being read.
                    SharingDatabaseResult result = null;
                    DatabaseSharingConfigurationInProgress databaseSharingConfigurationInProgress = new DatabaseSharingConfigurationInProgress(() =>
                        {
                            result = _databaseSharingService.ShareDatabase();
                        }
                        );
                    // A sharing that threw is shown as an unknown failure.
                    if (databaseSharingConfigurationInProgress.ShowDialog() != true)
                        result = new SharingDatabaseResult { OperationResult = JoiningDatabaseResult.FailedForUnknownReasonToConnect };
                    // On success the host stores the password and computer name returned by the
                    // service rather than anything typed in the view, turns the cache off, and
                    // gets a fresh StationUid; SaveSettings persists all of it.
                    if(result.OperationResult == JoiningDatabaseResult.OKfinished)
                    {
                        _applicationContext.DatabaseSharingConfig.IsSharing = true;
                        _applicationContext.DatabaseSharingConfig.IsCacheEnabled = false;
                        _applicationContext.DatabaseSharingConfig.NetworkPassword = result.Password;
                        _applicationContext.DatabaseSharingConfig.RemoteComputerName = result.ComputerName;
                        _applicationContext.DatabaseSharingConfig.IsHost = true;
                        _applicationContext.DatabaseSharingConfig.StationUid = Guid.NewGuid();
                        _applicationContext.DatabaseSharingConfig.SaveSettings();

                    }
                    else if(result.OperationResult == JoiningDatabaseResult.FileAccessDenied)
                    {
                        // FileAccessDenied gets its own message asking for administrator rights;
                        // every other non-success outcome falls to the generic error below.
                        MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtAdminRightsNeed"), "GlucoContro", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtUnknownError"), "GlucoContro", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    // Raised whatever the outcome, so every bound display property re-reads the
                    // config after an attempt.
                    this.OnPropertyChanged(p => p.CurrentMode);
                    this.OnPropertyChanged(p => p.ComputerName);
                    this.OnPropertyChanged(p => p.JoinedNetworkPassword);
                    this.OnPropertyChanged(p => p.JoinedComputerName);
                    this.OnPropertyChanged(p => p.NetworkPassword);
                    this.OnPropertyChanged(p => p.IsSharing);
                    this.OnPropertyChanged(p => p.IsNotSharing);
                });
            }
        }

        /// <summary>
        /// Gets the configure as client command.
        /// </summary>
        /// <value>The configure as client command.</value>
        public ICommand ConfigureAsClient
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    _changed = true;

                    // The inputs are read from the view's controls before the dialog opens, so the
                    // lambda works on the values present at click time.
                    SetupSharingView myView = (SetupSharingView)View.Body;
                    string computerName = myView.tbComputerName.Text;
                    string password = myView.tbPassword.Text;
                    // IsChecked is nullable; null is stored as false once the join succeeds.
                    bool? cacheEnabled = myView.cbCache.IsChecked;


                    // Stays unknown-failure if the action never assigns it, for example when a
                    // socket error other than host-not-found is caught below.
                    JoiningDatabaseResult result = JoiningDatabaseResult.FailedForUnknownReasonToConnect;
                    DatabaseSharingConfigurationInProgress databaseSharingConfigurationInProgress = new DatabaseSharingConfigurationInProgress(() =>
                        {
                            try
                            {
                                // A string that parses as an IP address skips the DNS lookup
                                // entirely.
                                if(IsIpAddress(computerName))
                                {
                                    result = _databaseSharingService.JoinDatabase(password, computerName);
                                }
                                else
                                {
                                    // For a name, DNS resolution only checks that the host exists;
                                    // GetHostEntry throws SocketException for an unknown host,
                                    // which the catch turns into not-found. JoinDatabase still
                                    // receives the name as typed, not a resolved address.
                                    IPHostEntry hostEntry = Dns.GetHostEntry(computerName);
                                    if(hostEntry.AddressList.Length > 0)
                                    {
                                        result = _databaseSharingService.JoinDatabase(password, computerName);
                                    }
                                    else
                                    {
                                        // A lookup that succeeds but returns no addresses is
                                        // treated the same as an unknown host.
                                        result = JoiningDatabaseResult.RemoteComputerNotFound; 
                                    }
                                }
                            }
                            catch (SocketException e)
                            {
                                // Only the host-not-found error code maps to not found; any other
                                // socket error keeps the default result.
                                if (e.SocketErrorCode == SocketError.HostNotFound)
                                {
                                    result = JoiningDatabaseResult.RemoteComputerNotFound;
                                }
                            }
                        }
                        );
                    // The dialog's return value is ignored here; the outcome comes solely from the
                    // captured result.
                    databaseSharingConfigurationInProgress.ShowDialog();
                    if (result == JoiningDatabaseResult.OKfinished)
                    {
                        _applicationContext.DatabaseSharingConfig.IsSharing = true;
                        // Unlike host mode, the client keeps the password and computer name the
                        // user typed and honours the cache checkbox.
                        _applicationContext.DatabaseSharingConfig.IsCacheEnabled = cacheEnabled ?? false;
                        _applicationContext.DatabaseSharingConfig.NetworkPassword = password;
                        _applicationContext.DatabaseSharingConfig.RemoteComputerName = computerName;
                        // With IsHost false, JoinedComputerName and JoinedNetworkPassword show
                        // these values while ComputerName and NetworkPassword show "-".
                        _applicationContext.DatabaseSharingConfig.IsHost = false;
                        _applicationContext.DatabaseSharingConfig.StationUid = Guid.NewGuid();
                        _applicationContext.DatabaseSharingConfig.SaveSettings();
                    }
                    else if (result == JoiningDatabaseResult.FileAccessDenied)
                    {
                        MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtAdminRightsNeed"), "GlucoContro", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (result == JoiningDatabaseResult.RemoteComputerNotFound)
                    {
                        MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtRemoteCompNotFound"), "GlucoContro", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtUnknownError"), "GlucoContro", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    this.OnPropertyChanged(p => p.CurrentMode);
                    this.OnPropertyChanged(p => p.ComputerName);
                    this.OnPropertyChanged(p => p.JoinedNetworkPassword);
                    this.OnPropertyChanged(p => p.JoinedComputerName);
                    this.OnPropertyChanged(p => p.NetworkPassword);
                    this.OnPropertyChanged(p => p.IsSharing);
                    this.OnPropertyChanged(p => p.IsNotSharing);
                });
            }
        }

        /// <summary>
        /// Gets the clear sharing configuration command.
        /// </summary>
        /// <value>The clear sharing configuration command.</value>
        public ICommand ClearSharingConfiguration
        {
            get
            {
                return new DelegateCommand(() => 
                {
                    _changed = true;

                    // Called before the clear runs, and regardless of its outcome.
                    LocksManagementService.Disable();

                    // Remains unknown-failure unless ClearSharingSettings returns a value.
                    JoiningDatabaseResult result = JoiningDatabaseResult.FailedForUnknownReasonToConnect;
                    DatabaseSharingConfigurationInProgress databaseSharingConfigurationInProgress = new DatabaseSharingConfigurationInProgress(() =>
                        {
                            result = _databaseSharingService.ClearSharingSettings();
                        }
                        );
                    // As with joining, the dialog result is not checked; only the captured result
                    // decides the branch.
                    databaseSharingConfigurationInProgress.ShowDialog();
                    if (result == JoiningDatabaseResult.OKfinished)
                    {
                        // On success the sharing flags and credentials are reset to false and
                        // empty; StationUid and IsCacheEnabled keep their previous values.
                        _applicationContext.DatabaseSharingConfig.IsSharing = false;
                        _applicationContext.DatabaseSharingConfig.IsHost = false;
                        _applicationContext.DatabaseSharingConfig.NetworkPassword = string.Empty;
                        _applicationContext.DatabaseSharingConfig.RemoteComputerName = string.Empty;
                        _applicationContext.DatabaseSharingConfig.SaveSettings();
                        // Notifications are raised only in the success branch; after a failed
                        // clear the displayed values still match the unchanged config.
                        this.OnPropertyChanged(p => p.CurrentMode);
                        this.OnPropertyChanged(p => p.ComputerName);
                        this.OnPropertyChanged(p => p.JoinedNetworkPassword);
                        this.OnPropertyChanged(p => p.JoinedComputerName);
                        this.OnPropertyChanged(p => p.NetworkPassword);
                        this.OnPropertyChanged(p => p.IsSharing);
                        this.OnPropertyChanged(p => p.IsNotSharing);
                    }
                    else if (result == JoiningDatabaseResult.FileAccessDenied)
                    {
                        MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtAdminRightsNeed"), "GlucoContro", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtUnknownError"), "GlucoContro", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                });
            }
        }


        /// <summary>
        /// Gets the current sharing mode name.
        /// </summary>
        /// <value>The current sharing mode name.</value>
        public string CurrentMode
        {
            get 
            {
                // The display name comes entirely from the config; this presenter does not build
                // it.
                return _applicationContext.DatabaseSharingConfig.CurrentModeName;
            }
        }

        /// <summary>
        /// Gets current host or remote computer name.
        /// </summary>
        /// <value>Current host or remote computer name.</value>
        public string ComputerName
        {
            // Host-side value: shows the stored computer name only when this station is host,
            // otherwise "-". After a successful ConfigureAsHost it shows the ComputerName the
            // service returned.
            get { return _applicationContext.DatabaseSharingConfig.IsHost ? _applicationContext.DatabaseSharingConfig.RemoteComputerName : "-"; }
        }

        /// <summary>
        /// Gets the network password.
        /// </summary>
        /// <value>The network password.</value>
        public string NetworkPassword
        {
            // Same host-only rule as ComputerName, applied to the stored password.
            get { return _applicationContext.DatabaseSharingConfig.IsHost ? _applicationContext.DatabaseSharingConfig.NetworkPassword : "-"; }
        }

        /// <summary>
        /// Gets the joined current host or remote computer name.
        /// </summary>
        /// <value>Current host or remote computer name.</value>
        public string JoinedComputerName
        {
            // Client-side counterpart reading the same config field: the name when not host, an
            // empty string when host, so only one of the two pairs shows data at a time.
            get { return !_applicationContext.DatabaseSharingConfig.IsHost ? _applicationContext.DatabaseSharingConfig.RemoteComputerName : ""; }
        }

        /// <summary>
        /// Gets the joined network password.
        /// </summary>
        /// <value>The joined network password.</value>
        public string JoinedNetworkPassword
        {
            // Mirrors JoinedComputerName for the password, also reading the field that
            // NetworkPassword reads.
            get { return !_applicationContext.DatabaseSharingConfig.IsHost ? _applicationContext.DatabaseSharingConfig.NetworkPassword : ""; }
        }

        /// <summary>
        /// Gets a value indicating whether cache is enabled.
        /// </summary>
        /// <value><c>true</c> if cache is enabled; otherwise, <c>false</c>.</value>
        public bool IsCacheEnabled
        {
            // None of the commands raise a change notification for this property.
            get { return _applicationContext.DatabaseSharingConfig.IsCacheEnabled; }
        }

        /// <summary>
        /// Gets the back to settings command.
        /// </summary>
        /// <value>The back to settings command.</value>
        public ICommand BackToSettings
        {
            get 
            {
                return new DelegateCommand(() =>
                    {
                        // After any configuration attempt the user is asked about restarting;
                        // answering No leaves this presenter open and does nothing else.
                        if (_changed)
                        {
                            if (MessageBoxResult.Yes == MessageBox.Show(
                                LocalizedTechnicalTextsService.Loc(this, "TxtBaseShareRestart"),
                                "GlucoContro",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question))
                            {
                                // Restarts through the application context rather than navigating,
                                // so the new sharing settings take effect.
                                base.ApplicationContext.Restart();
                            }
                        }
                        else
                        {
                            // With nothing changed, navigation simply returns to a new global
                            // settings presenter.
                            base.ApplicationContext.Open(new GlobalSettingsPresenter(base.ApplicationContext));
                        }
                    });
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is sharing.
        /// </summary>
        /// <value><c>true</c> if this instance is sharing; otherwise, <c>false</c>.</value>
        public bool IsSharing
        {
            // Reads the flag the commands set to true on a successful share or join and to false
            // on a successful clear.
            get { return _applicationContext.DatabaseSharingConfig.IsSharing; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is not sharing.
        /// </summary>
        /// <value><c>true</c> if this instance is not sharing; otherwise, <c>false</c>.</value>
        public bool IsNotSharing
        {
            // Always the negation of IsSharing; the commands notify both together so paired
            // bindings stay consistent.
            get { return !_applicationContext.DatabaseSharingConfig.IsSharing; }
        }

        /// <summary>
        /// Returns true only when IPAddress.TryParse accepts the string as an IPv4 or IPv6 literal;
        /// any other text, such as a plain machine name, returns false and goes through the DNS
        /// lookup in ConfigureAsClient.
        /// </summary>
        private bool IsIpAddress(string host)
        {
            IPAddress address;

            if (IPAddress.TryParse(host, out address))
            {
                return true;
            }

            return false;
        }
    }
}
