using System;
using Almevo.DiabetesCare.DomainModel.Locks.Enums;

namespace Almevo.DiabetesCare.DomainModel.Locks.Entities
{
    /// <summary>
    /// An object of the shared database held by one station.
    /// </summary>
    public class Lock
    {
        public Guid ObjectId { get; set; }
        public LockObjectType ObjectType { get; set; }
        public Guid StationUid { get; set; }
    }
}
