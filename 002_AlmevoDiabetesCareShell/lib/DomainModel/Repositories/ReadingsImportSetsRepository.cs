/*
 * Stores and looks up the sets of readings imported from a meter, each call in its own NHibernate
 * session opened from the factory. The two lookups filter by visit or by patient and order by
 * import date. Saving writes the set and all its readings inside one transaction, so the download
 * is stored only when Commit is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;

namespace Almevo.DiabetesCare.DomainModel.Repositories
{
    public class ReadingsImportSetsRepository : IReadingsImportSetsRepository
    {
        private readonly INHibernateFactory _factory;

        public ReadingsImportSetsRepository(INHibernateFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Oldest first.
        /// </summary>
        public IList<ReadingsImportSet> FindReadingsImportSets(Guid visitId)
        {
            // ToList runs the query while the session is still open; returning the bare query
            // would leave it to run after the session is disposed.
            using (var session = _factory.OpenSession())
                return session.Query<ReadingsImportSet>().Where(s => s.VisitId == visitId).OrderBy(s => s.ImportDate).ToList();
        }

        /// <summary>
        /// Oldest first.
        /// </summary>
        public IList<ReadingsImportSet> FindPatientReadingsImportSets(Guid patientId)
        {
            using (var session = _factory.OpenSession())
                return session.Query<ReadingsImportSet>().Where(s => s.PatientId == patientId).OrderBy(s => s.ImportDate).ToList();
        }

        /// <summary>
        /// Stores one download of a meter: the set, given an id here, and its readings, which
        /// take the set's patient, visit and device serial number.
        /// </summary>
        public void Save(ReadingsImportSet importSet, IList<Reading> readings)
        {
            // The id is set before anything is saved so each reading below can point to it through
            // ImportSetId; any id the caller's set already had is replaced.
            importSet.Id = Guid.NewGuid();
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Save(importSet);
                foreach (var reading in readings)
                {
                    // Whatever id, patient, visit and serial number a reading came with is
                    // overwritten, so every reading agrees with its set.
                    reading.Id = Guid.NewGuid();
                    reading.PatientId = importSet.PatientId;
                    reading.ImportSetId = importSet.Id;
                    reading.VisitId = importSet.VisitId;
                    reading.DeviceSerialNumber = importSet.DeviceSerialNumber;
                    session.Save(reading);
                }
                // Without this Commit, disposing the transaction rolls back the set and all its
                // readings together.
                transaction.Commit();
            }
        }
    }
}
