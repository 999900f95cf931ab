using System;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;

namespace Almevo.DiabetesCare.Commons
{
    public interface IPatientRepository
    {
        /// <summary>
        /// Patient ids are set by the code, because the mapping generates none.
        /// </summary>
        Patient Get(Guid id);
        void Delete(Guid id);
        void Save(Patient patient);
    }
}
