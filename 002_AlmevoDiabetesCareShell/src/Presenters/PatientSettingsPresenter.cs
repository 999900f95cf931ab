using System;
using Almevo.DiabetesCare.Shell.Views;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Norms and intervals settings panel of one patient; Guid.Empty stands for the settings not
    /// tied to a patient.
    /// </summary>
    internal class PatientSettingsPresenter : AbstractPartialPresenter
    {
        private readonly Guid _patientId;

        /// <summary>
        /// The settings screen builds this panel in its constructor, so it must not fail; until
        /// the panel has its view, View.Body stays null and the screen shows no norms editor.
        /// </summary>
        public PatientSettingsPresenter(IApplicationContext applicationContext, Guid patientId)
            : base(applicationContext)
        {
            _patientId = patientId;
        }

        public PatientSettingsPresenter(IApplicationContext applicationContext, Guid patientId, PatientHomeView homeView)
            : this(applicationContext, patientId)
        {
            throw new NotImplementedException();
        }
    }
}
