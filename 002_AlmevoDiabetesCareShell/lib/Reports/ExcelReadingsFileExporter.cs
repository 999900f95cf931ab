using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;

namespace Almevo.DiabetesCare.Reports
{
    public class ExcelReadingsFileExporter : IReadingsFileExporter
    {
        public void Export(IList<Reading> readings, string fileName)
        {
            throw new NotImplementedException();
        }
    }
}
