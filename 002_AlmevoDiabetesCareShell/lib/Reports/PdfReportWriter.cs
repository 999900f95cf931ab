/*
 * Draws a report as a PDF through PDFsharp. ReportDocument lays the report out and calls the
 * drawing methods here, and Write saves the file once the layout is done. Each NewPage disposes
 * the graphics of the page before and opens new graphics on a new page of the report's size, so a
 * drawing call before the first NewPage has no graphics to draw on. The static constructor
 * installs a font resolver that answers every family with the regular or bold Segoe WP face
 * embedded in the library.
 */
using Almevo.DiabetesCare.Reports.DomainModel.Enums;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.WPFonts;

namespace Almevo.DiabetesCare.Reports
{
    /// <summary>
    /// Writes a report to a PDF file with PDFsharp. The text is set in the Segoe WP faces that
    /// PDFsharp carries, so no font needs to be installed on any platform.
    /// </summary>
    public class PdfReportWriter : IReportCanvas
    {
        private readonly PdfDocument _document = new PdfDocument();
        private readonly XFont _regular = new XFont("Segoe WP", 9);
        private readonly XFont _bold = new XFont("Segoe WP", 9, XFontStyleEx.Bold);
        private XGraphics _graphics;

        /// <summary>
        /// Runs once, before the first writer is made. GlobalFontSettings.FontResolver is
        /// process-wide, so this resolver serves every PDFsharp document in the program.
        /// </summary>
        static PdfReportWriter()
        {
            GlobalFontSettings.FontResolver = new FontResolver();
        }

        public static void Write(ReportDto report, ReportType type, string fileName)
        {
            var writer = new PdfReportWriter();
            ReportDocument.Draw(report, type, writer);
            // The last page's graphics are released before saving. ReportDocument.Draw starts with
            // NewPage, so _graphics is set by now.
            writer._graphics.Dispose();
            writer._document.Save(fileName);
        }

        public void NewPage()
        {
            if (_graphics != null)
                _graphics.Dispose();
            var page = _document.AddPage();
            page.Width = XUnit.FromPoint(ReportDocument.PageWidth);
            page.Height = XUnit.FromPoint(ReportDocument.PageHeight);
            _graphics = XGraphics.FromPdfPage(page);
        }

        public void Text(string text, double x, double y, bool bold)
        {
            // Null text is drawn as empty text; with TopLeft, y is the top of the text rather than
            // its baseline.
            _graphics.DrawString(text ?? string.Empty, bold ? _bold : _regular, XBrushes.Black, x, y, XStringFormats.TopLeft);
        }

        public void Line(double x1, double y1, double x2, double y2, int color)
        {
            _graphics.DrawLine(new XPen(Color(color)), x1, y1, x2, y2);
        }

        public void Rectangle(double x, double y, double width, double height, int color)
        {
            _graphics.DrawRectangle(new XSolidBrush(Color(color)), x, y, width, height);
        }

        public void Pie(double x, double y, double size, double startAngle, double sweepAngle, int color)
        {
            _graphics.DrawPie(new XSolidBrush(Color(color)), x, y, size, size, startAngle, sweepAngle);
        }

        private static XColor Color(int color)
        {
            // Splits 0xRRGGBB into its three bytes; for example, 0xFFA500 gives 255, 165, 0.
            return XColor.FromArgb(color >> 16, (color >> 8) & 0xFF, color & 0xFF);
        }

        private class FontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                // The family and italic are ignored: each request gets one of the two faces,
                // chosen by weight.
                return new FontResolverInfo(isBold ? "SegoeWPBold" : "SegoeWP");
            }

            public byte[] GetFont(string faceName)
            {
                return faceName == "SegoeWPBold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
            }
        }
    }
}
