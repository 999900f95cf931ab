/*
 * Implements every reading query once over an IQueryable that a subclass supplies through Query,
 * so the database repository and the in-memory ones give the same answers. OfPatient narrows the
 * readings to one patient and OfVisits to a set of visits. Each public query combines these
 * filters and ends in an aggregate or a list inside a single Query call. A subclass may override
 * OfPatient, as the memory repository does to ignore the patient id. Removing readings is left
 * wholly to the subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Enums;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Readings
{
    /// <summary>
    /// The answers of a readings repository, asked of whatever readings the subclass holds: the
    /// database's, or a list in memory.
    /// </summary>
    public abstract class ReadingsRepositoryBase : IReadingsRepository
    {
        /// <summary>
        /// Runs query over the readings of this repository.
        /// </summary>
        protected abstract T Query<T>(Func<IQueryable<Reading>, T> query);

        public abstract void RemoveReadingsByVisitAndDevice(Guid visitId, string deviceSerialNumber);

        protected virtual IQueryable<Reading> OfPatient(IQueryable<Reading> readings, Guid patientId)
        {
            // Virtual so that a store holding only one patient's readings can skip this filter.
            return readings.Where(r => r.PatientId == patientId);
        }

        private static IQueryable<Reading> OfVisits(IQueryable<Reading> readings, IList<Guid> visitIds)
        {
            // VisitId is nullable, so the ids are made Guid? so that Contains compares values of
            // the same type. Readings with no visit never match, and an empty list matches
            // nothing. A null visitIds throws here, which is why Load checks for null first.
            var ids = visitIds.Select(id => (Guid?)id).ToList();
            return readings.Where(r => ids.Contains(r.VisitId));
        }

        public DateTime? GetMinReadingDateByPatient(Guid patientId)
        {
            // The cast to DateTime? gives null, instead of an exception, when the patient has no
            // readings.
            return Query(q => OfPatient(q, patientId).Min(r => (DateTime?)r.Timestamp));
        }

        public DateTime? GetMaxReadingDateByPatient(Guid patientId)
        {
            return Query(q => OfPatient(q, patientId).Max(r => (DateTime?)r.Timestamp));
        }

        /// <summary>
        /// DateTime.MinValue when that device has no readings.
        /// </summary>
        public DateTime GetMinReadingDateByPatient(Guid patientId, string deviceUniqueIdentifier)
        {
            return Query(q => OfPatient(q, patientId).Where(r => r.DeviceUniqueIdentifier == deviceUniqueIdentifier)
                                                     .Min(r => (DateTime?)r.Timestamp)).GetValueOrDefault();
        }

        /// <summary>
        /// As with the Min overload, a device with no readings gives DateTime.MinValue.
        /// </summary>
        public DateTime GetMaxReadingDateByPatient(Guid patientId, string deviceUniqueIdentifier)
        {
            return Query(q => OfPatient(q, patientId).Where(r => r.DeviceUniqueIdentifier == deviceUniqueIdentifier)
                                                     .Max(r => (DateTime?)r.Timestamp)).GetValueOrDefault();
        }

        public DateTime? GetMinReadingDateByVisit(IList<Guid> visitIds)
        {
            // Not limited to one patient: this covers the readings of the listed visits, whoever
            // they belong to.
            return Query(q => OfVisits(q, visitIds).Min(r => (DateTime?)r.Timestamp));
        }

        public DateTime? GetMaxReadingDateByVisit(IList<Guid> visitIds)
        {
            return Query(q => OfVisits(q, visitIds).Max(r => (DateTime?)r.Timestamp));
        }

        /// <summary>
        /// The mean value of each day that has readings.
        /// </summary>
        public Dictionary<DateTime, decimal> GetReadingsSummaryByPatient(Guid patientId)
        {
            // Only the timestamp and value are fetched, and they are grouped by calendar day in
            // memory. For example, readings of 100 and 140 on one day give that day 120.
            return Query(q => OfPatient(q, patientId).Select(r => new { r.Timestamp, r.Value }).ToList())
                .GroupBy(r => r.Timestamp.Date)
                .ToDictionary(g => g.Key, g => g.Average(r => r.Value));
        }

        public bool HasBeforeMeal(Guid patientId)
        {
            return Has(patientId, r => r.BeforeMeal);
        }

        public bool HasAfterMeal(Guid patientId)
        {
            return Has(patientId, r => r.AfterMeal);
        }

        public bool HasNoMark(Guid patientId)
        {
            return Has(patientId, r => r.NoMark);
        }

        public bool HasLogbook(Guid patientId)
        {
            return Has(patientId, r => r.Logbook);
        }

        public bool HasFasting(Guid patientId)
        {
            return Has(patientId, r => r.Fasting);
        }

        public bool HasContourLink(Guid patientId)
        {
            return Has(patientId, r => r.DeviceType == DeviceType.ContourLink);
        }

        public bool HasContourTS(Guid patientId)
        {
            return Has(patientId, r => r.DeviceType == DeviceType.ContourTS);
        }

        public bool HasOnyx(Guid patientId)
        {
            return Has(patientId, r => r.DeviceType == DeviceType.Onyx);
        }

        private bool Has(Guid patientId, Expression<Func<Reading, bool>> predicate)
        {
            // Any stops at the first match; against the database, each flag check is a separate
            // query in its own session.
            return Query(q => OfPatient(q, patientId).Any(predicate));
        }

        public ReadingFlagsAvailability GetFlagsAvailability(Guid patientId)
        {
            // Runs nine Has queries, one per flag; ContourPlus has no public method of its own, so
            // its predicate is written inline.
            return new ReadingFlagsAvailability
                {
                    HasBeforeMeal = HasBeforeMeal(patientId),
                    HasAfterMeal = HasAfterMeal(patientId),
                    HasNoMark = HasNoMark(patientId),
                    HasLogbook = HasLogbook(patientId),
                    HasFasting = HasFasting(patientId),
                    HasContourLink = HasContourLink(patientId),
                    HasContourTs = HasContourTS(patientId),
                    HasContourPlus = Has(patientId, r => r.DeviceType == DeviceType.ContourPlus),
                    HasOnyx = HasOnyx(patientId)
                };
        }

        /// <summary>
        /// The patient's readings of the given visits, or all of them when visitIds is null,
        /// oldest first.
        /// </summary>
        public IList<Reading> Load(IList<Guid> visitIds, Guid patientId)
        {
            return Query(q =>
                {
                    // The patient filter always applies; the visit filter is added only when
                    // visitIds is given.
                    var readings = OfPatient(q, patientId);
                    if (visitIds != null)
                        readings = OfVisits(readings, visitIds);
                    // ToList runs inside Query so the list is built before a database session
                    // closes.
                    return readings.OrderBy(r => r.Timestamp).ToList();
                });
        }
    }
}
