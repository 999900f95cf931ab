using System;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Statistics panel over the readings of the readings panel.
    /// </summary>
    internal class PatientStatisticsPresenter : AbstractPartialPresenter
    {
        public PatientStatisticsPresenter(IApplicationContext applicationContext, PatientReadingsPresenter readingsPresenter)
            : base(applicationContext)
        {
            throw new NotImplementedException();
        }
    }
}
