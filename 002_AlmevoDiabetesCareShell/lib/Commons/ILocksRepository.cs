using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Locks.Enums;

namespace Almevo.DiabetesCare.Commons
{
    public interface ILocksRepository
    {
        /// <summary>
        /// Only the ids that stations other than stationUid hold.
        /// </summary>
        IList<Guid> ListLockedObjectsIds(Guid stationUid, LockObjectType objectType);
    }
}
