using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;

namespace Almevo.DiabetesCare.Reports
{
    public class CSVReadingsFileExporter : IReadingsFileExporter
    {
        private readonly string _separator;

        public CSVReadingsFileExporter(string separator)
        {
            _separator = separator;
        }

        public void Export(IList<Reading> readings, string fileName)
        {
            throw new NotImplementedException();
        }
    }
}
