using System;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Events;
using Almevo.DiabetesCare.Shell.Views;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Norms editor of one patient; Guid.Empty stands for the defaults of the patients with no
    /// norms of their own.
    /// </summary>
    internal class PatientSettingsPresenter : AbstractPartialPresenter
    {
        public PatientSettingsPresenter(IApplicationContext applicationContext, Guid patientId)
            : base(applicationContext)
        {
            Norm = ObjectFactory.GetInstance<INormRepository>().GetNorm(patientId);
            SetView(new PatientSettingsView());
        }

        /// <summary>
        /// The panel of the patient home; the home learns of a save through PatientSettingsUpdated.
        /// </summary>
        public PatientSettingsPresenter(IApplicationContext applicationContext, Guid patientId, PatientHomeView homeView)
            : this(applicationContext, patientId)
        {
        }

        /// <summary>
        /// The limits the text boxes edit, stored by Save.
        /// </summary>
        public ValuesNorm Norm { get; private set; }

        public ICommand Save
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        ObjectFactory.GetInstance<INormRepository>().Save(Norm);
                        ApplicationContext.EventAggregator.Publish(new PatientSettingsUpdated());
                    });
            }
        }
    }
}
