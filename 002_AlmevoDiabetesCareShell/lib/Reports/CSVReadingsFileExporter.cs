/*
 * Writes readings to a UTF-8 text file, one line per row with the cells joined by the separator
 * given at construction. A header line comes first, then each reading as ReportRow.FileCells lays
 * it out. Glucose values are written in the unit that was chosen when Export started.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Globalization.MetricsLocalization;

namespace Almevo.DiabetesCare.Reports
{
    public class CSVReadingsFileExporter : IReadingsFileExporter
    {
        private readonly string _separator;

        public CSVReadingsFileExporter(string separator)
        {
            _separator = separator;
        }

        /// <summary>
        /// A header line, then one line a reading.
        /// </summary>
        public void Export(IList<Reading> readings, string fileName)
        {
            // Made once per export, so every line uses the same unit even if the setting changes
            // meanwhile.
            var glucose = new GlucoseUnit();
            File.WriteAllLines(fileName, new[] { ReportRow.FileHeader }
                                             .Concat(readings.Select(r => new ReportRow(r, null).FileCells(glucose)))
                                             .Select(cells => string.Join(_separator, cells)), Encoding.UTF8);
        }
    }
}
