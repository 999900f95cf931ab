/*
 * Writes readings to an Excel workbook in the binary format that NPOI's HSSF classes write. It
 * makes one sheet, named with the localized readings text, with a header row and then one row per
 * reading as ReportRow.FileCells lays it out. The workbook is built in memory and written to the
 * file only at the end.
 */
using System.Collections.Generic;
using System.IO;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Globalization.MetricsLocalization;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Almevo.DiabetesCare.Reports
{
    public class ExcelReadingsFileExporter : IReadingsFileExporter
    {
        /// <summary>
        /// One sheet: a header row, then one row a reading, its value a number.
        /// </summary>
        public void Export(IList<Reading> readings, string fileName)
        {
            var glucose = new GlucoseUnit();
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet(LocalizedTechnicalTextsService.Loc("TxtReadings"));
            WriteRow(sheet.CreateRow(0), ReportRow.FileHeader);
            // Row 0 holds the header, so reading i goes to row i + 1.
            for (var i = 0; i < readings.Count; i++)
            {
                var row = sheet.CreateRow(i + 1);
                WriteRow(row, new ReportRow(readings[i], null).FileCells(glucose));
                // Cell 1 is written again as a number in the chosen unit, so the spreadsheet can
                // calculate with it; the other cells stay text.
                row.GetCell(1).SetCellValue((double)glucose.Show(readings[i].Value));
            }
            // File.Create replaces any file already at that name.
            using (var file = File.Create(fileName))
                workbook.Write(file);
        }

        private static void WriteRow(IRow row, string[] cells)
        {
            for (var i = 0; i < cells.Length; i++)
                row.CreateCell(i).SetCellValue(cells[i]);
        }
    }
}
