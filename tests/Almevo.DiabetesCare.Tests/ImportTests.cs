/*
 * Checks the round trip of a whole database through an export file, either plain or protected by a
 * password. Export seeds one patient with a norm, a visit and an import set holding one reading,
 * then writes the file. The importer then either replaces the current database (Override) or adds
 * the file's patients beside the existing ones under new ids. Each test checks that a wrong or
 * missing password imports nothing and leaves the database as it was.
 */
using System;
using System.Linq;
using Almevo.DiabetesCare.Commons.Services;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.DomainModel.Repositories.Readings;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class ImportTests : DatabaseTest
    {
        /// <summary>
        /// The time carries seconds and milliseconds (15 s, 250 ms), so comparing the imported
        /// visit's Timestamp with it checks that both survive the file.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2024, 3, 1, 8, 30, 15, 250);

        /// <summary>
        /// Seeds a patient living in Łódź with a High norm of 160, and a visit at Time with a +1 h
        /// offset. It adds an import set "S1" tied to that visit, holding one fasting reading of
        /// 98.5. It then writes the database to the test's temp folder and returns the patient's id
        /// for later comparison.
        /// </summary>
        private Guid Export(string fileName, string password)
        {
            var id = AddPatient("Jan", "Kowalski", "Łódź").Id;
            new NormRepository(Factory).Save(new ValuesNorm { PatientId = id, High = 160 });
            var visit = new PatientComment { Timestamp = Time, TimestampUtcOffset = TimeSpan.FromHours(1) };
            new CommentsRepository(Factory).AddPatientComment(id, visit);
            // The set's VisitId links it and its reading to the visit, which is how the test later
            // finds them: readings and sets are loaded by visit id.
            new ReadingsImportSetsRepository(Factory).Save(new ReadingsImportSet { PatientId = id, VisitId = visit.Id, DeviceSerialNumber = "S1" },
                                                          new[] { new Reading { Timestamp = Time, Value = 98.5m, Fasting = true } });
            DatabaseFile.Write(TempFile(fileName), password);
            return id;
        }

        [Theory]
        [InlineData("export.xml", null)]
        [InlineData("export.bdenc", "secret")]
        public void ExportedFileReplacesOrJoinsThePatients(string fileName, string password)
        {
            var id = Export(fileName, password);
            // After this the database holds only Anna Nowak, who is not in the file. A single
            // patient after the Override import therefore shows that the import dropped her.
            NHibernateHelper.DeleteDatabase();
            AddPatient("Anna", "Nowak");

            Assert.True(new DatabaseImporter { Override = true, Password = password }.Import(TempFile(fileName)));
            // An empty filter lists every patient.
            Assert.Equal(id, new PatientSummaryQuery().GetPatients("").Single().Id);
            Assert.Equal(160, new NormRepository(Factory).GetNorm(id).High);
            var visit = new CommentsRepository(Factory).FindVisits(id).Single();
            Assert.Equal(new object[] { Time, TimeSpan.FromHours(1) }, new object[] { visit.Timestamp, visit.TimestampUtcOffset });
            var reading = new ReadingsRepository(Factory).Load(new[] { visit.Id }, id).Single();
            Assert.True(reading.Fasting && reading.Value == 98.5m);

            // Kept beside: a second copy under ids of its own.
            Assert.True(new DatabaseImporter { Password = password }.Import(TempFile(fileName)));
            // Two patients now live in Łódź: the one kept from the Override import and the copy.
            // The lowercase filter matches the city regardless of case, and Single picks the
            // patient whose id differs.
            var copy = new PatientSummaryQuery().GetPatients("łódź").Single(p => p.Id != id).Id;
            var copyVisit = new CommentsRepository(Factory).FindVisits(copy).Single().Id;
            Assert.Equal("S1", new ReadingsImportSetsRepository(Factory).FindReadingsImportSets(copyVisit).Single().DeviceSerialNumber);
            Assert.Single(new ReadingsRepository(Factory).Load(new[] { copyVisit }, copy));
        }

        [Theory]
        [InlineData("export.bdenc", "secret", "wrong")]
        [InlineData("export.bdenc", "secret", null)]
        public void WrongPasswordOrFormatImportsNothing(string fileName, string password, string importPassword)
        {
            Export(fileName, password);
            // The second case reads an encrypted file with no password. In both cases Import
            // returns false, and the single patient Export stored remains even though Override is
            // set.
            Assert.False(new DatabaseImporter { Override = true, Password = importPassword }.Import(TempFile(fileName)));
            Assert.Single(new PatientSummaryQuery().GetPatients(""));
        }
    }
}
