using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;

namespace Almevo.DiabetesCare.Commons
{
    /// <summary>
    /// Patient visits, stored as comments.
    /// </summary>
    public interface ICommentsRepository
    {
        PatientComment Get(Guid id);
        void Delete(Guid id);
        void AddPatientComment(Guid patientId, PatientComment comment);
        void Edit(PatientComment comment);
        IList<PatientComment> FindVisits(Guid patientId);
        /// <summary>
        /// Null when the patient has no visits.
        /// </summary>
        DateTime? GetVisitsMaxDate(Guid patientId);
        DateTime? GetVisitsMinDate(Guid patientId);
        /// <summary>
        /// A null visitIds means all of the patient's visits; an empty list means none.
        /// </summary>
        IList<PatientComment> GetPatientComments(Guid patientId, IList<Guid> visitIds);
    }
}
