/*
 * Keeps an in-memory copy of one patient's readings, loaded when it is built, and answers queries
 * from that copy; removals go to both the database and the copy.
 */
using System;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Readings
{
    /// <summary>
    /// One patient's readings, loaded once from the shared database.
    /// </summary>
    public class NetworkReadingsRepository : MemoryReadingsRepository
    {
        private readonly INHibernateFactory _factory;

        public NetworkReadingsRepository(Guid patientId, INHibernateFactory factory)
            : base(new ReadingsRepository(factory).Load(null, patientId))
        {
            _factory = factory;
        }

        public override void RemoveReadingsByVisitAndDevice(Guid visitId, string deviceSerialNumber)
        {
            // The database is changed first, so the copy is only changed once that delete has
            // committed without throwing.
            new ReadingsRepository(_factory).RemoveReadingsByVisitAndDevice(visitId, deviceSerialNumber);
            base.RemoveReadingsByVisitAndDevice(visitId, deviceSerialNumber);
        }
    }
}
