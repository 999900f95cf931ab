/*
 * Drives the home screen, which lists patient summaries under a search filter, shows a reminder
 * when the last export is over thirty days old, and opens, creates or deletes patients. The
 * constructor builds the toolbar, resolves repositories, checks the export reminder outside client
 * mode, sets the view and then loads the patient query, either on a worker thread or on the
 * caller's thread. Each read of Patients runs the query again with the current search text and,
 * under database sharing, marks patients whose ids are in a lock list cached for two minutes.
 * Opening or deleting a patient under sharing first takes that patient's lock. With the sharing
 * cache enabled, the readings repository is built on a worker thread and the patient screen is
 * opened back on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Readings;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
using Almevo.DiabetesCare.Shell.Views;
using Almevo.DiabetesCare.Shell.Views.Dialogs;
using StructureMap;
using System.Globalization;
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;
using Almevo.DiabetesCare.DomainModel.Locks.Enums;
using Almevo.DiabetesCare.Shell.Presenters.Enums;
using Almevo.DiabetesCare.ShellLogic.Presenters.Infrastructure;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Presenter bound to HomeView; the view reads Patients, QueryString, the notification members
    /// and the commands below.
    /// </summary>
    internal class HomePresenter : AbstractPresenter, ILocTechRes
    {
        /// <summary>
        /// Resolved in the constructor and used only through LockedObjectIds to read which patients
        /// are locked.
        /// </summary>
        private ILocksRepository _locksRepository;
        private Commons.Repositories.ISettingsRepository _settingsRepository;

        private IApplicationContext _applicationContext;
        private ILocksManagementService _locksManagementService;

        /// <summary>
        /// Cached result of the lock query; LoadPatients sets it to null so the next read of
        /// LockedObjectIds queries again.
        /// </summary>
        private IList<System.Guid> _lockedObjectIds;
        /// <summary>
        /// Returns the cached ids, querying the repository again when there is no cache or it is
        /// over two minutes old. For example, a cache filled at minute 0 is reused at minute 1.5
        /// and replaced at minute 2.5.
        /// </summary>
        private IList<System.Guid> LockedObjectIds
        {
            get
            {
                if (_lockedObjectIds == null || DateTime.UtcNow.Subtract(_lockedObjectIdsUpdateTime).TotalMinutes > 2)
                {
                    _lockedObjectIdsUpdateTime = DateTime.UtcNow;
                    _lockedObjectIds =
                        _locksRepository.ListLockedObjectsIds(
                            _applicationContext.DatabaseSharingConfig.StationUid,
                            LockObjectType.Patient);
                }
                return _lockedObjectIds;
            }
        }
        /// <summary>
        /// Only meaningful once _lockedObjectIds is set; the null check covers the first read while
        /// this still holds its default value.
        /// </summary>
        private System.DateTime _lockedObjectIdsUpdateTime;

        /// <summary>
        /// The one-argument constructor loads patients on a worker thread.
        /// </summary>
        public HomePresenter(IApplicationContext applicationContext) : this(applicationContext, true)
        {
        }
        /// <summary>
        /// Patients calls GetPatients on this, so one of the two load methods has to assign it
        /// before a Patients change is raised.
        /// </summary>
        private PatientSummaryQuery _patientQuery = null;
        private string _queryString = string.Empty;
        /// <summary>
        /// Localized search-box placeholder; Patients treats a query equal to it as empty, so the
        /// placeholder itself filters nothing.
        /// </summary>
        private string PATIENTSEARCH_WATERMARK = LocalizedTechnicalTextsService.Loc("TxtSearchProfile");
        /// <summary>
        /// The order matters: the settings repository must be resolved before CheckNotification
        /// reads it, and the view must be set before loading raises Patients changes for it to pick
        /// up.
        /// </summary>
        public HomePresenter(IApplicationContext applicationContext, bool isAsync) : base(applicationContext)
        {
            AddButton(LocalizedTechnicalTextsService.Loc(this, "TxtNewPatientProfile"), "Media/NewPatientProfile.png", GoToNewPatient, HorizontalAlignment.Right, false);

            // Only under database sharing can other stations change the list, so only then is a
            // manual refresh offered.
            if (applicationContext.DatabaseSharingConfig.IsSharing)
            {
                AddButton(LocalizedTechnicalTextsService.Loc(this, "TxtRefresh"), "Media/Reload.png", RefreshPatientsList, HorizontalAlignment.Right, false);
            }
            AddButton(LocalizedTechnicalTextsService.Loc(this, "TxtSettings"), "Media/Settings2.png", Settings);
            AddButton(LocalizedTechnicalTextsService.Loc(this, "TxtGlucometerPreview"), "Media/GlucometerPreview.png", ConnectToDevice);
            AddButton(LocalizedTechnicalTextsService.Loc(this, "TxtGlucometerPreviewBluetooth"), "Media/bt_preview.png",
                ConnectToBluetoothDevice, true);
            _locksRepository = ObjectFactory.GetInstance<ILocksRepository>();
            _locksManagementService = ObjectFactory.GetInstance<ILocksManagementService>();
            _settingsRepository = ObjectFactory.GetInstance<Commons.Repositories.ISettingsRepository>();
            _applicationContext = applicationContext;
            if (!ApplicationContext.DatabaseSharingConfig.IsInClientMode)
                CheckNotification();
            SetView(new HomeView(), View.ToolbarElements);
            base.OnPropertyChanged("DataContext");

            if (isAsync)
                LoadPatients();
            else
                LoadPatientsSyncronous();
        }

        /// <summary>
        /// Buttons are found by the same localized captions given to AddButton, so a caption
        /// changed in one place has to change in the other.
        /// </summary>
        private void DisableToolbar()
        {
            DisableButton(LocalizedTechnicalTextsService.Loc(this, "TxtNewPatientProfile"));
            DisableButton(LocalizedTechnicalTextsService.Loc(this, "TxtRefresh"));
            DisableButton(LocalizedTechnicalTextsService.Loc(this, "TxtSettings"));
            DisableButton(LocalizedTechnicalTextsService.Loc(this, "TxtGlucometerPreview"));
        }

        private void EnableToolbar()
        {
            EnableButton(LocalizedTechnicalTextsService.Loc(this, "TxtNewPatientProfile"));
            EnableButton(LocalizedTechnicalTextsService.Loc(this, "TxtRefresh"));
            EnableButton(LocalizedTechnicalTextsService.Loc(this, "TxtSettings"));
            EnableButton(LocalizedTechnicalTextsService.Loc(this, "TxtGlucometerPreview"));
        }


        /// <summary>
        /// Reads the "LastExport" key, stored as an invariant-culture date. If it is missing or
        /// cannot be parsed, the key is reset to today and the reminder is hidden. If it parses and
        /// is older than thirty days, the reminder is shown with that date. A recent date leaves
        /// NotificationVisibility unchanged.
        /// </summary>
        private void CheckNotification()
        {
            var lastExtString = _settingsRepository.GetKey("LastExport");
            if (!string.IsNullOrEmpty(lastExtString))
            {
                DateTime exportDate;
                if (DateTime.TryParse(lastExtString, CultureInfo.InvariantCulture, DateTimeStyles.None, out exportDate))
                {
                    // Strict comparison: an export exactly 30 days ago shows nothing, one 31 days
                    // ago shows the reminder.
                    if (exportDate.Date < DateTime.Now.Date.AddDays(-30))
                    {
                        NotificationVisibility = true;
                        LastExportDate = exportDate.Date;
                        // LastExportDate is a plain auto-property, so the view learns of the new
                        // date only through this call.
                        this.OnPropertyChanged(e => e.LastExportDate);
                    }
                }
                else
                {
                    // Overwriting an unreadable value starts the thirty-day count from today, so
                    // the next check finds a parseable date.
                    _settingsRepository.SetKey("LastExport", DateTime.UtcNow.Date.ToString(CultureInfo.InvariantCulture));
                    NotificationVisibility = false;
                }

            }
            else
            {
                _settingsRepository.SetKey("LastExport", DateTime.UtcNow.Date.ToString(CultureInfo.InvariantCulture));
                NotificationVisibility = false;
            }
            this.OnPropertyChanged(e => e.NotificationVisibility);
        }

        /// <summary>
        /// Builds the query on the caller's thread and raises Patients directly, with no dispatcher
        /// hop; the lock cache is not cleared here.
        /// </summary>
        private void LoadPatientsSyncronous()
        {
            SetStatus("patients", LocalizedTechnicalTextsService.Loc(this, "TxtLoadingPatientsDatabase"));
            _patientQuery = new PatientSummaryQuery();
            this.OnPropertyChanged(p => p.Patients);
            SetStatus("patients", LocalizedTechnicalTextsService.Loc(this, "TxtPatientsDataLoaded"), 3000);
        }

        /// <summary>
        /// Creates the query on a worker thread. Clearing _lockedObjectIds makes the next Patients
        /// read fetch fresh locks, and the change is raised through the UI dispatcher so bindings
        /// re-read Patients on the UI thread.
        /// </summary>
        private void LoadPatients()
        {
            SetStatus("patients", LocalizedTechnicalTextsService.Loc(this, "TxtPatientsDatabaseLoading"));
            ServiceBroker.RunInThread("Loading Patients Data", true, () =>
                                                                                   {
                                                                                       _lockedObjectIds = null;
                                                                                       _patientQuery = new PatientSummaryQuery();
                                                                                       ApplicationContext.UIDispatcher.Invoke(
                                                                                           () => this.OnPropertyChanged(p => Patients));
                                                                                       SetStatus("patients", LocalizedTechnicalTextsService.Loc(this, "TxtPatientsDataLoaded"), 3000);
                                                                                   });
        }

        /// <summary>
        /// Each read builds a new list from a fresh query. With sharing, a summary whose id is in
        /// the lock list gets IsLocked true; without sharing, Translate receives null and every
        /// IsLocked is false.
        /// </summary>
        public IList<PatientSummaryWithLock> Patients
        {
            get
            {
                var queryString = _queryString.Equals(PATIENTSEARCH_WATERMARK) ? string.Empty : _queryString;
                if (ApplicationContext.DatabaseSharingConfig.IsSharing)
                {
                    return _patientQuery.GetPatients(queryString).Select(s => Translate(s, LockedObjectIds)).ToList();
                }
                return _patientQuery.GetPatients(queryString).Select(s => Translate(s, null)).ToList();
            }
        }

        public string QueryString
        {
            get { return _queryString; }
            set
            {
                // Raising a Patients change makes the binding read Patients again, which runs the
                // query with the new text.
                _queryString = value;
                this.OnPropertyChanged(p => p.Patients);
            }
        }
        /// <summary>
        /// The reminder is hidden before the export screen opens; Refresh decides again whether to
        /// show it.
        /// </summary>
        public ICommand ExportNotification
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        NotificationVisibility = false;
                        this.OnPropertyChanged(e => e.NotificationVisibility);
                        ApplicationContext.Open(new ExportPresenter(ApplicationContext));
                    });
            }
        }
        /// <summary>
        /// Formatted with the current culture's short date pattern; if the reminder was never
        /// shown, LastExportDate still holds its default value.
        /// </summary>
        public string ExportNotificationText
        {
            get
            {
                return
                    LastExportDate.ToShortDateString();
            }
        }

        /// <summary>
        /// This auto-property raises no change notification. Every assignment must be followed by
        /// an explicit OnPropertyChanged.
        /// </summary>
        public bool NotificationVisibility
        {
            get;
            set;
        }

        public DateTime LastExportDate
        {
            get;
            set;
        }

        /// <summary>
        /// Storing today as the last export keeps the reminder hidden until another thirty days
        /// pass, without an actual export.
        /// </summary>
        public ICommand DiscardNotification
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    _settingsRepository.SetKey("LastExport", DateTime.Now.Date.ToString(CultureInfo.InvariantCulture));
                    NotificationVisibility = false;
                    this.OnPropertyChanged(e => e.NotificationVisibility);
                });
            }
        }

        /// <summary>
        /// Each getter returns a new command object wrapping the same action.
        /// </summary>
        public DelegateCommand GoToNewPatient
        {
            get
            {
                return new DelegateCommand(() => ApplicationContext.Open(new NewPatientPresenter(ApplicationContext)));
            }
        }

        public ICommand RefreshPatientsList
        {
            get { return new DelegateCommand(LoadPatients); }
        }
        /// <summary>
        /// Visibility is cleared first so that, in client mode or with a recent export, the single
        /// notification below reports it hidden.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            // An export made meanwhile hides the reminder.
            NotificationVisibility = false;
            if (!ApplicationContext.DatabaseSharingConfig.IsInClientMode)
                CheckNotification();
            this.OnPropertyChanged(e => e.NotificationVisibility);
            LoadPatients();
        }

        /// <summary>
        /// A null parameter, such as a command fired with no row selected, does nothing.
        /// </summary>
        public void EditPatient(PatientSummary param)
        {
            if (param == null) return;
            ApplicationContext.Open(new EditPatientPresenter(ApplicationContext, param.Id));
        }

        /// <summary>
        /// Deletion runs only after the confirmation dialog returns true. Norms are deleted before
        /// the patient record.
        /// </summary>
        public void DeletePatient(PatientSummary param)
        {
            if (param == null) return;
            if (new ConfirmPatientDelete().ShowDialog() == true)
            {
                // With database sharing the patient is deleted only under its lock, so a patient
                // open on another station is kept.
                var sharing = ApplicationContext.DatabaseSharingConfig.IsSharing;
                if (sharing && !_locksManagementService.AccuireLock(ApplicationContext.DatabaseSharingConfig.StationUid, param.Id, LockObjectType.Patient))
                {
                    MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtPatientOpened"),
                        LocalizedTechnicalTextsService.Loc(this, "TxtPatientBlocked"),
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Reloading picks up the lock state that made the attempt fail, so the list
                    // shows the patient as locked.
                    LoadPatients();
                    return;
                }
                ObjectFactory.GetInstance<Commons.INormRepository>().DeleteNorm(param.Id);
                ObjectFactory.GetInstance<Commons.IPatientRepository>().Delete(param.Id);
                if (sharing)
                    _locksManagementService.ReleaseLock(ApplicationContext.DatabaseSharingConfig.StationUid, LockObjectType.Patient);
                LoadPatients();
            }
        }
        /// <summary>
        /// Without sharing the patient opens directly. With sharing the lock is taken first, and a
        /// failed lock shows a message and reloads the list. With the cache enabled, the toolbar
        /// and list are disabled while the readings load on a worker thread; without it the patient
        /// opens at once.
        /// </summary>
        public void GoToPatient(PatientSummary param)
        {
            if (param == null) return;

            if (ApplicationContext.DatabaseSharingConfig.IsSharing)
            {
                if (_locksManagementService.AccuireLock(_applicationContext.DatabaseSharingConfig.StationUid, param.Id, LockObjectType.Patient))
                {
                    if (ApplicationContext.DatabaseSharingConfig.IsCacheEnabled)
                    {
                        DisableToolbar();
                        View.Body.IsEnabled = false;
                        if (param is PatientSummaryWithLock)
                        {
                            (param as PatientSummaryWithLock).IsLoading = true;
                        }
                        // The id is passed as the thread argument and reaches LoadPatientAsync
                        // boxed as object.
                        ServiceBroker.RunInThread("Load Patients Async", true, LoadPatientAsync, param.Id);
                        SetStatus("patients",
                                  string.Format(
                                      LocalizedTechnicalTextsService.Loc(this, "TxtPatientsLoadingInProgress"),
                                      param.FirstName, param.LastName), 10000);
                    }
                    else
                    {
                        ApplicationContext.Open(new PatientHomePresenter(ApplicationContext, param.Id));
                    }
                }
                else
                {
                    MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtPatientOpened"),
                        LocalizedTechnicalTextsService.Loc(this, "TxtPatientBlocked"),
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    LoadPatients();
                }
            }
            else
            {
                if (param is PatientSummaryWithLock)
                {
                    (param as PatientSummaryWithLock).IsLoading = true; 
                }
                ApplicationContext.Open(new PatientHomePresenter(ApplicationContext, param.Id));
            }
        }

        /// <summary>
        /// Runs on the worker thread started by GoToPatient and unboxes the patient id. Building
        /// the network repository is the step that can fail; on success, control goes to
        /// FinishLoadingPatientViewAsync.
        /// </summary>
        private void LoadPatientAsync(object patientIdObj)
        {
            var patientId = (Guid)patientIdObj;
            NetworkReadingsRepository readingsRepository;
            try
            {
                readingsRepository = new NetworkReadingsRepository(patientId,
                                                    ObjectFactory.GetInstance<INHibernateFactory>());
            }
            catch (Exception e)
            {
                // The shared database failed: the list is enabled again and the error screen
                // shown, whose restart or close gives the patient's lock back.
                ApplicationContext.UIDispatcher.Invoke((Action)(() =>
                {
                    View.Body.IsEnabled = true;
                    SetStatus("patients", "");
                    EnableToolbar();
                    ApplicationContext.Open(new NetworkDatabaseErrorPresenter(ApplicationContext, e.Message));
                }));
                return;
            }
            FinishLoadingPatientViewAsync(readingsRepository, patientId);
        }

        /// <summary>
        /// Called first from the worker thread; CheckAccess is false there, so it queues itself on
        /// the UI dispatcher with the same arguments, and that second call re-enables the list and
        /// toolbar and opens the patient screen with the loaded repository.
        /// </summary>
        private void FinishLoadingPatientViewAsync(IReadingsRepository repository, Guid patientId)
        {
            if (ApplicationContext.UIDispatcher.CheckAccess())
            {
                View.Body.IsEnabled = true;
                SetStatus("patients", "");
                EnableToolbar();
                ApplicationContext.Open(new PatientHomePresenter(ApplicationContext, patientId, repository));
            }
            else
            {
                ApplicationContext.UIDispatcher.Invoke(
                    new Action<IReadingsRepository, Guid>(FinishLoadingPatientViewAsync),
                    System.Windows.Threading.DispatcherPriority.Normal, repository, patientId);
            }
        }
        /// <summary>
        /// Starts the download wizard from the patient list with no patient chosen; it differs from
        /// the Bluetooth command only in its last argument and in having no can-execute check.
        /// </summary>
        protected ICommand ConnectToDevice
        {
            get
            {
                return
                    new DelegateCommand(
                        () => ApplicationContext.Open(DeviceDownloadWizardPresenter.GetInstance(ApplicationContext, SourceView.Patients,
                                                                                                                    new PatientHomeFactory(), false, false)));
            }
        }

        protected ICommand ConnectToBluetoothDevice
        {
            get
            {
                return
                    new DelegateCommand(
                        () => ApplicationContext.Open(DeviceDownloadWizardPresenter.GetInstance(ApplicationContext, SourceView.Patients,
                                                                                                                    new PatientHomeFactory(), false, true)),
                                        () => ContourWirelessDriverLoader.BluetoothAllowed());
            }
        }

        public ICommand Settings
        {
            get
            {
                return new DelegateCommand(() => ApplicationContext.Open(new GlobalSettingsPresenter(ApplicationContext)));
            }
        }

        /// <summary>
        /// The wizard receives the patient id and the Home source view, unlike the toolbar
        /// commands, which pass no patient.
        /// </summary>
        public ICommand DownloadReadingsForPatient
        {
            get
            {
                return
                    new DelegateCommand<Guid>(
                        patientId => ApplicationContext.Open(DeviceDownloadWizardPresenter.GetInstance(ApplicationContext, SourceView.Home,
                                                                                                                    patientId, new PatientHomeFactory(), false, false)));
            }
        }

        public ICommand DownloadReadingsForPatientBluetooth
        {
            get
            {
                return
                    new DelegateCommand<Guid>(
                        patientId => ApplicationContext.Open(DeviceDownloadWizardPresenter.GetInstance(ApplicationContext, SourceView.Home,
                                                                                                                    patientId, new PatientHomeFactory(), false, true)));
            }
        }

        /// <summary>
        /// Copies each summary field into a new PatientSummaryWithLock. IsLocked is true only when
        /// a lock list is given and holds the summary's id.
        /// </summary>
        private PatientSummaryWithLock Translate(PatientSummary summary, IList<Guid> lockedIds)
        {
            var result = new PatientSummaryWithLock
            {
                BirthDate = summary.BirthDate,
                City = summary.City,
                CreatedAt = summary.CreatedAt,
                FirstName = summary.FirstName,
                HealthsyncId = summary.HealthsyncId,
                Id = summary.Id,
                LastName = summary.LastName,
                MiddleName = summary.MiddleName,
                Street = summary.Street,
                Type = summary.Type,
                IsLocked = (lockedIds != null && lockedIds.Contains(summary.Id))
            };
            return result;
        }
    }
}
