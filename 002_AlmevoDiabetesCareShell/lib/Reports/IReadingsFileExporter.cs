/*
 * Writes a list of readings to the named file.
 */
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;

namespace Almevo.DiabetesCare.Reports
{
    public interface IReadingsFileExporter
    {
        void Export(IList<Reading> readings, string fileName);
    }
}
