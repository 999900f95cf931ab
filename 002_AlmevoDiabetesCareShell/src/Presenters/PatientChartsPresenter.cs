/*
 * Draws three charts on the view's canvases: readings over the date range, readings overlaid by
 * time of day with the mean of each day interval, and bars counting readings below, within and
 * above the norms per interval. ReDraw first computes the shared vertical scale, then each chart
 * calls Begin, which picks the canvas every drawing helper writes to, so Begin must run before any
 * helper. The constructor redraws whenever the readings presenter's RawReadings changes. The
 * Readings, DayIntervals and Norms setters only store values, which take effect at the next
 * ReDraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Readings;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Globalization.MetricsLocalization;
using Almevo.DiabetesCare.Shell.Presenters.Enums;
using Almevo.DiabetesCare.Shell.Views;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Charts panel drawn from the readings, day intervals and norms it is given.
    /// </summary>
    internal class PatientChartsPresenter : AbstractPartialPresenter, IPatientChartsPresenter
    {
        // The plot area of each 600 x 300 canvas, leaving room for labels on the left and below.
        private const double Left = 40, Right = 590, Top = 10, Bottom = 275;

        // Below, within and above the norms, indexed by ReadingsStatistics.Compare + 1.
        private static readonly Brush[] PlaceBrushes = { Brushes.Red, Brushes.Green, Brushes.Orange };

        private readonly PatientChartsView _view = new PatientChartsView();
        private readonly GlucoseUnit _glucose = new GlucoseUnit();
        private readonly PatientReadingsPresenter _readingsPresenter;
        private IList<Reading> _readings;
        private IList<DayInterval> _dayIntervals;
        private ValuesNorm _norms;
        /// <summary>
        /// Top of the value axis, read by Y: 10% above the greater of the highest reading and the
        /// high norm.
        /// </summary>
        private double _maxValue;
        /// <summary>
        /// The canvas DrawLine, DrawLabel, Place and Plot add to; set by Begin.
        /// </summary>
        private Canvas _canvas;

        public PatientChartsPresenter(IApplicationContext applicationContext, IList<DayInterval> intervals, IList<Reading> readings, ValuesNorm norms, PatientReadingsPresenter readingsPresenter)
            : base(applicationContext)
        {
            _dayIntervals = intervals;
            _readings = readings;
            _norms = norms;
            _readingsPresenter = readingsPresenter;
            // The filter toggles change the readings without changing the range.
            System.ComponentModel.PropertyChangedEventManager.AddHandler(readingsPresenter, (sender, e) =>
                {
                    // Takes the filtered list, so the charts show the same readings as the list.
                    _readings = _readingsPresenter.RawReadings;
                    ReDraw();
                }, "RawReadings");
            SetView(_view);
            ReDraw();
        }

        public IList<Reading> Readings
        {
            set { _readings = value; }
        }

        public IList<DayInterval> DayIntervals
        {
            set { _dayIntervals = value; }
        }

        public ValuesNorm Norms
        {
            set { _norms = value; }
        }

        /// <summary>
        /// The view's tabs in the order of SelectedTab after All.
        /// </summary>
        public int SelectedTabIndex { get; set; }

        public SelectedTab SelectedTab
        {
            // SelectedTab index 0 is All, so tab index 0 maps to TimeChart and index 2 to
            // HypoHyperChart.
            get { return (SelectedTab)(SelectedTabIndex + 1); }
        }

        public void ReDraw()
        {
            // With a highest reading of 180 and High 140 the scale tops at 198. With no readings,
            // DefaultIfEmpty gives zero, so the high norm alone sets the scale.
            _maxValue = Math.Max((double)_readings.Select(r => r.Value).DefaultIfEmpty().Max(), _norms.High) * 1.1;
            DrawTimeChart();
            DrawDaysChart();
            DrawClustersChart();
        }

        private void DrawTimeChart()
        {
            Begin(_view.timeCanvas, true);
            var readings = _readings.OrderBy(r => r.Timestamp).ToList();
            // Returning after Begin still leaves a cleared canvas with its axes.
            if (readings.Count == 0)
                return;
            // The chosen date range, where its ends are open the days of the readings.
            var from = (_readingsPresenter.FromDate ?? readings[0].Timestamp).Date;
            // Both ends count: 1 to 3 January gives 3 days, so a reading at noon on the 3rd sits
            // at 2.5/3 of the width.
            var days = ((_readingsPresenter.ToDate ?? readings[readings.Count - 1].Timestamp).Date - from).Days + 1;
            Plot(readings, r => X((r.Timestamp - from).TotalDays / days));
            DrawLabel(from.ToShortDateString(), Left, Bottom);
            // The right edge is the day after the range end, where the x fraction reaches 1.
            DrawLabel(from.AddDays(days).ToShortDateString(), Right - 50, Bottom);
        }

        private void DrawDaysChart()
        {
            Begin(_view.daysCanvas, true);
            // One line per calendar day, so lines never join across midnight.
            foreach (var day in _readings.GroupBy(r => r.Timestamp.Date))
                Plot(day.OrderBy(r => r.Timestamp), r => X(r.Timestamp.TimeOfDay.TotalHours / 24));
            foreach (var interval in _dayIntervals)
            {
                // Interval bounds as a fraction of 24 hours: 06:00 gives 0.25, so x = 40 + 550 ×
                // 0.25 = 177.5.
                double from = X(interval.From.TotalHours / 24), to = X(interval.To.TotalHours / 24);
                DrawLine(from, Top, from, Bottom, Brushes.LightGray, 1);
                DrawLabel(interval.Name, from + 2, Top);
                DrawLabel(interval.From.ToString(@"hh\:mm"), from, Bottom);
                var mean = new ReadingsStatistics(InInterval(interval), _norms).Mean;
                // No mean bar is drawn when Mean is null.
                if (mean.HasValue)
                    DrawLine(from, Y((double)mean.Value), to, Y((double)mean.Value), Brushes.Black, 2);
            }
        }

        private void DrawClustersChart()
        {
            Begin(_view.clustersCanvas, false);
            var groups = _dayIntervals.Select(i => new ReadingsStatistics(InInterval(i), _norms)).ToList();
            // A floor of 1 keeps the heights finite when every count is zero; DefaultIfEmpty
            // covers a list with no intervals.
            var max = Math.Max(1, groups.SelectMany(s => new[] { s.Below, s.Within, s.Above }).DefaultIfEmpty().Max());
            // Four intervals give slots 137.5 wide. With none the division gives infinity, but the
            // loop below does not run.
            var slot = (Right - Left) / groups.Count;
            for (var i = 0; i < groups.Count; i++)
            {
                var counts = new[] { groups[i].Below, groups[i].Within, groups[i].Above };
                for (var j = 0; j < counts.Length; j++)
                {
                    // Bars start at 1/5, 2/5 and 3/5 of the slot, each 1/5 wide, leaving gaps
                    // between intervals.
                    var x = Left + slot * (i + (j + 1) / 5.0);
                    var height = (Bottom - Top) * counts[j] / max;
                    // Index j follows the order Below, Within, Above, matching PlaceBrushes.
                    Place(new Rectangle { Width = slot / 5, Height = height, Fill = PlaceBrushes[j] }, x, Bottom - height);
                    // The count sits 14 px above the bar's top.
                    DrawLabel(counts[j].ToString(), x, Bottom - height - 14);
                }
                DrawLabel(_dayIntervals[i].Name, Left + slot * (i + 0.2), Bottom);
            }
        }

        /// <summary>
        /// Clears the canvas and draws the time axis; a chart of values gets the value axis with
        /// the norm lines too.
        /// </summary>
        private void Begin(Canvas canvas, bool values)
        {
            // Every helper call after this draws on this canvas.
            _canvas = canvas;
            _canvas.Children.Clear();
            DrawLine(Left, Bottom, Right, Bottom, Brushes.Black, 1);
            if (!values)
                return;
            DrawLine(Left, Top, Left, Bottom, Brushes.Black, 1);
            // The top label shows the scale maximum, truncated to an int before conversion.
            DrawLabel(_glucose.Show((int)_maxValue).ToString(), 2, Top);
            foreach (var limit in new[] { _norms.Low, _norms.High })
            {
                DrawLine(Left, Y(limit), Right, Y(limit), Brushes.Blue, 1);
                // Shifted 7 px up so the label sits at the height of its line.
                DrawLabel(_glucose.Show(limit).ToString(), 2, Y(limit) - 7);
            }
        }

        /// <summary>
        /// A line through the readings in their order, with a dot for each in the colour of its
        /// place against the norms.
        /// </summary>
        private void Plot(IEnumerable<Reading> readings, Func<Reading, double> x)
        {
            var line = new Polyline { Stroke = Brushes.Gray, StrokeThickness = 0.5 };
            // Added before the dots, so the dots are drawn over the line.
            _canvas.Children.Add(line);
            foreach (var reading in readings)
            {
                var point = new Point(x(reading), Y((double)reading.Value));
                line.Points.Add(point);
                // Compare's result plus one indexes PlaceBrushes, so it must be -1, 0 or 1.
                Place(new Ellipse { Width = 5, Height = 5, Fill = PlaceBrushes[ReadingsStatistics.Compare(reading, _norms) + 1] }, point.X - 2.5, point.Y - 2.5);
            }
        }

        private IEnumerable<Reading> InInterval(DayInterval interval)
        {
            // Half-open: a reading exactly at To falls into the interval that starts there.
            return _readings.Where(r => r.Timestamp.TimeOfDay >= interval.From && r.Timestamp.TimeOfDay < interval.To);
        }

        private static double X(double fraction)
        {
            // A fraction of 0 to 1 maps to 40 to 590.
            return Left + (Right - Left) * fraction;
        }

        private double Y(double value)
        {
            // The axis is inverted: 0 is at Bottom (275) and _maxValue at Top (10). A value of 99
            // with a maximum of 198 gives 275 − 265 × 0.5 = 142.5.
            return Bottom - (Bottom - Top) * value / _maxValue;
        }

        private void DrawLine(double x1, double y1, double x2, double y2, Brush brush, double thickness)
        {
            _canvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = brush, StrokeThickness = thickness });
        }

        private void DrawLabel(string text, double x, double y)
        {
            Place(new TextBlock { Text = text, FontSize = 10 }, x, y);
        }

        private void Place(UIElement element, double x, double y)
        {
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
            _canvas.Children.Add(element);
        }
    }
}
