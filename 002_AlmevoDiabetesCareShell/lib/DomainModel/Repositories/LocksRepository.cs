/*
 * Reads the locks table to find which objects other stations hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Locks.Entities;
using Almevo.DiabetesCare.DomainModel.Locks.Enums;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;

namespace Almevo.DiabetesCare.DomainModel.Repositories
{
    public class LocksRepository : ILocksRepository
    {
        private readonly INHibernateFactory _factory;

        public LocksRepository(INHibernateFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// The objects of that kind other stations hold.
        /// </summary>
        public IList<Guid> ListLockedObjectsIds(Guid stationUid, LockObjectType objectType)
        {
            // Locks held by the caller's own station are left out, so its own objects never show
            // as locked to it; an empty list means no other station holds an object of that kind.
            using (var session = _factory.OpenSession())
                return session.Query<Lock>().Where(l => l.StationUid != stationUid && l.ObjectType == objectType)
                              .Select(l => l.ObjectId).ToList();
        }
    }
}
