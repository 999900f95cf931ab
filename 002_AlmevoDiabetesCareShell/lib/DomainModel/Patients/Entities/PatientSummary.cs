/*
 * List row the patient search copies from a Patient, holding a subset of its fields without PESEL,
 * contact details or sex; PatientSummaryWithLock adds lock and loading flags.
 */
using System;

namespace Almevo.DiabetesCare.DomainModel.Patients.Entities
{
    /// <summary>
    /// One row of the patients list.
    /// </summary>
    public class PatientSummary
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Type { get; set; }
        public DateTime BirthDate { get; set; }
        public DateTime CreatedAt { get; set; }
        public string HealthsyncId { get; set; }
    }
}
