/*
 * Stores and queries a patient's visits, which are PatientComment rows, through NHibernate
 * sessions from the injected factory. Each method opens its own short session and does its writes
 * inside a transaction, so returned objects are no longer attached to a session. Deleting a visit
 * also deletes the readings and import sets that point to it. FindVisits and GetPatientComments
 * return visits sorted by Timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using NHibernate.Linq;

namespace Almevo.DiabetesCare.DomainModel.Repositories
{
    public class CommentsRepository : ICommentsRepository
    {
        private readonly INHibernateFactory _factory;

        public CommentsRepository(INHibernateFactory factory)
        {
            _factory = factory;
        }

        public PatientComment Get(Guid id)
        {
            using (var session = _factory.OpenSession())
                return session.Get<PatientComment>(id);
        }

        /// <summary>
        /// The import sets and readings of the visit go with it.
        /// </summary>
        public void Delete(Guid id)
        {
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                // Readings and import sets are deleted before the visit, all in one transaction,
                // so if anything fails before Commit none of them is deleted.
                session.Query<Reading>().Where(r => r.VisitId == id).Delete();
                session.Query<ReadingsImportSet>().Where(s => s.VisitId == id).Delete();
                session.Query<PatientComment>().Where(c => c.Id == id).Delete();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Gives the new visit its id.
        /// </summary>
        public void AddPatientComment(Guid patientId, PatientComment comment)
        {
            // Each call makes a fresh id, so a comment passed in twice is stored twice under two
            // ids.
            comment.Id = Guid.NewGuid();
            comment.PatientId = patientId;
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Save(comment);
                transaction.Commit();
            }
        }

        public void Edit(PatientComment comment)
        {
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                // Writes every column of the given object over the row with the same Id.
                session.Update(comment);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Oldest first.
        /// </summary>
        public IList<PatientComment> FindVisits(Guid patientId)
        {
            return GetPatientComments(patientId, null);
        }

        public DateTime? GetVisitsMaxDate(Guid patientId)
        {
            // The nullable cast makes Max return null instead of throwing when the patient has no
            // visits.
            using (var session = _factory.OpenSession())
                return session.Query<PatientComment>().Where(c => c.PatientId == patientId).Max(c => (DateTime?)c.Timestamp);
        }

        public DateTime? GetVisitsMinDate(Guid patientId)
        {
            using (var session = _factory.OpenSession())
                return session.Query<PatientComment>().Where(c => c.PatientId == patientId).Min(c => (DateTime?)c.Timestamp);
        }

        /// <summary>
        /// The patient's visits among visitIds, or all of them when it is null; oldest first.
        /// </summary>
        public IList<PatientComment> GetPatientComments(Guid patientId, IList<Guid> visitIds)
        {
            // ToList runs the query before the session is disposed.
            using (var session = _factory.OpenSession())
            {
                var visits = session.Query<PatientComment>().Where(c => c.PatientId == patientId);
                // An empty list matches no visit, whereas null matches all of them.
                if (visitIds != null)
                    visits = visits.Where(c => visitIds.Contains(c.Id));
                return visits.OrderBy(c => c.Timestamp).ToList();
            }
        }
    }
}
