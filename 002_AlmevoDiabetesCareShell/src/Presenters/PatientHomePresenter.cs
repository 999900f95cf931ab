/*
 * Drives one patient's home screen, where the readings presenter is the shared hub for everything
 * else. The constructor loads the patient, sets the view and queues the creation of the readings,
 * visits, actions and devices presenters on the UI dispatcher. FireTheRest then queues more
 * dispatcher work that builds the visits, devices, settings, charts and statistics views. Date
 * ranges, meal and meter toggles and the visit filter are all forwarded to the readings presenter,
 * and charts and statistics are fed from its intervals, raw readings and norms. Calendar bounds
 * come from the readings repository, either for the whole patient or for the selected visits, and
 * the range commands clamp to those bounds.
 */
namespace Almevo.DiabetesCare.Shell.Presenters
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Almevo.DiabetesCare.Commons;
    using Almevo.DiabetesCare.DomainModel.Repositories.Readings;
    using Almevo.DiabetesCare.Globalization;
    using Almevo.DiabetesCare.Shell.Commands;
    using Almevo.DiabetesCare.Shell.Events;
    using Almevo.DiabetesCare.Shell.Presenters.Enums;
    using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
    using Almevo.DiabetesCare.Shell.Services;
    using Almevo.DiabetesCare.Shell.Views;
    using Almevo.DiabetesCare.Shell.Views.Dialogs;
    using Almevo.DiabetesCare.ShellLogic.Views.Infrastructure;
    using Almevo.HealthSync.Commons.Synchronization;

    using StructureMap;

    using Almevo.DiabetesCare.DomainModel.Patients.Entities;
    using Almevo.DiabetesCare.ShellLogic.Presenters.Infrastructure;

    using EventArgs = System.EventArgs;

    /// <summary>
    /// Acts as a one-step navigation page, as the charts holder for child presenters, and as a
    /// listener for PatientSettingsUpdated messages, which arrive in HandleMessage.
    /// </summary>
    internal class PatientHomePresenter : AbstractOneStepNavigationPresenter
        , IChartsPresenterHolder, INotifyPropertyChanged, IEventListener<PatientSettingsUpdated>, IPatientHomePresenter, ILocTechRes
    {
        /// <summary>
        /// Comes from the constructor argument or the container. It supplies the min and max
        /// reading dates, the flag availability and the summary used across this class.
        /// </summary>
        private readonly IReadingsRepository _readingsRepository;

        /// <summary>
        /// Child presenters are created on the dispatcher after construction, so they are null
        /// until then; _charts and _statistics are replaced with new instances on every Refresh.
        /// </summary>
        private PatientDevicesPresenter _devices;
        private PatientStatisticsPresenter _statistics;
        private PatientVisitsPresenter _visits;

        /// <summary>
        /// Filled by SetCalendarDates; the ReadingsSummary property queries the repository again
        /// rather than returning this field.
        /// </summary>
        private Dictionary<DateTime, decimal> _readingsSummary;

        private PatientReadingsPresenter _readings;

        private PatientSettingsPresenter _settings;
        private PatientHomeActionsPresenter _actions;
        private PatientChartsPresenter _charts;

        public PatientDevicesPresenter Devices
        {
            get
            {
                return _devices;
            }
        }

        /// <summary>
        /// Passing a null repository makes the main constructor resolve one from the container.
        /// </summary>
        public PatientHomePresenter(IApplicationContext applicationContext, Guid patientId)
            : this(applicationContext, patientId, null)
        {
        }


        /// <summary>
        /// Caches the patient-wide first and last reading timestamps from SetCalendarDates;
        /// RefreshCalendarUpperAndLowerBounds prefers them over querying again when no visit filter
        /// is set.
        /// </summary>
        private DateTime? _totalPatientDateFrom;
        private DateTime? _totalPatientDateTo;

        public PatientHomePresenter(IApplicationContext applicationContext, Guid patientId, IReadingsRepository readingsRepository)
            : base(applicationContext)
        {
            _patientId = patientId;
            _readingsRepository = readingsRepository ?? ObjectFactory.GetInstance<IReadingsRepository>();
            // An unknown id leaves Patient null. Navigation home is requested, but construction
            // still runs to the end, and every Patient-guarded setter and command then does
            // nothing.
            Patient = ObjectFactory.GetInstance<IPatientRepository>().Get(patientId);
            if (Patient == null)
                applicationContext.NavigateHome(false);

            // Both buttons sit on the right; the command properties build a new DelegateCommand
            // each time they are read.
            AddButtonVirtual(LocalizedTechnicalTextsService.Loc(this, "TxtPatientProfileEdit"), "Media/editProfile.png", EditPatient, HorizontalAlignment.Right, false, false);
            AddButtonVirtual(LocalizedTechnicalTextsService.Loc(this, "TxtPatientProfileDelete"), "Media/removeProfile.png", DeletePatient, HorizontalAlignment.Right, false, false);
            SetView(new PatientHomeView());

            // BeginInvoke queues this block, so the constructor returns before any child presenter
            // exists. Until the block runs, DateFrom and DateTo return null and the toggle setters
            // only store their values.
            ApplicationContext.UIDispatcher.BeginInvoke((Action)(() =>
                {
                    #region set rendered presenters

                    // Readings must be built first because the actions presenter here, and the
                    // charts and statistics presenters later, all take it as input.
                    _readings = new PatientReadingsPresenter(applicationContext, patientId, _readingsRepository);
                    _visits = new PatientVisitsPresenter(ApplicationContext, _patientId, this);
                    // The as cast passes null when the repository is not a
                    // NetworkReadingsRepository.
                    _actions = new PatientHomeActionsPresenter(ApplicationContext, Patient, _readings, _visits, this, _readingsRepository as NetworkReadingsRepository);
                    _devices = new PatientDevicesPresenter(ApplicationContext, patientId);

                    #endregion

                    // Each date range change on the readings presenter re-raises the date
                    // properties, rechecks filter availability and redraws the charts.
                    _readings.DateRangeChanged += (sender, e) =>
                        {
                            SyncCalendars(e);
                            OnPropertyChanged(p => p.ShowFullRange);
                        };

                    // New readings can move the first and last reading dates, so the calendar
                    // bounds are recomputed after the refresh.
                    _actions.ReadingsUpdated += (sender, e) => { _readings.Refresh(); SetCalendarDates(); };

                    ReadingsContent = _readings.View.Body;
                    RightHomeActions = _actions.View.Body;

                    // Bounds are set before the notifications below so bindings read the fresh
                    // values.
                    SetCalendarDates();

                    OnPropertyChanged("ReadingsContent");
                    OnPropertyChanged("RightHomeActions");

                    OnPropertyChanged(e => e.ShowFullRange);
                    // The work queued by FireTheRest runs after this block finishes.
                    FireTheRest();

                    // Passing true seeds the four meter toggles from what the patient's readings
                    // actually contain.
                    CheckCanFilters(true);
                }));

                // Registration happens in the constructor itself, not in the deferred block.
                applicationContext.EventAggregator.AddListener<PatientSettingsUpdated>(this);
        }

        public PatientSettingsPresenter Settings { get { return _settings; } }
        public PatientHomeActionsPresenter RightActions { get { return _actions; } }
        public PatientChartsPresenter PatientCharts { get { return _charts; } }

        public Patient Patient { get; private set; }

        public Control VisitsContent { get; private set; }

        public Control ReadingsContent { get; private set; }

        public Control PatientSettings { get; private set; }

        public Control RightHomeActions { get; private set; }

        public Control Charts { get; private set; }

        public Control Statistics { get; private set; }

        public Control DevicesContent { get; private set; }

        public SyncStatus SyncStatus { get; set; }

        /// <summary>
        /// Falls back from the chosen start to the earliest loaded reading and then to today. For
        /// example, with no FromDate and no MinDate, it returns today's date at midnight.
        /// </summary>
        public DateTime? DateFrom
        {
            get
            {
                if (_readings == null)
                    return null;
                else
                    return
                        _readings.FromDate ?? 
                        _readings.MinDate ?? 
                        DateTime.Now.Date;
            }

            set
            {
                // Writes straight to the readings presenter, which must already exist when a
                // binding sets this.
                _readings.FromDate = value;
                OnPropertyChanged(p => p.DateFrom);
            }
        }

        /// <summary>
        /// Neither calendar bound raises change notifications on set; the code that assigns them
        /// raises CalendarFrom and CalendarTo itself when needed.
        /// </summary>
        private DateTime? _calendarFrom;
        public DateTime? CalendarFrom
        {
            get
            {
                return _calendarFrom;
            }

            set
            {
                _calendarFrom = value;
            }
        }

        public DateTime? CalendarTo { get; set; }

        /// <summary>
        /// Mirrors DateFrom: the chosen end, else the latest loaded reading, else today.
        /// </summary>
        public DateTime? DateTo
        {
            get
            {
                if (_readings == null)
                    return null;
                else
                    return
                        _readings.ToDate ?? 
                        _readings.MaxDate ?? 
                        DateTime.Now.Date; 
            }

            set
            {
                _readings.ToDate = value;
                OnPropertyChanged(p => p.DateTo);
            }
        }

        #region commands

        /// <summary>
        /// Opens the profile editor for the loaded patient; does nothing when no patient was found.
        /// </summary>
        protected ICommand EditPatient
        {
            get
            {
                return new DelegateCommand(
                        () =>
                            {
                                if (Patient != null)
                                {
                                    ApplicationContext.Open(new EditPatientPresenter(ApplicationContext, Patient.Id));
                                }
                            });
            }
        }

        /// <summary>
        /// The dialog gets the current selection and uses this presenter as its DataContext. If it
        /// is not confirmed with true, a filter that already exists is kept by index 0, and with no
        /// filter index 1 clears it through SetVisitsFilter(null).
        /// </summary>
        public ICommand ShowVisitsFilterWindow
        {
            get
            {
                return new DelegateCommand(() =>
                   {
                       var visitsFilterWindow = new VisitsFilterWindow(_selectedVisitsFiltering);
                       visitsFilterWindow.DataContext = this;
                       var result = visitsFilterWindow.ShowDialog();
                       if (result != true)
                       {
                           if (SelectedVisitsFiltering != null)
                           {
                               ComboBoxVisitFilterSelectedIndex = 0;
                               OnPropertyChanged(p => p.NumberOfVisistsSelected);
                           }
                           else
                           {
                               ComboBoxVisitFilterSelectedIndex = 1;
                           }
                       }
                   });
            }
        }

        /// <summary>
        /// After confirmation, the patient's norm is deleted before the patient record, and then
        /// the app navigates home with true.
        /// </summary>
        protected ICommand DeletePatient
        {
            get
            {
                return new DelegateCommand(
                    () =>
                        {
                            if (Patient != null
                                && new ConfirmPatientDelete().ShowDialog() == true)
                            {
                                ObjectFactory.GetInstance<INormRepository>().DeleteNorm(Patient.Id);
                                ObjectFactory.GetInstance<IPatientRepository>().Delete(Patient.Id);
                                ApplicationContext.NavigateHome(true);
                            }
                        });
            }
        }

        #endregion

        #region checkbox values and setters

        /// <summary>
        /// The meal and logbook toggles start on, while the meter toggles start off until
        /// CheckCanFilters(true) sets them. Each setter stores its value every time, but forwards
        /// it only when a patient and the readings presenter both exist, and none raise
        /// PropertyChanged.
        /// </summary>
        private bool _afterMealToggled = true;
        public bool AfterMealToggled
        {
            get { return _afterMealToggled; }
            set
            {
                _afterMealToggled = value;

                if (Patient != null)
                {
                    if (_readings == null)
                        return;
                    _readings.AfterMealVisible = _afterMealToggled;
                }
            }
        }

        private bool _beforeMealToggled = true;
        public bool BeforeMealToggled
        {
            get { return _beforeMealToggled; }
            set
            {
                _beforeMealToggled = value;

                if (Patient != null)
                {
                    if (_readings == null)
                        return;
                    _readings.BeforeMealVisible = _beforeMealToggled;
                }
            }
        }

        private bool _noMarkToggled = true;
        public bool NoMarkToggled
        {
            get { return _noMarkToggled; }
            set
            {
                _noMarkToggled = value;

                if (Patient != null)
                {
                    if (_readings == null)
                        return;
                    _readings.NoMarkVisible = _noMarkToggled;
                }
            }
        }

        private bool _fastingToggled = true;
        public bool FastingToggled
        {
            get
            {
                return _fastingToggled;
            }
            set
            {
                _fastingToggled = value;

                if (Patient != null)
                {
                    if (_readings == null)
                        return;
                    _readings.FastingVisible = _fastingToggled;
                }
            }
        }

        private bool _logbookToggled = true;
        public bool LogbookToggled
        {
            get
            {
                return _logbookToggled;
            }
            set
            {
                _logbookToggled = value;

                if (Patient != null)
                {
                    if (_readings == null)
                        return;
                    _readings.LogbookVisible = _logbookToggled;
                }
            }
        }

        private bool _contourTSToggled;
        public bool ContourTSToggled
        {
            get
            {
                return _contourTSToggled;
            }
            set
            {
                _contourTSToggled = value;

                if (Patient != null)
                {
                    if (_readings == null)
                        return;
                    _readings.ContourTSVisible = _contourTSToggled;
                }
            }
        }

        private bool _contourLinkToggled;
        public bool ContourLinkToggled
        {
            get
            {
                return _contourLinkToggled;
            }
            set
            {
                _contourLinkToggled = value;

                if (Patient != null)
                {
                    if (_readings == null)
                        return;
                    _readings.ContourLinkVisible = _contourLinkToggled;
                }
            }
        }

        private bool _contourPlusToggled;
        public bool ContourPlusToggled
        {
            get { return _contourPlusToggled; }
            set
            {
                _contourPlusToggled = value;

                if (Patient != null)
                {
                    if (_readings == null) return;
                    _readings.ContourPlusVisible = _contourPlusToggled;
                }
            }
        }

        private bool _onyxToggled;
        public bool OnyxToggled
        {
            get { return _onyxToggled; }
            set
            {
                _onyxToggled = value;

                if (Patient != null)
                {
                    if (_readings == null) return;
                    _readings.OnyxVisible = _onyxToggled;
                }
            }
        }

        /// <summary>
        /// Null means no visit filter, so all readings count.
        /// </summary>
        private IList<Guid> _selectedVisitsFiltering = null;
        public IList<Guid> SelectedVisitsFiltering
        {
            get { return _selectedVisitsFiltering; }
            // Besides forwarding the filter, the setter recomputes the calendar bounds from the
            // selected visits, or from the whole patient when null. It cuts them to whole days, so
            // a last reading at 18:30 gives that day's midnight, then raises the calendar and date
            // properties.
            set
            {
                _selectedVisitsFiltering = value;
                if (Patient != null)
                {
                    if (_readings == null) return;
                    _readings.SelectedVisitsFilter = _selectedVisitsFiltering;
                    CalendarFrom = (value != null) ? _readingsRepository.GetMinReadingDateByVisit(_selectedVisitsFiltering) : _readingsRepository.GetMinReadingDateByPatient(_patientId);
                    CalendarTo = (value != null) ? _readingsRepository.GetMaxReadingDateByVisit(_selectedVisitsFiltering) : _readingsRepository.GetMaxReadingDateByPatient(_patientId);

                    if(CalendarFrom.HasValue)
                        CalendarFrom = CalendarFrom.Value.Date;
                    if (CalendarTo.HasValue)
                        CalendarTo = CalendarTo.Value.Date;

                    OnPropertyChanged(p => p.CalendarFrom);
                    OnPropertyChanged(p => p.CalendarTo);
                    OnPropertyChanged(p => p.DateFrom);
                    OnPropertyChanged(p => p.DateTo);
                }
            }
        }
        #endregion

        #region Flags availability
        /// <summary>
        /// Filled only by CheckCanFilters, which raises the notifications; assigning these directly
        /// notifies nothing.
        /// </summary>
        public bool CanPreMealFilter { get; set; }

        public bool CanPostMealFilter { get; set; }

        public bool CanNoMarkFilter { get; set; }

        public bool CanLogbookFilter { get; set; }

        public bool CanFastingFilter { get; set; }

        public bool CanContourLinkFilter { get; set; }

        public bool CanContourTSFilter { get; set; }

        public bool CanContourPlusFilter { get; set; }

        public bool CanOnyxFilter { get; set; }
        #endregion

        /// <summary>
        /// True whenever the application's current presenter is not a patient home presenter.
        /// </summary>
        public bool IsPatientHomeLeft
        {
            get
            {
                if (ApplicationContext.CurrentPresenter is PatientHomePresenter)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Raised at the end of Refresh(bool) with null event args.
        /// </summary>
        public event EventHandler<EventArgs> DataUpdated;

        #region filtering

        /// <summary>
        /// Index 1, the default, means all visits; 2 filters to the newest visit; 0 leaves whatever
        /// filter was set elsewhere untouched.
        /// </summary>
        private Int32 _comboBoxVisitFilterSelectedIndex = 1;
        public Int32 ComboBoxVisitFilterSelectedIndex
        {
            get
            {
                return _comboBoxVisitFilterSelectedIndex;
            }
            set
            {
                _comboBoxVisitFilterSelectedIndex = value;
                OnPropertyChanged(p => p.ComboBoxVisitFilterSelectedIndex);

                // The newest visit is the comment with the greatest Timestamp. With no comments,
                // the index changes but the filter stays as it was.
                if (_comboBoxVisitFilterSelectedIndex == 2)
                {
                    if (Comments != null && Comments.Count > 0)
                    {
                        SetVisitsFilter(new List<Guid>() { Comments.OrderByDescending(c => c.Timestamp).First().Id });
                    }
                }
                else if (_comboBoxVisitFilterSelectedIndex == 1)
                    SetVisitsFilter(null);
            }
        }

        /// <summary>
        /// Builds the localized TxtResultsFrom text, the count and TxtVisits joined by spaces. For
        /// example, three selected ids give the first text, then 3, then the second text. It
        /// returns null when no filter is set.
        /// </summary>
        public string NumberOfVisistsSelected
        {
            get
            {
                if (_selectedVisitsFiltering != null)
                    return LocalizedTechnicalTextsService.Loc(this, "TxtResultsFrom") + " " + _selectedVisitsFiltering.Count + " " + LocalizedTechnicalTextsService.Loc(this, "TxtVisits");
                else
                    return null;
            }
        }

        /// <summary>
        /// Reads from the visits presenter, so it needs the deferred constructor block to have run.
        /// </summary>
        public IList<PatientComment> Comments
        {
            get
            {
                return _visits.Comments;
            }
        }

        /// <summary>
        /// Assigning the property does the forwarding and bound recalculation; the two
        /// notifications here cover the count text and the selection itself.
        /// </summary>
        public void SetVisitsFilter(List<Guid> guidList)
        {
            SelectedVisitsFiltering = guidList;

            OnPropertyChanged(p => p.NumberOfVisistsSelected);
            OnPropertyChanged(p => p.SelectedVisitsFiltering);
        }

        #endregion

        /// <summary>
        /// Queries which reading kinds exist for the patient and exposes each as a Can flag. With
        /// setToggles true, it writes the meter toggle fields directly, bypassing their setters, so
        /// the readings presenter is not told and no toggle notification is raised. The meal,
        /// fasting and logbook toggles are never touched here.
        /// </summary>
        private void CheckCanFilters(bool setToggles)
        {
            var flagsAvailability = _readingsRepository.GetFlagsAvailability(_patientId);
            CanPreMealFilter = flagsAvailability.HasBeforeMeal;
            CanPostMealFilter = flagsAvailability.HasAfterMeal;
            CanNoMarkFilter = flagsAvailability.HasNoMark;
            CanLogbookFilter = flagsAvailability.HasLogbook;
            CanFastingFilter = flagsAvailability.HasFasting;
            CanContourLinkFilter = flagsAvailability.HasContourLink;
            CanContourTSFilter = flagsAvailability.HasContourTs;
            CanContourPlusFilter = flagsAvailability.HasContourPlus;
            CanOnyxFilter = flagsAvailability.HasOnyx;

            if (setToggles)
            {
                _contourLinkToggled = CanContourLinkFilter ;
                _contourTSToggled = CanContourTSFilter;
                _contourPlusToggled = CanContourPlusFilter;
                _onyxToggled = CanOnyxFilter;
            }

            OnPropertyChanged(p => p.CanPreMealFilter);
            OnPropertyChanged(p => p.CanPostMealFilter);
            OnPropertyChanged(p => p.CanNoMarkFilter);
            OnPropertyChanged(p => p.CanLogbookFilter);
            OnPropertyChanged(p => p.CanFastingFilter);
            OnPropertyChanged(p => p.CanContourLinkFilter);
            OnPropertyChanged(p => p.CanContourTSFilter);
            OnPropertyChanged(p => p.CanContourPlusFilter);
            OnPropertyChanged(p => p.CanOnyxFilter);
        }

        /// <summary>
        /// Swaps the visits tab content for a details view; GoToVisitsList puts the list back.
        /// </summary>
        public void GoToVisitDetails(Guid visitId)
        {
            var visitDetailsPresenter = new PatientVisitDetailsPresenter(ApplicationContext, visitId, this, _readingsRepository);
            VisitsContent = visitDetailsPresenter.View.Body;
            OnPropertyChanged(p => p.VisitsContent);
        }

        /// <summary>
        /// srcPresenter is handed to the edit presenter as given.
        /// </summary>
        public void GoToVisitEdit(Guid visitId, IPresenter srcPresenter)
        {
            var visitEditPresenter = new PatientVisitEditPresenter(ApplicationContext, visitId, this, srcPresenter);
            VisitsContent = visitEditPresenter.View.Body;
            OnPropertyChanged(p => p.VisitsContent);
        }

        /// <summary>
        /// Optionally reloads readings and calendar bounds first, then reloads the visits list and
        /// shows it again.
        /// </summary>
        public void GoToVisitsList(bool reloadReadings)
        {
            if (reloadReadings)
                Refresh(true);

            _visits.RefreshVisitsList();
            VisitsContent = _visits.View.Body;
            OnPropertyChanged(p => p.VisitsContent);
        }

        /// <summary>
        /// Selects the first tab and sets index 0, which keeps the current visit filter in place.
        /// </summary>
        public void GotoReadingsTab()
        {
            ((PatientHomeView)View.Body).tabControl1.SelectedIndex = 0;
            ComboBoxVisitFilterSelectedIndex = 0;
        }

        /// <summary>
        /// Caches the patient's last and first reading timestamps and updates a calendar bound only
        /// when the repository returns a value. It raises no notifications, so callers announce the
        /// changes.
        /// </summary>
        public void SetCalendarDates()
        {
            _totalPatientDateTo = _readingsRepository.GetMaxReadingDateByPatient(_patientId);
            if (_totalPatientDateTo.HasValue) CalendarTo = _totalPatientDateTo.Value.Date;

            _totalPatientDateFrom = _readingsRepository.GetMinReadingDateByPatient(_patientId);
            if (_totalPatientDateFrom.HasValue) CalendarFrom = _totalPatientDateFrom.Value.Date;
            _readingsSummary = _readingsRepository.GetReadingsSummaryByPatient(_patientId);
        }

        /// <summary>
        /// Each view is queued as its own dispatcher item so the UI can render between them. Each
        /// item reads the readings presenter's state at the moment it runs.
        /// </summary>
        private void FireTheRest()
        {
            ApplicationContext.UIDispatcher.BeginInvoke((Action)(() =>
            {
                VisitsContent = _visits.View.Body;
                OnPropertyChanged("VisitsContent");
            }));

            ApplicationContext.UIDispatcher.BeginInvoke((Action)(() =>
            {
                DevicesContent = _devices.View.Body;
                OnPropertyChanged("DevicesContent");
            }));

            ApplicationContext.UIDispatcher.BeginInvoke((Action)(() =>
            {
                // _settings stays null until this item runs, and the settings presenter receives
                // the home view itself.
                _settings = new PatientSettingsPresenter(ApplicationContext, _patientId, ((PatientHomeView)View.Body));
                PatientSettings = _settings.View.Body;
                OnPropertyChanged("PatientSettings");
            }));

            ApplicationContext.UIDispatcher.BeginInvoke((Action)(() =>
            {
                // SyncCalendars and HandleMessage use _charts, which exists only from here on.
                _charts = new PatientChartsPresenter(ApplicationContext, _readings.Intervals, _readings.RawReadings, _readings.Norms, _readings);
                Charts = _charts.View.Body;
                OnPropertyChanged("Charts");

            }));

            ApplicationContext.UIDispatcher.BeginInvoke((Action)(() =>
            {
                _statistics = new PatientStatisticsPresenter(
                    ApplicationContext,
                    _readings);
                Statistics = _statistics.View.Body;
                OnPropertyChanged("Statistics");
            }));
        }

        #region ContourMonitorService handlers

        /* These handlers react on messages from the Contour service, which being a singleton receives it's subscribers members and events.*/

        [ServiceEventSubscriber(typeof(ContourMonitorService), typeof(Int32))]
        public void HandleContourInt(object sender, ServiceMessageEventArgs e)
        {
            // Shows the integer message received from the Contour service in a message box.
            MessageBox.Show("Integer Signaled In Patient: " + e.Message);
        }

        [ServiceEventSubscriber(typeof(ContourMonitorService), typeof(string))]
        public void HandleContourString(object sender, ServiceMessageEventArgs e)
        {
            // Shows the string message received from the Contour service in a message box.
            MessageBox.Show("String Signaled In Patient: " + e.Message);
        }

        /// <summary>
        /// Runs on every readings date range change: it re-raises the bound date properties and the
        /// preview flag, then rechecks availability without overwriting the toggles. Finally it
        /// pushes the new raw readings into the existing charts and redraws them.
        /// </summary>
        public void SyncCalendars(DateRangeChangedEvent e)
        {
            OnPropertyChanged(p => p.DateTo);
            OnPropertyChanged(p => p.DateFrom);
            OnPropertyChanged(p => p.CalendarFrom);
            OnPropertyChanged(p => p.CalendarTo);
            OnPropertyChanged(p => p.ShowsPreview);

            CheckCanFilters(false);
            _charts.Readings = _readings.RawReadings;
            _charts.ReDraw();
        }

        /// <summary>
        /// Invoke runs synchronously on the UI thread. Unlike Refresh, it keeps the existing charts
        /// presenter and only feeds it the new intervals and norms.
        /// </summary>
        public void HandleMessage(PatientSettingsUpdated message)
        {
            ApplicationContext.UIDispatcher.Invoke((Action)(() =>
            {
                _readings.Refresh();

                _charts.DayIntervals = _readings.Intervals;
                _charts.Norms = _readings.Norms;
                _charts.ReDraw();
            }));
        }

        #endregion

        /// <summary>
        /// A plain refresh always reloads the readings too.
        /// </summary>
        public override void Refresh()
        {
            Refresh(true);
        }

        /// <summary>
        /// Does nothing beyond the base refresh when there is no context or patient. Otherwise it
        /// reloads readings and calendar bounds, or only the non-reading data when withReadings is
        /// false, then rebuilds charts and statistics and raises DataUpdated.
        /// </summary>
        public void Refresh(bool withReadings)
        {
            base.Refresh();

            if (ApplicationContext != null && Patient != null)
            {
                ApplicationContext.UIDispatcher.Invoke((Action)(() =>
                    {
                        if (withReadings)
                        {
                            _readings.Refresh();
                            // The first and last reading dates the ranges start from move too.
                            SetCalendarDates();
                        }
                        else
                            _readings.RefreshWithoutReadings();

                        _charts = new PatientChartsPresenter(ApplicationContext, _readings.Intervals, _readings.RawReadings, _readings.Norms, _readings);
                        _statistics = new PatientStatisticsPresenter(ApplicationContext, _readings);


                        Charts = _charts.View.Body;
                        Statistics = _statistics.View.Body;

                        OnPropertyChanged(p => p.DateTo);
                        OnPropertyChanged(p => p.DateFrom);
                        OnPropertyChanged(p => p.ReadingsContent);
                        OnPropertyChanged(p => p.Charts);
                        OnPropertyChanged(e => e.ShowFullRange);
                        OnPropertyChanged(p => p.Statistics);

                        if (DataUpdated != null)
                            DataUpdated(this, null);
                    }));
            }
        }

        #region Calendar controls

        /// <summary>
        /// Recomputes the bounds and shows everything between them; bindings also refresh on this
        /// name after date changes.
        /// </summary>
        public ICommand ShowFullRange
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        RefreshCalendarUpperAndLowerBounds();
                        _readings.UpdateDatesRange(CalendarFrom, CalendarTo);
                    });
            }
        }

        /// <summary>
        /// The start is the later of the first calendar day and one month before the last.
        /// AddMonths clamps to the month's length, so a 31st goes back to the last day of the
        /// previous month.
        /// </summary>
        public ICommand ShowLastMonth
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        RefreshCalendarUpperAndLowerBounds();
                        var fromDate = CalendarFrom.Value > CalendarTo.Value.AddMonths(-1)
                                           ? CalendarFrom.Value
                                           : CalendarTo.Value.AddMonths(-1);
                        _readings.UpdateDatesRange(fromDate, CalendarTo);
                    });
            }
        }

        /// <summary>
        /// Same clamp as the one-month command, but three months back from the last calendar day.
        /// </summary>
        public ICommand ShowLastThreeMonths
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        RefreshCalendarUpperAndLowerBounds();
                        var fromDate = CalendarFrom.Value > CalendarTo.Value.AddMonths(-3)
                                           ? CalendarFrom.Value
                                           : CalendarTo.Value.AddMonths(-3);
                        _readings.UpdateDatesRange(fromDate, CalendarTo);
                    });
            }
        }

        /// <summary>
        /// Going back 6 days gives 7 days inclusive: a last day of the 10th starts on the 4th,
        /// unless the calendar starts later.
        /// </summary>
        public ICommand Show7Days
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    RefreshCalendarUpperAndLowerBounds();
                    var fromDate = CalendarFrom.Value > CalendarTo.Value.AddDays(-6)
                                        ? CalendarFrom.Value
                                        : CalendarTo.Value.AddDays(-6);
                    _readings.UpdateDatesRange(fromDate, CalendarTo);
                });
            }
        }

        /// <summary>
        /// Going back 13 days gives 14 days inclusive, still clamped to the first calendar day.
        /// </summary>
        public ICommand Show14Days
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        RefreshCalendarUpperAndLowerBounds();
                        var fromDate = CalendarFrom.Value > CalendarTo.Value.AddDays(-13)
                                            ? CalendarFrom.Value
                                            : CalendarTo.Value.AddDays(-13);
                        _readings.UpdateDatesRange(fromDate, CalendarTo);
                    });
            }
        }

        /// <summary>
        /// Uses the cached patient bounds when unfiltered, or the selected visits' bounds
        /// otherwise, and cuts both to whole days. A null or DateTime.MinValue bound becomes today,
        /// so the range commands can read .Value without a null check.
        /// </summary>
        private void RefreshCalendarUpperAndLowerBounds()
        {
            if (_selectedVisitsFiltering == null)
            {
                CalendarFrom = _totalPatientDateFrom ?? _readingsRepository.GetMinReadingDateByPatient(_patientId);
                CalendarTo = _totalPatientDateTo ?? _readingsRepository.GetMaxReadingDateByPatient(_patientId);
            }
            else
            {
                CalendarFrom = _readingsRepository.GetMinReadingDateByVisit(_selectedVisitsFiltering);
                CalendarTo = _readingsRepository.GetMaxReadingDateByVisit(_selectedVisitsFiltering);
            }

            if (CalendarFrom != null)
                CalendarFrom = CalendarFrom.Value.Date;
            if (CalendarTo != null)
                CalendarTo = CalendarTo.Value.Date;
            if (CalendarFrom == null || CalendarFrom == DateTime.MinValue)
                CalendarFrom = DateTime.Now.Date;
            if (CalendarTo == null || CalendarTo == DateTime.MinValue)
                CalendarTo = DateTime.Now.Date;
        }

        /// <summary>
        /// Passes a range straight through to the readings presenter.
        /// </summary>
        public void UpdateDatesRange(DateTime from, DateTime to)
        {
            _readings.UpdateDatesRange(from, to);
        }
        #endregion

        /// <summary>
        /// Null until the charts presenter has been created.
        /// </summary>
        public IPatientChartsPresenter ChartsPresenter
        {
            get { return _charts; }
        }

        /// <summary>
        /// True only above 300 raw readings with the All chart tab selected: 301 readings give
        /// true, 300 give false.
        /// </summary>
        public bool ShowsPreview
        {
            get
            {
                return _readings.RawReadings.Count() > 300 && ChartsPresenter.SelectedTab == SelectedTab.All;
            }
        }

        /// <summary>
        /// Hidden only when the current culture name is exactly ru-RU; every other culture shows
        /// the filter.
        /// </summary>
        public bool ContourLinkFilterVisibility
        {
            get
            {
                if (GlobalizationService.CurrentCultureName.Equals("ru-RU"))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Queries the repository on each read rather than returning the cached field.
        /// </summary>
        public Dictionary<DateTime, decimal> ReadingsSummary
        {
            get { return _readingsRepository.GetReadingsSummaryByPatient(_patientId); }
        }
    }
}
