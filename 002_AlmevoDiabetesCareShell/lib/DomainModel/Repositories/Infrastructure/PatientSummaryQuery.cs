using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure
{
    public class PatientSummaryQuery
    {
        /// <summary>
        /// The patients each word of queryString is found in: in the first, last or middle name,
        /// the street, the city or the PESEL, whatever the letters' case.
        /// </summary>
        public IEnumerable<PatientSummary> GetPatients(string queryString)
        {
            var words = (queryString ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            IList<Patient> patients;
            using (var session = NHibernateHelper.OpenSession())
                patients = session.Query<Patient>().OrderBy(p => p.LastName).ThenBy(p => p.FirstName).ToList();

            return patients
                .Where(p => words.All(w => new[] { p.FirstName, p.LastName, p.MiddleName, p.Street, p.City, p.PESEL }
                                               .Any(f => f != null && f.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) >= 0)))
                .Select(p => new PatientSummary
                    {
                        Id = p.Id, FirstName = p.FirstName, LastName = p.LastName, MiddleName = p.MiddleName,
                        Street = p.Street, City = p.City, Type = p.Type, BirthDate = p.BirthDate,
                        CreatedAt = p.CreatedAt, HealthsyncId = p.HealthsyncId
                    })
                .ToList();
        }
    }
}
