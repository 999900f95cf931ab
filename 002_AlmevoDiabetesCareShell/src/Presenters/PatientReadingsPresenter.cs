using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Shell.Events;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Readings list panel of one patient, with its date range and reading filters.
    /// </summary>
    internal class PatientReadingsPresenter : AbstractPartialPresenter
    {
        public PatientReadingsPresenter(IApplicationContext applicationContext, Guid patientId, IReadingsRepository readingsRepository)
            : base(applicationContext)
        {
            throw new NotImplementedException();
        }

        public event EventHandler<DateRangeChangedEvent> DateRangeChanged;

        public IList<Reading> RawReadings
        {
            get { throw new NotImplementedException(); }
        }

        public IList<DayInterval> Intervals
        {
            get { throw new NotImplementedException(); }
        }

        public ValuesNorm Norms
        {
            get { throw new NotImplementedException(); }
        }

        public DateTime? FromDate
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public DateTime? ToDate
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public DateTime? MinDate
        {
            get { throw new NotImplementedException(); }
        }

        public DateTime? MaxDate
        {
            get { throw new NotImplementedException(); }
        }

        public IList<Guid> SelectedVisitsFilter
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool AfterMealVisible
        {
            set { throw new NotImplementedException(); }
        }

        public bool BeforeMealVisible
        {
            set { throw new NotImplementedException(); }
        }

        public bool NoMarkVisible
        {
            set { throw new NotImplementedException(); }
        }

        public bool FastingVisible
        {
            set { throw new NotImplementedException(); }
        }

        public bool LogbookVisible
        {
            set { throw new NotImplementedException(); }
        }

        public bool ContourTSVisible
        {
            set { throw new NotImplementedException(); }
        }

        public bool ContourLinkVisible
        {
            set { throw new NotImplementedException(); }
        }

        public bool ContourPlusVisible
        {
            set { throw new NotImplementedException(); }
        }

        public bool OnyxVisible
        {
            set { throw new NotImplementedException(); }
        }

        public void RefreshWithoutReadings()
        {
            throw new NotImplementedException();
        }

        public void UpdateDatesRange(DateTime? from, DateTime? to)
        {
            throw new NotImplementedException();
        }
    }
}
