/*
 * Builds the data of a readings report from readings already limited to the range. The rows come
 * in time order, each marked below, within or above the norms, and carry the statistics, norms,
 * intervals and chart type with them. An open end of the range takes the time of the first or last
 * reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Reports.DomainModel.Enums;

namespace Almevo.DiabetesCare.Reports.DomainModel.Assemblers
{
    public static class ReportDtoAssembler
    {
        /// <summary>
        /// The readings report of the readings given, which are those of the range already.
        /// </summary>
        public static ReportDto Translate(IList<Reading> readings, IList<DayInterval> intervals, Patient patient, ValuesNorm norms,
            DateTime? from, DateTime? to, MainChartType mainChart)
        {
            // Sorted once so the rows, the statistics and the range ends all see the readings in
            // time order; the caller's list is left as it is.
            var ordered = readings.OrderBy(r => r.Timestamp).ToList();
            // With from null and readings at 8:00 and 20:00, From becomes 8:00. With no readings,
            // an open end stays null.
            return new ReportDto
                {
                    Patient = patient,
                    From = from ?? ordered.Select(r => (DateTime?)r.Timestamp).FirstOrDefault(),
                    To = to ?? ordered.Select(r => (DateTime?)r.Timestamp).LastOrDefault(),
                    Rows = ordered.Select(r => new ReportRow(r, intervals) { Place = ReadingsStatistics.Compare(r, norms) }).ToList(),
                    Statistics = new ReadingsStatistics(ordered, norms),
                    Norms = norms,
                    Intervals = intervals,
                    MainChart = mainChart
                };
        }
    }
}
