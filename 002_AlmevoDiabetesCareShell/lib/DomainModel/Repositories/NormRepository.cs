using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Globalization;
using NHibernate.Linq;

namespace Almevo.DiabetesCare.DomainModel.Repositories
{
    /// <summary>
    /// Norms of each patient; those stored under Guid.Empty are the defaults of every patient
    /// with none of its own.
    /// </summary>
    public class NormRepository : INormRepository
    {
        private readonly INHibernateFactory _factory;

        public NormRepository(INHibernateFactory factory)
        {
            _factory = factory;
        }

        public void DeleteNorm(Guid patientId)
        {
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Query<ValuesNorm>().Where(n => n.PatientId == patientId).Delete();
                transaction.Commit();
            }
        }

        /// <summary>
        /// A patient with no norms of its own gets a copy of the defaults under its id; while no
        /// defaults are stored they are the usual targets in mg/dL.
        /// </summary>
        public ValuesNorm GetNorm(Guid patientId)
        {
            using (var session = _factory.OpenSession())
            {
                var norm = session.Get<ValuesNorm>(patientId);
                if (norm != null)
                    return norm;
                var defaults = session.Get<ValuesNorm>(Guid.Empty)
                               ?? new ValuesNorm { Low = 70, High = 180, PreMealLow = 70, PreMealHigh = 130, PostMealLow = 70, PostMealHigh = 180 };
                return new ValuesNorm
                    {
                        PatientId = patientId, Low = defaults.Low, High = defaults.High,
                        PreMealLow = defaults.PreMealLow, PreMealHigh = defaults.PreMealHigh,
                        PostMealLow = defaults.PostMealLow, PostMealHigh = defaults.PostMealHigh
                    };
            }
        }

        public void Save(ValuesNorm norm)
        {
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Merge(norm);
                transaction.Commit();
            }
        }

        /// <summary>
        /// The parts of the day, named in the current language.
        /// </summary>
        public IList<DayInterval> GetDayIntervals()
        {
            return new[] { "TxtIntervalNight", "TxtIntervalMorning", "TxtIntervalAfternoon", "TxtIntervalEvening" }
                .Select((name, i) => new DayInterval
                    {
                        Name = LocalizedTechnicalTextsService.Loc(name),
                        From = TimeSpan.FromHours(6 * i),
                        To = TimeSpan.FromHours(6 * (i + 1))
                    })
                .ToList();
        }
    }
}
