using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;

namespace Almevo.DiabetesCare.Commons
{
    public interface IDeviceDriver
    {
        string DeviceName { get; }
        string DeviceSerialNumber { get; }
        /// <summary>
        /// Matches Reading.DeviceUniqueIdentifier, which the per-device date lookups filter on.
        /// </summary>
        string UniqueIdentifier { get; }
        IList<Reading> GetAllReadings();
    }
}
