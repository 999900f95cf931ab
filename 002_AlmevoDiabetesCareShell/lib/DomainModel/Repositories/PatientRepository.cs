using System;
using System.Linq;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using NHibernate.Linq;

namespace Almevo.DiabetesCare.DomainModel.Repositories
{
    public class PatientRepository : IPatientRepository
    {
        private readonly INHibernateFactory _factory;

        public PatientRepository(INHibernateFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Null when there is no such patient.
        /// </summary>
        public Patient Get(Guid id)
        {
            using (var session = _factory.OpenSession())
                return session.Get<Patient>(id);
        }

        /// <summary>
        /// The patient's visits, import sets and readings go with it; the norms are deleted
        /// through INormRepository.
        /// </summary>
        public void Delete(Guid id)
        {
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Query<Reading>().Where(r => r.PatientId == id).Delete();
                session.Query<ReadingsImportSet>().Where(s => s.PatientId == id).Delete();
                session.Query<PatientComment>().Where(c => c.PatientId == id).Delete();
                session.Query<Patient>().Where(p => p.Id == id).Delete();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Adds a new patient, given an id here, or stores the changes of one already there.
        /// </summary>
        public void Save(Patient patient)
        {
            if (patient.Id == Guid.Empty)
                patient.Id = Guid.NewGuid();
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Merge(patient);
                transaction.Commit();
            }
        }
    }
}
