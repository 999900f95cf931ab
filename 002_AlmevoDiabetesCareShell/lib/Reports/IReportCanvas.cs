namespace Almevo.DiabetesCare.Reports
{
    /// <summary>
    /// What ReportDocument draws on: pages of ReportDocument.PageWidth by PageHeight points,
    /// positions from the page's top left corner, colours as 0xRRGGBB.
    /// </summary>
    public interface IReportCanvas
    {
        void NewPage();
        void Text(string text, double x, double y, bool bold);
        void Line(double x1, double y1, double x2, double y2, int color);
        void Rectangle(double x, double y, double width, double height, int color);

        /// <summary>
        /// A slice of the circle in the square at x, y; angles in degrees, clockwise from three o'clock.
        /// </summary>
        void Pie(double x, double y, double size, double startAngle, double sweepAngle, int color);
    }
}
