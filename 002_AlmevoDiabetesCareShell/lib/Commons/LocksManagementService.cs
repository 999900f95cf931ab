using System;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Locks.Entities;
using Almevo.DiabetesCare.DomainModel.Locks.Enums;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using NHibernate.Linq;

namespace Almevo.DiabetesCare.Commons
{
    public class LocksManagementService : ILocksManagementService
    {
        private static bool _disabled;
        private readonly INHibernateFactory _factory;

        public LocksManagementService(INHibernateFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// From then on every lock is granted.
        /// </summary>
        public static void Disable()
        {
            _disabled = true;
        }

        /// <summary>
        /// Takes the object unless another station holds it. A station works on one object of a
        /// kind at a time, so taking one frees the one it held before.
        /// </summary>
        public bool AccuireLock(Guid stationUid, Guid objectId, LockObjectType objectType)
        {
            if (_disabled)
                return true;
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                if (session.Query<Lock>().Any(l => l.ObjectId == objectId && l.StationUid != stationUid))
                    return false;
                session.Query<Lock>().Where(l => l.StationUid == stationUid && l.ObjectType == objectType).Delete();
                session.Save(new Lock { ObjectId = objectId, ObjectType = objectType, StationUid = stationUid });
                transaction.Commit();
                return true;
            }
        }

        /// <summary>
        /// Frees what the station holds of a kind, when it leaves the object or closes.
        /// </summary>
        public void ReleaseLock(Guid stationUid, LockObjectType objectType)
        {
            if (_disabled)
                return;
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Query<Lock>().Where(l => l.StationUid == stationUid && l.ObjectType == objectType).Delete();
                transaction.Commit();
            }
        }
    }
}
