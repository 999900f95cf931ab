/*
 * Glucose limits for one patient, keyed by PatientId; the row stored under Guid.Empty holds the
 * defaults for patients without their own.
 */
using System;

namespace Almevo.DiabetesCare.DomainModel.Norms.Entities
{
    /// <summary>
    /// Glucose target ranges of one patient.
    /// </summary>
    public class ValuesNorm
    {
        public Guid PatientId { get; set; }
        public int Low { get; set; }
        public int High { get; set; }
        /// <summary>
        /// Used in place of Low and High for readings marked before a meal.
        /// </summary>
        public int PreMealLow { get; set; }
        public int PreMealHigh { get; set; }
        public int PostMealLow { get; set; }
        public int PostMealHigh { get; set; }
    }
}
