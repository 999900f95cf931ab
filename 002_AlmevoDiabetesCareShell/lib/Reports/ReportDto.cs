using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Reports.DomainModel.Enums;

namespace Almevo.DiabetesCare.Reports
{
    /// <summary>
    /// The data of one report, ready to be laid out: a readings report fills the rows, their
    /// statistics and chart, a visits report the visits.
    /// </summary>
    public class ReportDto
    {
        public Patient Patient { get; set; }

        /// <summary>
        /// The range asked for; an open end is the first or last day the report holds.
        /// </summary>
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }

        public IList<ReportRow> Rows { get; set; }
        public ReadingsStatistics Statistics { get; set; }
        public ValuesNorm Norms { get; set; }
        public IList<DayInterval> Intervals { get; set; }
        public MainChartType MainChart { get; set; }

        public IList<ReportVisit> Visits { get; set; }
    }
}
