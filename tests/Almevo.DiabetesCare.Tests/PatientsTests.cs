/*
 * Checks the patient list's search and a patient's whole life in the database. Search splits the
 * filter into words, and a patient is kept only when every word matches one of their fields,
 * without regard to case, including Polish letters. Norms fall back from the patient's own to the
 * stored defaults, kept under Guid.Empty, and then to built-in targets. Deleting a patient also
 * removes their visits and readings.
 */
using System;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.DomainModel.Repositories.Readings;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class PatientsTests : DatabaseTest
    {
        [Fact]
        public void PatientListKeepsPatientsMatchingEveryWord()
        {
            // Only Jan has a PESEL, so a number in the filter can match only him.
            AddPatient("Jan", "Kowalski", "Łódź", "44051401359");
            AddPatient("Anna", "Kowalska");
            AddPatient("Piotr", "Nowak", "łódź");

            var query = new PatientSummaryQuery();
            Assert.Equal(3, query.GetPatients("").Count());
            // "ŁÓDŹ" matches both "Łódź" and "łódź", and the list comes back in the order
            // Kowalski, Nowak.
            Assert.Equal(new[] { "Kowalski", "Nowak" }, query.GetPatients("ŁÓDŹ").Select(p => p.LastName));
            // Extra spaces are ignored. KOWAL matches Kowalski and Kowalska, but only Kowalski
            // also matches łódź.
            Assert.Equal("Kowalski", query.GetPatients(" KOWAL  łódź ").Single().LastName);
            // A leading part of the PESEL is enough to match.
            Assert.Equal("Jan", query.GetPatients("4405140").Single().FirstName);
        }

        [Fact]
        public void PatientIsSavedReadAndDeletedWithItsNormsVisitsAndReadings()
        {
            var patients = new PatientRepository(Factory);
            var norms = new NormRepository(Factory);
            var patient = AddPatient("Jan", "Kowalski");
            patient.City = "Kraków";
            patients.Save(patient);
            var stored = patients.Get(patient.Id);
            Assert.Equal(new object[] { "Kowalski", "Kraków", new DateTime(1970, 1, 2), TimeSpan.FromHours(2) },
                         new object[] { stored.LastName, stored.City, stored.BirthDate, stored.CreatedAtUtcOffset });

            // No norms of its own: the built-in targets, then the stored defaults, under its id.
            Assert.Equal(130, norms.GetNorm(patient.Id).PreMealHigh);
            // A norm saved under Guid.Empty becomes the default for every patient without a norm
            // of their own.
            norms.Save(new ValuesNorm { PatientId = Guid.Empty, High = 200 });
            var norm = norms.GetNorm(patient.Id);
            // The default comes back under the patient's id. Saving it therefore stores a norm of
            // the patient's own and leaves the default at 200, as the check after DeleteNorm
            // shows.
            Assert.Equal(patient.Id, norm.PatientId);
            norm.High = 150;
            norms.Save(norm);
            Assert.Equal(150, norms.GetNorm(patient.Id).High);
            norms.DeleteNorm(patient.Id);
            Assert.Equal(200, norms.GetNorm(patient.Id).High);

            new CommentsRepository(Factory).AddPatientComment(patient.Id, new PatientComment { Timestamp = DateTime.Now });
            new ReadingsImportSetsRepository(Factory).Save(new ReadingsImportSet { PatientId = patient.Id }, new[] { new Reading() });
            // Deleting the patient also removes the visit and the reading saved with the import
            // set, which both checks below confirm.
            patients.Delete(patient.Id);
            Assert.Null(patients.Get(patient.Id));
            Assert.Empty(new CommentsRepository(Factory).FindVisits(patient.Id));
            Assert.Empty(new ReadingsRepository(Factory).Load(null, patient.Id));
        }
    }
}
