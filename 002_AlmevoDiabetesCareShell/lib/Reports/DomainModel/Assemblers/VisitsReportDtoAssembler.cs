/*
 * Builds the data of a visits report from the patient's comments, each comment standing for one
 * visit. The range is compared by calendar day at both ends, and the visits are listed in time
 * order. When readings are given, each visit gets as report rows those readings whose VisitId is
 * the comment's Id, also in time order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Entities;

namespace Almevo.DiabetesCare.Reports.DomainModel.Assemblers
{
    public static class VisitsReportDtoAssembler
    {
        public static ReportDto Translate(IList<PatientComment> comments, Patient patient, DateTime? from, DateTime? to)
        {
            // Without readings the visits get null Rows; ReportDocument reads Rows only for a
            // CommentsReadings report.
            return Translate(comments, patient, from, to, null, null);
        }

        /// <summary>
        /// The visits of the range's days, each with the readings that came with it when readings
        /// are given.
        /// </summary>
        public static ReportDto Translate(IList<PatientComment> comments, Patient patient, DateTime? from, DateTime? to,
            IList<Reading> readings, IList<DayInterval> intervals)
        {
            // Ends are compared by day, so a to of day 5 at 00:00 still keeps a visit on day 5 at
            // 18:30. A null end leaves that side open.
            var visits = comments.Where(c => (from == null || c.Timestamp.Date >= from.Value.Date) && (to == null || c.Timestamp.Date <= to.Value.Date))
                                 .OrderBy(c => c.Timestamp)
                                 .Select(c => new ReportVisit
                                     {
                                         Timestamp = c.Timestamp,
                                         Text = c.Text,
                                         Rows = readings == null ? null : readings.Where(r => r.VisitId == c.Id).OrderBy(r => r.Timestamp)
                                                                                  .Select(r => new ReportRow(r, intervals)).ToList()
                                     })
                                 .ToList();
            // An open end takes the first or last listed visit's time, or stays null when no visit
            // falls in the range.
            return new ReportDto
                {
                    Patient = patient,
                    From = from ?? visits.Select(v => (DateTime?)v.Timestamp).FirstOrDefault(),
                    To = to ?? visits.Select(v => (DateTime?)v.Timestamp).LastOrDefault(),
                    Intervals = intervals,
                    Visits = visits
                };
        }
    }
}
