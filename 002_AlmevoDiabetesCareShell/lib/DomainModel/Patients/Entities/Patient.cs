/*
 * Patient record keyed by Id, which PatientRepository.Save fills with a new Guid when it is empty.
 * The patient search matches its words against the names, street, city and PESEL, and copies a
 * subset of these fields into PatientSummary rows.
 */
using System;
using Almevo.DiabetesCare.DomainModel.Patients.Enums;

namespace Almevo.DiabetesCare.DomainModel.Patients.Entities
{
    public class Patient
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public DateTime BirthDate { get; set; }
        public DateTime CreatedAt { get; set; }
        public TimeSpan CreatedAtUtcOffset { get; set; }
        public string PESEL { get; set; }
        public string Nationality { get; set; }
        public Sex Sex { get; set; }
        public string Type { get; set; }
        public string PostalCode { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string PhoneNumber { get; set; }
        public string HealthsyncId { get; set; }
    }
}
