/*
 * Lays a report out on A4-sized pages and draws it through an IReportCanvas, so the same layout
 * can go to the PDF writer or to another canvas. A single cursor, _y, runs down the current page.
 * Each drawing step first asks Room for the height it needs, which starts a new page at Top when
 * that height would pass Bottom, and then moves the cursor down. Draw writes the header and then
 * either the visits or the statistics, charts and readings table, according to the report type.
 * Glucose values are shown in the unit that was chosen when the document was made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Readings;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Globalization.MetricsLocalization;
using Almevo.DiabetesCare.Reports.DomainModel.Enums;

namespace Almevo.DiabetesCare.Reports
{
    /// <summary>
    /// Lays a report out on A4 pages, the same for the PDF file and the printer: the patient and
    /// the range, then for a readings report the summary, for Column and Pie the shares below,
    /// within and above the norms and the main chart, and the readings; for a visits report each
    /// visit, with its readings in CommentsReadings.
    /// </summary>
    public class ReportDocument
    {
        /// <summary>
        /// A4 in points; the canvas makes its pages this size.
        /// </summary>
        public const double PageWidth = 595, PageHeight = 842;
        /// <summary>
        /// Margins and heights in points; nothing is drawn to start below Bottom, which leaves 42
        /// points at the foot of the page.
        /// </summary>
        private const double Left = 40, Right = 555, Top = 40, Bottom = 800, LineHeight = 14, ChartHeight = 150;

        // Below, within and above the norms, indexed by Place + 1, as in the charts panel.
        private static readonly int[] PlaceColors = { 0xFF0000, 0x008000, 0xFFA500 };
        /// <summary>
        /// Indexed like PlaceColors, by Place + 1.
        /// </summary>
        private static readonly string[] PlaceTexts = { "TxtBelowNorm", "TxtWithinNorm", "TxtAboveNorm" };
        /// <summary>
        /// Indexed by (int)MainChartType, so its order must follow that enum.
        /// </summary>
        private static readonly string[] ChartTexts = { "TxtTimeChart", "TxtDaysChart", "TxtHypoHyperChart" };
        /// <summary>
        /// Left offsets of the five table columns, counted from Left.
        /// </summary>
        private static readonly double[] Columns = { 0, 90, 165, 240, 390 };

        private readonly IReportCanvas _canvas;
        /// <summary>
        /// Made once with the document, so all of its values and unit texts use one unit.
        /// </summary>
        private readonly GlucoseUnit _glucose = new GlucoseUnit();
        /// <summary>
        /// The top of the next thing to draw on the current page.
        /// </summary>
        private double _y;

        private ReportDocument(IReportCanvas canvas)
        {
            _canvas = canvas;
        }

        public static void Draw(ReportDto report, ReportType type, IReportCanvas canvas)
        {
            new ReportDocument(canvas).Draw(report, type);
        }

        private void Draw(ReportDto report, ReportType type)
        {
            // The canvas gets its first page here; every drawing call needs one.
            NewPage();
            // Comments and CommentsReadings are visits reports; Economic, Column and Pie are
            // readings reports.
            var visits = type == ReportType.Comments || type == ReportType.CommentsReadings;
            var patient = report.Patient;
            Write(Loc(visits ? "TxtVisitsTab" : "TxtReadings"), true);
            // Empty name parts are left out, so no double spaces appear between the parts that
            // remain.
            Write(string.Join(" ", new[] { patient.FirstName, patient.MiddleName, patient.LastName }.Where(n => !string.IsNullOrEmpty(n))), true);
            Write(Loc("TxtPesel") + ": " + patient.PESEL + "   " + Loc("TxtBirthDate") + ": " + patient.BirthDate.ToShortDateString());
            Write(Loc("TxtDateFrom") + " " + Date(report.From) + "   " + Loc("TxtDateTo") + " " + Date(report.To));
            // A blank line between the header and the body.
            _y += LineHeight;
            if (visits)
            {
                foreach (var visit in report.Visits)
                {
                    Write(visit.Timestamp.ToString("g"), true);
                    foreach (var line in Wrap(visit.Text))
                        Write(line);
                    // Only CommentsReadings reads Rows, which are null when the visits report was
                    // built without readings.
                    if (type == ReportType.CommentsReadings)
                        Table(visit.Rows);
                    _y += LineHeight;
                }
                // A visits report has no statistics or charts, so drawing ends here.
                return;
            }
            var statistics = report.Statistics;
            Write(Loc("TxtReadingsCount") + ": " + statistics.Count);
            // The mean is shown in the chosen unit, or as a dash when it has no value.
            Write(Loc("TxtMean") + ": " + (statistics.Mean.HasValue ? _glucose.Show(statistics.Mean.Value) + " " + _glucose.Text : "-"));
            var shares = new[] { statistics.BelowShare, statistics.WithinShare, statistics.AboveShare };
            var counts = new[] { statistics.Below, statistics.Within, statistics.Above };
            for (var i = 0; i < shares.Length; i++)
                Write(Loc(PlaceTexts[i]) + ": " + counts[i] + " (" + shares[i].ToString("P0") + ")");
            _y += LineHeight;
            // Economic is the readings report without charts.
            if (type != ReportType.Economic)
            {
                // Pie draws a circle; Column, the only other type left here, draws columns.
                Shares(shares.Select(s => (double)s).ToArray(), type == ReportType.Pie);
                MainChart(report);
            }
            Table(report.Rows);
        }

        /// <summary>
        /// Draws the three shares, taken as fractions of 1, as columns or pie slices in PlaceColors
        /// order, with a legend to their right. The whole chart is kept on one page.
        /// </summary>
        private void Shares(double[] shares, bool pie)
        {
            Room(ChartHeight);
            // Slices start at twelve o'clock, since the canvas counts its angles from three
            // o'clock.
            double angle = -90;
            for (var i = 0; i < shares.Length; i++)
            {
                // Columns are 30 points wide and 40 apart, and grow up from the chart's foot; a
                // share of 0.5 gives a column 75 points tall that starts at _y + 75. A zero share
                // draws no slice.
                if (!pie)
                    _canvas.Rectangle(Left + 40 * i, _y + ChartHeight * (1 - shares[i]), 30, ChartHeight * shares[i], PlaceColors[i]);
                else if (shares[i] > 0)
                    _canvas.Pie(Left, _y, ChartHeight, angle, shares[i] * 360, PlaceColors[i]);
                angle += shares[i] * 360;
                // Legend: one coloured square and one line of text per place, stacked a line
                // apart.
                _canvas.Rectangle(Left + 200, _y + LineHeight * i + 3, 8, 8, PlaceColors[i]);
                _canvas.Text(Loc(PlaceTexts[i]) + " " + shares[i].ToString("P0"), Left + 212, _y + LineHeight * i, false);
            }
            // The cursor moves past the chart and one blank line.
            _y += ChartHeight + LineHeight;
        }

        /// <summary>
        /// The chart shown on the patient screen: the readings over the range or over the hours
        /// of the day against the norms, or per part of the day the readings below, within and
        /// above them.
        /// </summary>
        private void MainChart(ReportDto report)
        {
            // Room for the title, the chart and the labels under its axis, so they all stay on one
            // page.
            Room(ChartHeight + 3 * LineHeight);
            Write(Loc(ChartTexts[(int)report.MainChart]), true);
            // bottom is the horizontal axis; the chart rises ChartHeight points above it.
            double bottom = _y + ChartHeight, width = Right - Left;
            _canvas.Line(Left, bottom, Right, bottom, 0);
            if (report.MainChart == MainChartType.ClustersChart)
            {
                // ClustersChart: for each interval, three bars side by side for below, within and
                // above, scaled so the largest count fills the height.
                var slot = width / report.Intervals.Count;
                var groups = report.Intervals.Select(i => report.Rows.Where(r => r.Interval == i.Name).ToList()).ToList();
                // max is the largest count of one place in one interval, and at least 1, so a
                // report without rows still divides by 1.
                var max = Math.Max(1, groups.SelectMany(g => g.GroupBy(r => r.Place).Select(p => p.Count())).DefaultIfEmpty().Max());
                for (var i = 0; i < groups.Count; i++)
                {
                    for (var place = -1; place <= 1; place++)
                    {
                        // For example, 3 readings of a place with max 6 give a bar 75 points tall.
                        var height = ChartHeight * groups[i].Count(r => r.Place == place) / max;
                        // The bars for places -1, 0 and 1 start at 1/5, 2/5 and 3/5 of the slot,
                        // each a fifth of the slot wide.
                        _canvas.Rectangle(Left + slot * (i + (place + 2) / 5.0), bottom - height, slot / 5, height, PlaceColors[place + 1]);
                    }
                    // The interval's name starts under the first bar, just below the axis.
                    _canvas.Text(report.Intervals[i].Name, Left + slot * (i + 0.2), bottom, false);
                }
            }
            else
            {
                // The scale runs to 10 percent above the higher of the highest reading and the
                // high norm, so both fit; for example, 250 and 180 give 275.
                var max = (double)Math.Max(report.Rows.Select(r => r.Value).DefaultIfEmpty().Max(), report.Norms.High) * 1.1;
                _canvas.Line(Left, bottom - ChartHeight, Left, bottom, 0);
                // The label at the top of the axis is that scale cut to whole mg/dL and shown in
                // the chosen unit.
                _canvas.Text(_glucose.Show((int)max).ToString(), Left - 25, bottom - ChartHeight, false);
                // Blue lines mark the low and high norms at their heights on the scale.
                foreach (var limit in new[] { report.Norms.Low, report.Norms.High })
                    _canvas.Line(Left, bottom - ChartHeight * limit / max, Right, bottom - ChartHeight * limit / max, 0x0000FF);
                var days = report.MainChart == MainChartType.DaysChart;
                // The time axis runs from the start of From's day to the end of To's day, so span
                // is in whole days; From on day 1 and To on day 3 give 3.
                var from = report.From.GetValueOrDefault().Date;
                var span = (report.To.GetValueOrDefault().Date.AddDays(1) - from).TotalDays;
                foreach (var row in report.Rows)
                {
                    // x is a fraction of the width. In DaysChart it is the time of day, so 12:00
                    // gives 0.5; otherwise it is the time since the axis start divided by span.
                    var x = days ? row.Timestamp.TimeOfDay.TotalDays : (row.Timestamp - from).TotalDays / span;
                    // A 3 by 3 point mark centred on the reading and coloured by its place.
                    _canvas.Rectangle(Left + width * x - 1.5, bottom - ChartHeight * (double)row.Value / max - 1.5, 3, 3, PlaceColors[row.Place + 1]);
                }
                // DaysChart labels each interval where it starts; the time chart labels only the
                // two ends of the range.
                if (days)
                    foreach (var interval in report.Intervals)
                        _canvas.Text(interval.Name, Left + width * interval.From.TotalDays, bottom, false);
                else
                {
                    _canvas.Text(Date(report.From), Left, bottom, false);
                    _canvas.Text(Date(report.To), Right - 50, bottom, false);
                }
            }
            // The cursor moves below the axis labels and one blank line.
            _y = bottom + 2 * LineHeight;
        }

        /// <summary>
        /// Writes a bold header row whose unit texts follow the chosen unit, then one line per row.
        /// Each line checks Room on its own, so a table can run over pages without its header
        /// repeating.
        /// </summary>
        private void Table(IList<ReportRow> rows)
        {
            // Label puts the chosen unit in place of mg/dL in each header text that names it.
            Row(new[] { "TxtDateTime", "TxtDayInterval", "TxtGlucoseValue", "TxtMarks", "TxtMeter" }.Select(_glucose.Label).ToArray(), true);
            foreach (var row in rows)
                Row(new[] { row.Timestamp.ToString("g"), row.Interval, _glucose.Show(row.Value).ToString(), row.Marks, row.Meter }, false);
        }

        /// <summary>
        /// Draws the cells on one line at the Columns offsets, on a new page first if the line
        /// would pass Bottom.
        /// </summary>
        private void Row(string[] cells, bool bold)
        {
            Room(LineHeight);
            for (var i = 0; i < cells.Length; i++)
                _canvas.Text(cells[i], Left + Columns[i], _y, bold);
            _y += LineHeight;
        }

        private void Write(string text, bool bold = false)
        {
            Room(LineHeight);
            _canvas.Text(text, Left, _y, bold);
            _y += LineHeight;
        }

        /// <summary>
        /// Starts a new page when the height asked for does not fit on this one.
        /// </summary>
        private void Room(double height)
        {
            // For example, with _y at 790 a 14-point line would end at 804, past 800, so it goes
            // to a new page.
            if (_y + height > Bottom)
                NewPage();
        }

        private void NewPage()
        {
            _canvas.NewPage();
            _y = Top;
        }

        /// <summary>
        /// The lines of a text, broken between words to fit the page.
        /// </summary>
        private static IEnumerable<string> Wrap(string text)
        {
            // Each line of the text is wrapped on its own, and a trailing \r is trimmed so Windows
            // line ends leave no stray character.
            foreach (var paragraph in (text ?? string.Empty).Split('\n'))
            {
                var line = string.Empty;
                foreach (var word in paragraph.TrimEnd('\r').Split(' '))
                {
                    // The line breaks before a word when the line's length plus the word's would
                    // pass 110 characters; a single longer word stays whole on a line of its own.
                    if (line.Length > 0 && line.Length + word.Length > 110)
                    {
                        yield return line;
                        line = string.Empty;
                    }
                    line += (line.Length > 0 ? " " : string.Empty) + word;
                }
                // An empty paragraph still yields an empty line, so the text keeps its blank
                // lines.
                yield return line;
            }
        }

        private static string Date(DateTime? date)
        {
            // An open end of the range is shown as a dash.
            return date.HasValue ? date.Value.ToShortDateString() : "-";
        }

        private static string Loc(string key)
        {
            return LocalizedTechnicalTextsService.Loc(key);
        }
    }
}
