/*
 * Checks the readings repositories against a known download: a database one filled through import
 * sets and a memory one built straight from the list must give the same flag, date, summary and
 * load answers. A second test ties import sets to visits, withdraws one device's set through the
 * patient's cached repository, then deletes a visit and checks that its readings go with it.
 * DatabaseTest supplies the Factory and AddPatient used to store patients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Enums;
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Readings;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class ReadingsTests : DatabaseTest
    {
        /// <summary>
        /// A fixed start lets dates and the per-day summary be compared exactly; readings fall on
        /// this day and three days later.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 3, 1, 8, 0, 0);

        /// <summary>
        /// Builds a new list on each call, so every Save and repository gets its own Reading
        /// objects; each reading carries one mark.
        /// </summary>
        private static List<Reading> Download()
        {
            return new List<Reading>
                {
                    new Reading { Timestamp = Day, Value = 90, BeforeMeal = true, DeviceType = DeviceType.Onyx, DeviceUniqueIdentifier = "U1" },
                    new Reading { Timestamp = Day.AddHours(2), Value = 150.5m, AfterMeal = true, DeviceType = DeviceType.Onyx, DeviceUniqueIdentifier = "U1" },
                    new Reading { Timestamp = Day.AddDays(3), Value = 70, Fasting = true, DeviceType = DeviceType.ContourPlus, DeviceUniqueIdentifier = "U2" }
                };
        }

        /// <summary>
        /// The same download stored for a patient, or handed to the preview's memory repository.
        /// </summary>
        [Theory]
        [InlineData("database")]
        [InlineData("memory")]
        public void RepositoryAnswersFlagsDatesAndSummaryOfTheReadings(string kind)
        {
            // In memory mode the id stays Guid.Empty and is passed as is to every query.
            var id = Guid.Empty;
            IReadingsRepository repository = new MemoryReadingsRepository(Download());
            if (kind != "memory")
            {
                id = AddPatient("Jan", "Kowalski").Id;
                var sets = new ReadingsImportSetsRepository(Factory);
                sets.Save(new ReadingsImportSet { PatientId = id }, Download());
                // Another patient's logbook reading nine days later must stay out of the first
                // patient's answers: HasLogbook stays false and the latest date stays three days
                // on.
                sets.Save(new ReadingsImportSet { PatientId = AddPatient("Anna", "Nowak").Id }, new[] { new Reading { Timestamp = Day.AddDays(9), Logbook = true } });
                repository = new ReadingsRepository(Factory);
            }

            // Order: before meal, after meal, no mark, logbook, fasting, ContourLink, ContourTS,
            // Onyx; no reading lacks a mark and none comes from ContourLink or ContourTS.
            Assert.Equal(new[] { true, true, false, false, true, false, false, true },
                         new[] { repository.HasBeforeMeal(id), repository.HasAfterMeal(id), repository.HasNoMark(id), repository.HasLogbook(id),
                                 repository.HasFasting(id), repository.HasContourLink(id), repository.HasContourTS(id), repository.HasOnyx(id) });
            var flags = repository.GetFlagsAvailability(id);
            Assert.True(flags.HasContourPlus && flags.HasFasting && !flags.HasContourTs && !flags.HasLogbook);

            Assert.Equal(Day, repository.GetMinReadingDateByPatient(id));
            Assert.Equal(Day.AddDays(3), repository.GetMaxReadingDateByPatient(id));
            Assert.Equal(Day.AddHours(2), repository.GetMaxReadingDateByPatient(id, "U1"));
            // A device identifier with no readings gives DateTime.MinValue rather than null.
            Assert.Equal(DateTime.MinValue, repository.GetMinReadingDateByPatient(id, "U3"));
            // Readings are averaged per calendar day: (90 + 150.5) / 2 = 120.25 on the first day,
            // and the lone 70 three days later.
            Assert.Equal(new Dictionary<DateTime, decimal> { { Day.Date, 120.25m }, { Day.Date.AddDays(3), 70m } },
                         repository.GetReadingsSummaryByPatient(id));
            // A null visit list loads all of the patient's readings, here in timestamp order.
            Assert.Equal(new[] { 90m, 150.5m, 70m }, repository.Load(null, id).Select(r => r.Value));
        }

        [Fact]
        public void VisitsHoldTheirImportSetsAndReadings()
        {
            var id = AddPatient("Jan", "Kowalski").Id;
            var visits = new CommentsRepository(Factory);
            var sets = new ReadingsImportSetsRepository(Factory);
            var readings = new ReadingsRepository(Factory);
            PatientComment first = new PatientComment { Timestamp = Day }, second = new PatientComment { Timestamp = Day.AddDays(7) };
            visits.AddPatientComment(id, first);
            visits.AddPatientComment(id, second);
            // The first visit gets two sets, device A with the first two readings and device B
            // with the third; the second visit gets a single A reading of 110 a week later.
            sets.Save(new ReadingsImportSet { PatientId = id, VisitId = first.Id, DeviceSerialNumber = "A" }, Download().Take(2).ToList());
            sets.Save(new ReadingsImportSet { PatientId = id, VisitId = first.Id, DeviceSerialNumber = "B" }, Download().Skip(2).ToList());
            sets.Save(new ReadingsImportSet { PatientId = id, VisitId = second.Id, DeviceSerialNumber = "A" },
                      new[] { new Reading { Timestamp = Day.AddDays(7), Value = 110 } });

            Assert.Equal(new[] { first.Id, second.Id }, visits.FindVisits(id).Select(v => v.Id));
            Assert.Equal(second.Id, visits.GetPatientComments(id, new[] { second.Id }).Single().Id);
            Assert.Equal(new DateTime?[] { Day, Day.AddDays(7) }, new[] { visits.GetVisitsMinDate(id), visits.GetVisitsMaxDate(id) });

            Assert.Equal(new[] { "A", "B" }, sets.FindReadingsImportSets(first.Id).Select(s => s.DeviceSerialNumber));
            // Loading by the first visit gathers the readings of both its sets: 2 + 1 = 3.
            Assert.Equal(3, readings.Load(new[] { first.Id }, id).Count);
            Assert.Equal(Day.AddDays(3), readings.GetMaxReadingDateByVisit(new[] { first.Id }));
            Assert.Equal(Day.AddDays(7), readings.GetMinReadingDateByVisit(new[] { second.Id }));

            // Withdrawn through the patient's cached readings: gone from memory and database.
            var cached = new NetworkReadingsRepository(id, Factory);
            // Removes only set A of the first visit; set B and the second visit's set A stay.
            cached.RemoveReadingsByVisitAndDevice(first.Id, "A");
            Assert.Equal("B", sets.FindReadingsImportSets(first.Id).Single().DeviceSerialNumber);
            Assert.Equal(new[] { 70m, 110m }, readings.Load(null, id).Select(r => r.Value));
            Assert.Equal(new[] { 70m, 110m }, cached.Load(null, id).Select(r => r.Value));

            // Deleting a visit also drops its sets' readings, leaving just the 70.
            visits.Delete(second.Id);
            Assert.Null(visits.Get(second.Id));
            Assert.Equal(70m, readings.Load(null, id).Single().Value);
        }
    }
}
