using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Enums;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Shell.Events;
using Almevo.DiabetesCare.Shell.Views;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Readings list panel of one patient, with its date range and reading filters. The readings
    /// of the selected visits (all of them without a visit filter) are loaded once; the range and
    /// the filters pick RawReadings from them. A null FromDate or ToDate leaves that end open.
    /// </summary>
    internal class PatientReadingsPresenter : AbstractPartialPresenter
    {
        private readonly Guid _patientId;
        private readonly IReadingsRepository _readingsRepository;
        private readonly INormRepository _normRepository;
        private readonly HashSet<DeviceType> _shownDevices = new HashSet<DeviceType>();
        private IList<Reading> _loaded;
        private IList<Guid> _selectedVisitsFilter;
        private DateTime? _fromDate;
        private DateTime? _toDate;
        private bool _afterMeal = true, _beforeMeal = true, _noMark = true, _fasting = true, _logbook = true;

        public PatientReadingsPresenter(IApplicationContext applicationContext, Guid patientId, IReadingsRepository readingsRepository)
            : base(applicationContext)
        {
            _patientId = patientId;
            _readingsRepository = readingsRepository;
            _normRepository = ObjectFactory.GetInstance<INormRepository>();
            Refresh();
            SetView(new PatientReadingsView());
        }

        public event EventHandler<DateRangeChangedEvent> DateRangeChanged;

        public IList<Reading> RawReadings { get; private set; }

        public IList<DayInterval> Intervals { get; private set; }

        public ValuesNorm Norms { get; private set; }

        public DateTime? FromDate
        {
            get { return _fromDate; }
            set { UpdateDatesRange(value, _toDate); }
        }

        public DateTime? ToDate
        {
            get { return _toDate; }
            set { UpdateDatesRange(_fromDate, value); }
        }

        /// <summary>
        /// The first and last reading of the selected visits, or of the patient; null with none.
        /// </summary>
        public DateTime? MinDate { get; private set; }

        public DateTime? MaxDate { get; private set; }

        /// <summary>
        /// Null for all the patient's readings. A new selection reloads the readings and opens
        /// the range to the whole span of the selected visits.
        /// </summary>
        public IList<Guid> SelectedVisitsFilter
        {
            get { return _selectedVisitsFilter; }
            set
            {
                _selectedVisitsFilter = value;
                LoadReadings();
                UpdateDatesRange(null, null);
            }
        }

        public bool AfterMealVisible
        {
            set { _afterMeal = value; Filter(); }
        }

        public bool BeforeMealVisible
        {
            set { _beforeMeal = value; Filter(); }
        }

        public bool NoMarkVisible
        {
            set { _noMark = value; Filter(); }
        }

        public bool FastingVisible
        {
            set { _fasting = value; Filter(); }
        }

        public bool LogbookVisible
        {
            set { _logbook = value; Filter(); }
        }

        public bool ContourTSVisible
        {
            set { ShowDevice(DeviceType.ContourTS, value); }
        }

        public bool ContourLinkVisible
        {
            set { ShowDevice(DeviceType.ContourLink, value); }
        }

        public bool ContourPlusVisible
        {
            set { ShowDevice(DeviceType.ContourPlus, value); }
        }

        public bool OnyxVisible
        {
            set { ShowDevice(DeviceType.Onyx, value); }
        }

        /// <summary>
        /// Reloads the readings, the intervals and the norms.
        /// </summary>
        public override void Refresh()
        {
            LoadReadings();
            Filter();
            RefreshWithoutReadings();
        }

        public void RefreshWithoutReadings()
        {
            Intervals = _normRepository.GetDayIntervals();
            Norms = _normRepository.GetNorm(_patientId);
            base.Refresh();
        }

        public void UpdateDatesRange(DateTime? from, DateTime? to)
        {
            _fromDate = from;
            _toDate = to;
            Filter();
            if (DateRangeChanged != null)
                DateRangeChanged(this, new DateRangeChangedEvent());
        }

        private void LoadReadings()
        {
            _loaded = _readingsRepository.Load(_selectedVisitsFilter, _patientId);
            MinDate = _loaded.Select(r => (DateTime?)r.Timestamp).FirstOrDefault();
            MaxDate = _loaded.Select(r => (DateTime?)r.Timestamp).LastOrDefault();
        }

        /// <summary>
        /// The meter toggles start off with every meter shown: once one is on, only the meters
        /// toggled on are shown.
        /// </summary>
        private void ShowDevice(DeviceType deviceType, bool visible)
        {
            if (visible)
                _shownDevices.Add(deviceType);
            else
                _shownDevices.Remove(deviceType);
            Filter();
        }

        /// <summary>
        /// Whole days of the range; a reading with a hidden mark or from a meter not shown is
        /// left out.
        /// </summary>
        private void Filter()
        {
            RawReadings = _loaded.Where(r => (_fromDate == null || r.Timestamp.Date >= _fromDate.Value.Date)
                                             && (_toDate == null || r.Timestamp.Date <= _toDate.Value.Date)
                                             && (_afterMeal || !r.AfterMeal) && (_beforeMeal || !r.BeforeMeal)
                                             && (_noMark || !r.NoMark) && (_fasting || !r.Fasting) && (_logbook || !r.Logbook)
                                             && (_shownDevices.Count == 0 || _shownDevices.Contains(r.DeviceType)))
                                 .ToList();
            OnPropertyChanged("RawReadings");
        }
    }
}
