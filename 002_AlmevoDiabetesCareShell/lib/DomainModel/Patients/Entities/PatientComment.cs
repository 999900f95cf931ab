/*
 * A visit row keyed by Id; CommentsRepository sets Id and PatientId when adding it, and deletes
 * its readings and import sets with it.
 */
using System;

namespace Almevo.DiabetesCare.DomainModel.Patients.Entities
{
    /// <summary>
    /// A patient visit.
    /// </summary>
    public class PatientComment
    {
        public Guid Id { get; set; }
        public Guid PatientId { get; set; }
        public DateTime Timestamp { get; set; }
        public TimeSpan TimestampUtcOffset { get; set; }
        public string Text { get; set; }
    }
}
