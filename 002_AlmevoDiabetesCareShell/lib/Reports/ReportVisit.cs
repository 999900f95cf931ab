using System;
using System.Collections.Generic;

namespace Almevo.DiabetesCare.Reports
{
    /// <summary>
    /// A visit in a visits report; Rows is null when the report leaves the readings out.
    /// </summary>
    public class ReportVisit
    {
        public DateTime Timestamp { get; set; }
        public string Text { get; set; }
        public IList<ReportRow> Rows { get; set; }
    }
}
