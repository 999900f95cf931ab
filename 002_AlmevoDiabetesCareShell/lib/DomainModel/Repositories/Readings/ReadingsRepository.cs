/*
 * Answers the base class's reading queries against the database with one session per query, and
 * deletes a device's readings from a visit.
 */
using System;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using NHibernate.Linq;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Readings
{
    public class ReadingsRepository : ReadingsRepositoryBase
    {
        private readonly INHibernateFactory _factory;

        public ReadingsRepository(INHibernateFactory factory)
        {
            _factory = factory;
        }

        protected override T Query<T>(Func<IQueryable<Reading>, T> query)
        {
            // The query must produce its final result before the session closes; every query in
            // the base class ends in ToList or an aggregate for this reason.
            using (var session = _factory.OpenSession())
                return query(session.Query<Reading>());
        }

        /// <summary>
        /// The device's import sets of that visit go with its readings.
        /// </summary>
        public override void RemoveReadingsByVisitAndDevice(Guid visitId, string deviceSerialNumber)
        {
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                // Import sets with the same visit and serial number are deleted too, and both
                // deletes commit together.
                session.Query<Reading>().Where(r => r.VisitId == visitId && r.DeviceSerialNumber == deviceSerialNumber).Delete();
                session.Query<ReadingsImportSet>().Where(s => s.VisitId == visitId && s.DeviceSerialNumber == deviceSerialNumber).Delete();
                transaction.Commit();
            }
        }
    }
}
