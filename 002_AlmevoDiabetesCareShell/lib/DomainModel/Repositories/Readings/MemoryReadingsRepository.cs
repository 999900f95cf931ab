using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Readings
{
    /// <summary>
    /// Readings held in memory only, as downloaded from a meter; nothing is saved.
    /// </summary>
    public class MemoryReadingsRepository : ReadingsRepositoryBase
    {
        private readonly IList<Reading> _readings;

        public MemoryReadingsRepository(IList<Reading> readings)
        {
            _readings = readings;
        }

        protected override T Query<T>(Func<IQueryable<Reading>, T> query)
        {
            return query(_readings.AsQueryable());
        }

        /// <summary>
        /// The readings handed in are those of whichever patient is asked for, the quick
        /// preview's Guid.Empty too.
        /// </summary>
        protected override IQueryable<Reading> OfPatient(IQueryable<Reading> readings, Guid patientId)
        {
            return readings;
        }

        public override void RemoveReadingsByVisitAndDevice(Guid visitId, string deviceSerialNumber)
        {
            foreach (var reading in _readings.Where(r => r.VisitId == visitId && r.DeviceSerialNumber == deviceSerialNumber).ToList())
                _readings.Remove(reading);
        }
    }
}
