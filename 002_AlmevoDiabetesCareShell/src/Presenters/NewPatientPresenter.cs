/*
 * Starts a patient edit session on a blank patient stamped with the current local time and UTC
 * offset, with the birth date editable.
 */
using System;
using System.Diagnostics.Contracts;
using Almevo.DiabetesCare.DomainModel;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.Globalization;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    internal class NewPatientPresenter : AbstractEditPatientPresenter
    {
        public NewPatientPresenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
            Patient = new Patient{
                CreatedAt = DateTime.Now,
                CreatedAtUtcOffset = GlobalizationService.UtcOffset};
            // Birth date starts at DateTime.MinValue, the earliest representable date, rather than
            // a real date.
            Patient.BirthDate = DateTime.MinValue;
            BirthDateEnabled = true;
        }
    }
}
