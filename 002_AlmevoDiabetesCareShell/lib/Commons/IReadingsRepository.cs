using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;

namespace Almevo.DiabetesCare.Commons
{
    public interface IReadingsRepository
    {
        /// <summary>
        /// These two return null when the patient has no readings.
        /// </summary>
        DateTime? GetMinReadingDateByPatient(Guid patientId);
        DateTime? GetMaxReadingDateByPatient(Guid patientId);
        /// <summary>
        /// These two return DateTime.MinValue rather than null when the device has no readings.
        /// </summary>
        DateTime GetMinReadingDateByPatient(Guid patientId, string deviceUniqueIdentifier);
        DateTime GetMaxReadingDateByPatient(Guid patientId, string deviceUniqueIdentifier);
        DateTime? GetMinReadingDateByVisit(IList<Guid> visitIds);
        DateTime? GetMaxReadingDateByVisit(IList<Guid> visitIds);
        /// <summary>
        /// Keyed by calendar day at midnight; each value is that day's mean in mg/dL.
        /// </summary>
        Dictionary<DateTime, decimal> GetReadingsSummaryByPatient(Guid patientId);
        bool HasBeforeMeal(Guid patientId);
        bool HasAfterMeal(Guid patientId);
        bool HasNoMark(Guid patientId);
        bool HasLogbook(Guid patientId);
        bool HasFasting(Guid patientId);
        bool HasContourLink(Guid patientId);
        bool HasContourTS(Guid patientId);
        bool HasOnyx(Guid patientId);
        ReadingFlagsAvailability GetFlagsAvailability(Guid patientId);
        /// <summary>
        /// Matches the device by serial number, while the date lookups use the unique identifier.
        /// </summary>
        void RemoveReadingsByVisitAndDevice(Guid visitId, string deviceSerialNumber);
        IList<Reading> Load(IList<Guid> visitIds, Guid patientId);
    }
}
