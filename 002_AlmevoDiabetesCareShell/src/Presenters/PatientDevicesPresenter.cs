using System;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// The patient's devices and their import sets.
    /// </summary>
    internal class PatientDevicesPresenter : AbstractPartialPresenter
    {
        public PatientDevicesPresenter(IApplicationContext applicationContext, Guid patientId)
            : base(applicationContext)
        {
            throw new NotImplementedException();
        }

        public void RefreshSets()
        {
            throw new NotImplementedException();
        }
    }
}
