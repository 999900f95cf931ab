/*
 * One stored reading keyed by Id, tied to a patient and optionally to an import set and a visit.
 * The meal flags choose which norm limits apply to it, and the serial number and timestamp let a
 * repeated meter download skip readings already stored.
 */
using System;
using Almevo.DiabetesCare.DomainModel.Readings.Enums;

namespace Almevo.DiabetesCare.DomainModel.Readings.Entities
{
    /// <summary>
    /// One glucose reading.
    /// </summary>
    public class Reading
    {
        public Guid Id { get; set; }
        public Guid PatientId { get; set; }
        public Guid? ImportSetId { get; set; }
        /// <summary>
        /// Null for a reading outside any visit; the visit queries never match such readings.
        /// </summary>
        public Guid? VisitId { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// In mg/dL.
        /// </summary>
        public decimal Value { get; set; }
        public bool BeforeMeal { get; set; }
        public bool AfterMeal { get; set; }
        public bool NoMark { get; set; }
        public bool Logbook { get; set; }
        public bool Fasting { get; set; }
        public DeviceType DeviceType { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string DeviceUniqueIdentifier { get; set; }
    }
}
