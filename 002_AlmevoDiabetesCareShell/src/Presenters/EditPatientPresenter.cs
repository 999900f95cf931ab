/*
 * Loads an existing patient by id through the container-resolved patient repository and copies the
 * birth date's day, month and year into the base presenter's fields. Birth date editing stays
 * enabled unless the stored PESEL is present and valid for the patient's nationality.
 */
using System;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.ShellLogic.Presenters;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    class EditPatientPresenter : AbstractEditPatientPresenter
    {
        public EditPatientPresenter(IApplicationContext applicationContext, Guid patientId) : base(applicationContext)
        {
            _patientId = patientId;
            Patient = ObjectFactory.GetInstance<IPatientRepository>().Get(patientId);

            BirthDateDay = Patient.BirthDate.Day;
            BirthDateMonth = Patient.BirthDate.Month;
            BirthDateYear = Patient.BirthDate.Year;

            // An empty PESEL skips validation entirely, so editing is enabled.
            if (string.IsNullOrEmpty(Patient.PESEL) ||
                !new Commons.Helpers.PeselHelper(Patient.PESEL, Patient.Nationality).IsValid())
                BirthDateEnabled = true;
            else
            {
                BirthDateEnabled = false;
            }
        }
    }
}
