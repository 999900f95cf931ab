/*
 * Builds the NHibernate mapping by convention for the seven stored classes listed in Entities.
 * Each one is a root entity that is not loaded lazily, and its id is assigned by the code rather
 * than the database; IdName picks which property is the key. A class added to the database must be
 * put in Entities, and its key added to IdName if it is not called Id.
 */
using System;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Locks.Entities;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Settings.Entities;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure
{
    /// <summary>
    /// Every stored class in a table of its name, every property in a column of its name; ids
    /// are given by the code, and nothing is loaded lazily.
    /// </summary>
    internal static class Mappings
    {
        private static readonly Type[] Entities =
            {
                typeof(Patient), typeof(ValuesNorm), typeof(PatientComment), typeof(ReadingsImportSet),
                typeof(Reading), typeof(Lock), typeof(Setting)
            };

        public static HbmMapping Create()
        {
            var mapper = new ConventionModelMapper();
            mapper.IsEntity((type, declared) => Entities.Contains(type));
            mapper.IsRootEntity((type, declared) => Entities.Contains(type));
            mapper.IsPersistentId((member, declared) => member.Name == IdName(member.DeclaringType));
            mapper.BeforeMapClass += (inspector, type, map) =>
                {
                    map.Lazy(false);
                    // With assigned ids, an entity must have its id set before it is saved, which
                    // the repositories do with Guid.NewGuid.
                    map.Id(id => id.Generator(Generators.Assigned));
                };
            return mapper.CompileMappingFor(Entities);
        }

        private static string IdName(Type type)
        {
            if (type == typeof(ValuesNorm))
                return "PatientId";
            if (type == typeof(Lock))
                return "ObjectId";
            return type == typeof(Setting) ? "Name" : "Id";
        }
    }
}
