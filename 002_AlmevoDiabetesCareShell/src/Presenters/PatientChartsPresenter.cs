using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Shell.Presenters.Enums;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Charts panel drawn from the readings, day intervals and norms it is given.
    /// </summary>
    internal class PatientChartsPresenter : AbstractPartialPresenter, IPatientChartsPresenter
    {
        public PatientChartsPresenter(IApplicationContext applicationContext, IList<DayInterval> intervals, IList<Reading> readings, ValuesNorm norms, PatientReadingsPresenter readingsPresenter)
            : base(applicationContext)
        {
            throw new NotImplementedException();
        }

        public IList<Reading> Readings
        {
            set { throw new NotImplementedException(); }
        }

        public IList<DayInterval> DayIntervals
        {
            set { throw new NotImplementedException(); }
        }

        public ValuesNorm Norms
        {
            set { throw new NotImplementedException(); }
        }

        public SelectedTab SelectedTab
        {
            get { throw new NotImplementedException(); }
        }

        public void ReDraw()
        {
            throw new NotImplementedException();
        }
    }
}
