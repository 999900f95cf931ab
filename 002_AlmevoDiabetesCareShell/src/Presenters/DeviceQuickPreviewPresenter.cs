/*
 * Shows a device's readings without storing them. The constructor pulls every reading from the
 * driver into an in-memory repository, builds a temporary patient and an optional custom norm, and
 * queues the sub-presenters on the UI dispatcher. The readings and actions presenters are created
 * first and their views fill the bound content properties; the charts and statistics presenters
 * are then queued in turn. Filter toggles and date properties forward to the readings presenter,
 * and date changes come back through SyncCalendars, which recomputes the available filters and
 * redraws the charts. Most bound properties are auto-properties, so changes are announced
 * explicitly with OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Readings;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Events;
using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
using Almevo.DiabetesCare.Shell.Views;
using Almevo.DiabetesCare.ShellLogic.Presenters.Infrastructure;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Device quick preview without ful version. On much levels works like normal preview.
    /// </summary>
    internal class DeviceQuickPreviewPresenter : AbstractOneStepNavigationPresenter,
        IChartsPresenterHolder, INotifyPropertyChanged
    {
        /// <summary>
        /// Id used for the temporary patient, its custom norm and the readings lookups in this
        /// presenter.
        /// </summary>
        private Guid _quickPreviewGuid;
        /// <summary>
        /// Custom norm built from the constructor limits. It stays null when those limits are not
        /// given, and the charts then use the readings presenter's norms.
        /// </summary>
        private ValuesNorm _norm;

        private readonly IReadingsRepository _readingsRepository;

        /// <summary>
        /// The sub-presenters are created asynchronously on the dispatcher, so each of them is null
        /// until its queued step has run.
        /// </summary>
        private PatientReadingsPresenter _readings;
        private PatientHomeActionsPresenter _actions;
        private PatientChartsPresenter _charts;
        private PatientStatisticsPresenter _statistics;

        public DeviceQuickPreviewPresenter(IApplicationContext applicationContext,
                                           IDeviceDriver driver,
                                           int lowNorm,
                                           int highNorm,
                                           int preMealLowNorm,
                                           int preMealHighNorm,
                                           int postMealLowNorm,
                                           int postMealhighNorm)
            : base(applicationContext)
        {
            // The localized format receives the device name and serial number as its two
            // arguments.
            Title = string.Format(LocalizedTechnicalTextsService.Loc(this,"TxtDevicePreviewText"),
                                  driver.DeviceName, driver.DeviceSerialNumber);

            this.OnPropertyChanged(e => e.Title);

            var patientRepo = ObjectFactory.GetInstance<IPatientRepository>();

            var readings = driver.GetAllReadings();

            // Any patient already stored under the preview id is removed before the new preview
            // patient is built.
            patientRepo.Delete(_quickPreviewGuid);

            // The patient is made from device data only, with the device name and serial standing
            // in for the name fields. It is kept in memory here.
            var patient = new Patient
            {
                Id = _quickPreviewGuid,
                FirstName = driver.DeviceName,
                LastName = driver.DeviceSerialNumber,
                BirthDate = DateTime.Now
            };
                                
            // A custom norm is only created when both the general low and high limits are
            // positive. For example, a low limit of 0 leaves _norm null, and the pre-meal and
            // post-meal values are then ignored.
            if (lowNorm > 0 && highNorm > 0)
            {
                _norm = new ValuesNorm { High = highNorm, Low = lowNorm, PreMealLow = preMealLowNorm, PreMealHigh = preMealHighNorm, 
                    PostMealLow = postMealLowNorm, PostMealHigh =  postMealhighNorm, PatientId = _quickPreviewGuid };
            }

            // All later queries go to this in-memory copy of the driver's readings, never to the
            // database.
            _readingsRepository = new MemoryReadingsRepository(readings);
            _patientId = _quickPreviewGuid;
            Patient = patient;
            if (Patient == null) applicationContext.NavigateHome();

            // The date bounds are filtered by patient and by the driver's unique identifier.
            ReadingsMinDate = _readingsRepository.GetMinReadingDateByPatient(_patientId, driver.UniqueIdentifier);
            ReadingsMaxDate = _readingsRepository.GetMaxReadingDateByPatient(_patientId, driver.UniqueIdentifier);

            this.OnPropertyChanged(e => e.ReadingsMinDate);
            this.OnPropertyChanged(e => e.ReadingsMaxDate);

            // BeginInvoke queues this work, so the constructor returns and SetView runs before the
            // readings and actions presenters exist. Properties that touch _readings therefore
            // check it for null.
            QueueInvoke(() =>
                            {
                                _readings = new PatientReadingsPresenter(applicationContext, _patientId,
                                                                         _readingsRepository);
                                _actions = new PatientHomeActionsPresenter(ApplicationContext, patient, _readings, this);
                                // no visits
                                _readings.DateRangeChanged += (sender, e) => SyncCalendars(e);
                                _actions.ReadingsUpdated += (sender, e) => _readings.Refresh();

                                ReadingsContent = _readings.View.Body;
                                RightHomeActions = _actions.View.Body;
                                this.OnPropertyChanged(e => e.ReadingsContent);
                                this.OnPropertyChanged(e => e.RightHomeActions);
                                // Charts and statistics are queued again from inside this step, so
                                // they are built after _readings, whose data they take.
                                FireTheRest();
                                CheckCanFilters();
                            });


            SetView(new DeviceQuickPreviewView());
        }

        private void QueueInvoke(Action method)
        {
            // Runs the action later on the UI thread without waiting for it.
            ApplicationContext.UIDispatcher.BeginInvoke(method);
        }

        public string Title { get; set; }

        public bool NormalUserMode { get; set; }

        public bool ContourLinkFilterVisibility
        { 
            // The Contour Link filter is only offered in normal user mode.
            get { return NormalUserMode; }
        }

        public DateTime ReadingsMinDate { get; set; }

        public DateTime ReadingsMaxDate { get; set; }

        /// <summary>
        /// The meal, no-mark, fasting and logbook filters start switched on, while the Contour ones
        /// below start off.
        /// </summary>
        private bool _afterMealToggled = true;

        public bool AfterMealToggled
        {
            get { return _afterMealToggled; }
            set
            {
                _afterMealToggled = value;
                // Before the readings presenter exists, the new value is only stored.
                if (Patient == null || _readings == null) return;
                _readings.AfterMealVisible = _afterMealToggled;
            }
        }

        private bool _beforeMealToggled = true;
        public bool BeforeMealToggled
        {
            get { return _beforeMealToggled; }
            set
            {
                _beforeMealToggled = value;
                if (Patient == null || _readings == null) return;
                _readings.BeforeMealVisible = _beforeMealToggled;
            }
        }

        private bool _noMarkToggled = true;
        public bool NoMarkToggled
        {
            get { return _noMarkToggled; }
            set
            {
                _noMarkToggled = value;
                if (Patient == null || _readings == null) return;
                _readings.NoMarkVisible = _noMarkToggled;
            }
        }

        private bool _fastingToggled = true;
        public bool FastingToggled
        {
            get { return _fastingToggled; }
            set
            {
                _fastingToggled = value;
                if (Patient == null || _readings == null) return;
                _readings.FastingVisible = _fastingToggled;
            }
        }

        private bool _logbookToggled = true;
        public bool LogbookToggled
        {
            get { return _logbookToggled; }
            set
            {
                _logbookToggled = value;
                if (Patient == null || _readings == null) return;
                _readings.LogbookVisible = _logbookToggled;
            }
        }

        private bool _contourTSToggled;
        public bool ContourTSToggled
        {
            get { return _contourTSToggled; }
            set
            {
                _contourTSToggled = value;
                if (Patient == null || _readings == null) return;
                _readings.ContourTSVisible = _contourTSToggled;
            }
        }

        private bool _contourLinkToggled;
        public bool ContourLinkToggled
        {
            get { return _contourLinkToggled; }
            set
            {
                _contourLinkToggled = value;
                if (Patient == null || _readings == null) return;
                _readings.ContourLinkVisible = _contourLinkToggled;
            }
        }
        
        public event EventHandler<EventArgs> DataUpdated;

        private bool _contourPlusToggled;
        public bool ContourPlusToggled
        {
            get { return _contourPlusToggled; }
            set
            {
                _contourPlusToggled = value;
                if (Patient == null || _readings == null) return;
                _readings.ContourPlusVisible = _contourPlusToggled;
            }
        }

        public bool CanPreMealFilter { get; set; }
        public bool CanPostMealFilter { get; set; }
        public bool CanNoMarkFilter { get; set; }
        public bool CanLogbookFilter { get; set; }
        public bool CanFastingFilter { get; set; }
        public bool CanContourLinkFilter { get; set; }
        public bool CanContourTSFilter { get; set; }
        public bool CanOnyxFilter { get; set; }

        public bool IsPatientHomeLeft
        {
            get
            {
                // True whenever the current screen is anything other than a patient home.
                return (!(ApplicationContext.CurrentPresenter is PatientHomePresenter));
            }
        }

        /// <summary>
        /// Asks the in-memory repository which reading categories exist, so the view can enable
        /// only filters that would match something. The values are plain auto-properties, so each
        /// one is announced afterwards.
        /// </summary>
        private void CheckCanFilters()
        {
            CanPreMealFilter =_readingsRepository.HasBeforeMeal(_patientId);
            CanPostMealFilter = _readingsRepository.HasAfterMeal(_patientId);
            CanNoMarkFilter = _readingsRepository.HasNoMark(_patientId);
            CanLogbookFilter = _readingsRepository.HasLogbook(_patientId);
            CanFastingFilter = _readingsRepository.HasFasting(_patientId);
            CanContourLinkFilter = _readingsRepository.HasContourLink(_patientId);
            CanContourTSFilter = _readingsRepository.HasContourTS(_patientId);
            CanOnyxFilter = _readingsRepository.HasOnyx(_patientId);

            this.OnPropertyChanged(e => e.CanPreMealFilter);
            this.OnPropertyChanged(e => e.CanPostMealFilter);
            this.OnPropertyChanged(e => e.CanNoMarkFilter);
            this.OnPropertyChanged(e => e.CanLogbookFilter);
            this.OnPropertyChanged(e => e.CanFastingFilter);
            this.OnPropertyChanged(e => e.CanContourLinkFilter);
            this.OnPropertyChanged(e => e.CanContourTSFilter);
            this.OnPropertyChanged(e => e.CanOnyxFilter);
        }

        private void FireTheRest()
        {
            // Two separate queued steps, so the statistics presenter is created after the charts
            // presenter and both run after the readings presenter is ready.
            QueueInvoke(() =>
            {
                _charts = new PatientChartsPresenter(ApplicationContext,
                                                     _readings.Intervals, _readings.RawReadings, _norm ?? _readings.Norms, _readings);

                Charts = _charts.View.Body;
                this.OnPropertyChanged(e => e.Charts);
            });


            QueueInvoke(() =>
            {
                _statistics = new PatientStatisticsPresenter(ApplicationContext, _readings);
                Statistics = _statistics.View.Body;
                this.OnPropertyChanged(e => e.Statistics);
            });
        }


        public Patient Patient
        {
            get; 
            private set;
        }

        public Control ReadingsContent
        {
            get;
            private set;
        }

        public Control RightHomeActions
        {
            get; 
            private set;
        }

        public Control Charts
        {
            get; 
            private set;
        }

        public Control Statistics
        {
            get; 
            private set;
        }

        public DateTime? DateFrom
        {
            get
            {
                if (_readings == null) return null;
                // With no explicit start date chosen, the earliest date known to the readings
                // presenter is shown.
                return _readings.FromDate != null ? _readings.FromDate : _readings.MinDate;
            }
            set
            {
                // The setter writes straight into the readings presenter, so it may only be used
                // after the queued construction has run. It then redraws through SyncCalendars.
                _readings.FromDate = value;
                this.OnPropertyChanged(e => e.DateFrom);
                SyncCalendars(null);
            }
        }

        public DateTime? DateTo
        {
            get
            {
                if (_readings == null) return null;
                // With no explicit end date chosen, the latest date known to the readings
                // presenter is shown.
                return _readings.ToDate != null ? _readings.ToDate : _readings.MaxDate;
            }
            set
            {
                _readings.ToDate = value;
                this.OnPropertyChanged(e => e.DateTo);
                SyncCalendars(null);
            }
        }

        private DateTime? _calendarFrom;
        private DateTime? _calendarTo;

        public DateTime? CalendarFrom
        {
            // Read from the repository until SetDatesRange sets the bounds.
            get { return _calendarFrom ?? _readingsRepository.GetMinReadingDateByPatient(Guid.Empty); }
            set { _calendarFrom = value; }
        }

        public DateTime? CalendarTo
        {
            // Falls back to the repository's latest reading date until SetDatesRange sets the
            // bound.
            get { return _calendarTo ?? _readingsRepository.GetMaxReadingDateByPatient(Guid.Empty); }
            set { _calendarTo = value; }
        }

        public ICommand ShowFullRange
        {
            get
            {
                // Each range command is only enabled when the readings presenter holds at least
                // one raw reading.
                return new DelegateCommand(() => SetDatesRange(null, null),
                                           () => _readings.RawReadings.Count > 0);
            }
        }

        public ICommand ShowLastMonth
        {
            get
            {
                // The second argument counts months back from the latest reading, so 1 means one
                // calendar month.
                return new DelegateCommand(() => SetDatesRange(null, 1),
                                           () => _readings.RawReadings.Count > 0);
            }
        }

        public ICommand ShowLastThreeMonths
        {
            get
            {
                return new DelegateCommand(() => SetDatesRange(null, 3),
                                           () => _readings.RawReadings.Count > 0);
            }
        }

        public ICommand Show7Days
        {
            get
            {
                // The first argument counts days back from the latest reading.
                return new DelegateCommand(() => SetDatesRange(7, null),
                                           () => _readings.RawReadings.Count > 0);
            }
        }

        public ICommand Show14Days
        {
            get
            {
                return new DelegateCommand(() => SetDatesRange(14, null),
                                           () => _readings.RawReadings.Count > 0);
            }
        }

        /// <summary>
        /// Computes a date window that ends on the day of the latest reading. For example,
        /// Show7Days with the latest reading on day D sets DateTo to midnight of D and DateFrom to
        /// midnight of D minus 7 days. Show full range uses the earliest reading day instead.
        /// Because each DateTo and DateFrom setter calls SyncCalendars, the charts are redrawn
        /// twice per command.
        /// </summary>
        private void SetDatesRange(int? lastDays, int? lastMonths)
        {
            CalendarFrom = _readingsRepository.GetMinReadingDateByPatient(Guid.Empty);
            CalendarTo = _readingsRepository.GetMaxReadingDateByPatient(Guid.Empty);

            // Bounds are cut to midnight so that whole days are selected.
            if (CalendarFrom != null) CalendarFrom = CalendarFrom.Value.Date;
            if (CalendarTo != null) CalendarTo = CalendarTo.Value.Date;

            // DateTime.MinValue from the repository is replaced with today, so an empty repository
            // yields a one-day window.
            if (CalendarFrom == DateTime.MinValue)
                CalendarFrom = DateTime.Now.Date;
            if (CalendarTo == DateTime.MinValue)
                CalendarTo = DateTime.Now.Date;

            // DateTo is set first because the start date is computed from CalendarTo.
            DateTo = CalendarTo;

            if (lastDays != null)
            {
                DateFrom = CalendarTo.Value.AddDays(lastDays.Value*-1);
            }
            else if (lastMonths != null)
            {
                DateFrom = CalendarTo.Value.AddMonths(lastMonths.Value*-1);
            }
            else DateFrom = CalendarFrom;

            this.OnPropertyChanged(e => e.CalendarFrom);
            this.OnPropertyChanged(e => e.CalendarTo);
            this.OnPropertyChanged(e => e.DateTo);
            this.OnPropertyChanged(e => e.DateFrom);
        }
        /// <summary>
        /// Called from the readings presenter's DateRangeChanged handler and from the date setters.
        /// It refreshes the bound dates, recomputes filter availability and hands the current raw
        /// readings to the charts before redrawing. It needs _charts to exist.
        /// </summary>
        public void SyncCalendars(DateRangeChangedEvent e)
        {
            this.OnPropertyChanged(p => p.DateTo);
            this.OnPropertyChanged(p => p.DateFrom);

            CheckCanFilters();

            _charts.Readings = _readings.RawReadings;
            _charts.ReDraw();
        }

        public void UpdateDatesRange(DateTime from, DateTime to)
        {
            // Passes the range straight to the readings presenter; that presenter's
            // DateRangeChanged event then leads back to SyncCalendars.
            _readings.UpdateDatesRange(from, to);
        }

        public IPatientChartsPresenter ChartsPresenter
        {
            get
            {
                // Null until the queued chart construction has run.
                return _charts;
            }
        }

        public Dictionary<DateTime, decimal> ReadingsSummary
        {
            get
            {
                // Recomputed from the repository on every read instead of being cached.
                return _readingsRepository.GetReadingsSummaryByPatient(_patientId);
            }
        }
    }
}
