using System;

namespace Almevo.DiabetesCare.DomainModel.Readings.Entities
{
    /// <summary>
    /// The readings of one device imported during a visit.
    /// </summary>
    public class ReadingsImportSet
    {
        public Guid Id { get; set; }
        public Guid PatientId { get; set; }
        public Guid? VisitId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceSerialNumber { get; set; }
        public DateTime ImportDate { get; set; }
    }
}
