using System;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.Shell.Presenters;
using Almevo.DiabetesCare.Shell.Presenters.Enums;

namespace Almevo.DiabetesCare.ShellLogic.Presenters
{
    /// <summary>
    /// Screen that composes a custom report of the patient's readings, to save or to print.
    /// </summary>
    internal class CustomReportPresenter : AbstractPresenter
    {
        public CustomReportPresenter(IApplicationContext applicationContext, Patient patient, PatientReadingsPresenter readingsPresenter, PrintMode mode)
            : base(applicationContext)
        {
            throw new NotImplementedException();
        }
    }
}
