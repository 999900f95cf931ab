using System;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Views;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Base of the new and edit patient screens: the patient form, its birth date parts, and the
    /// save and back buttons.
    /// </summary>
    public abstract class AbstractEditPatientPresenter : AbstractPresenter, ILocTechRes
    {
        protected Guid _patientId;

        protected AbstractEditPatientPresenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
            AddButton(LocalizedTechnicalTextsService.Loc(this, "TxtBackToPatientsList"), "Media/back.png",
                      new DelegateCommand(() => ApplicationContext.NavigateHome()));
            AddButton(LocalizedTechnicalTextsService.Loc(this, "TxtSave"), "Media/save.png", Save);
            SetView(new EditPatientView());
        }

        private Patient _patient;
        private int _birthDateDay;
        private int _birthDateMonth;
        private int _birthDateYear;
        private bool _birthDateEnabled;

        /// <summary>
        /// The form is bound before the derived constructor fills these, so each setter announces
        /// its change.
        /// </summary>
        public Patient Patient
        {
            get { return _patient; }
            set
            {
                _patient = value;
                OnPropertyChanged("Patient");
            }
        }

        public int BirthDateDay
        {
            get { return _birthDateDay; }
            set
            {
                _birthDateDay = value;
                OnPropertyChanged("BirthDateDay");
            }
        }

        public int BirthDateMonth
        {
            get { return _birthDateMonth; }
            set
            {
                _birthDateMonth = value;
                OnPropertyChanged("BirthDateMonth");
            }
        }

        public int BirthDateYear
        {
            get { return _birthDateYear; }
            set
            {
                _birthDateYear = value;
                OnPropertyChanged("BirthDateYear");
            }
        }

        public bool BirthDateEnabled
        {
            get { return _birthDateEnabled; }
            set
            {
                _birthDateEnabled = value;
                OnPropertyChanged("BirthDateEnabled");
            }
        }

        /// <summary>
        /// Stores the patient and goes back to the refreshed patient list; nothing is stored while
        /// the form has an invalid field.
        /// </summary>
        public ICommand Save
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        if (!((EditPatientView)View.Body).IsValid)
                            return;
                        // A valid PESEL fixes the birth date, whatever the combos show.
                        var peselBirthDate = new Commons.Helpers.PeselHelper(Patient.PESEL, Patient.Nationality).GetBirthDate();
                        if (peselBirthDate.HasValue)
                            Patient.BirthDate = peselBirthDate.Value;
                        ObjectFactory.GetInstance<IPatientRepository>().Save(Patient);
                        ApplicationContext.NavigateHome(true);
                    });
            }
        }
    }
}
