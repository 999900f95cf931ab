using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.Entities;

namespace Almevo.DiabetesCare.Commons
{
    public interface INormRepository
    {
        void DeleteNorm(Guid patientId);
        /// <summary>
        /// Norms are keyed by patient id, so there is one norm per patient.
        /// </summary>
        ValuesNorm GetNorm(Guid patientId);
        void Save(ValuesNorm norm);
        IList<DayInterval> GetDayIntervals();
    }
}
