using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using NHibernate.Linq;

namespace Almevo.DiabetesCare.Commons.Services
{
    /// <summary>
    /// Imports a patient database from an XML file or, with a password, an encrypted one.
    /// </summary>
    public class DatabaseImporter
    {
        /// <summary>
        /// The imported patients replace every patient there; otherwise they are added beside
        /// them, under ids of their own.
        /// </summary>
        public bool Override { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// False when the file is not a database file written by the export or the password is
        /// not its own; nothing is imported then.
        /// </summary>
        public bool Import(string fileName)
        {
            var newIds = new Dictionary<Guid, Guid>();
            IList<object> records;
            try
            {
                records = DatabaseFile.Read(fileName, Password, id =>
                    {
                        if (Override || id == Guid.Empty)
                            return id;
                        if (!newIds.ContainsKey(id))
                            newIds[id] = Guid.NewGuid();
                        return newIds[id];
                    });
            }
            catch (Exception)
            {
                return false;
            }

            using (var session = NHibernateHelper.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                if (Override)
                {
                    session.Query<Reading>().Delete();
                    session.Query<ReadingsImportSet>().Delete();
                    session.Query<PatientComment>().Delete();
                    session.Query<ValuesNorm>().Where(n => n.PatientId != Guid.Empty).Delete();
                    session.Query<Patient>().Delete();
                }
                foreach (var record in records)
                    session.Save(record);
                transaction.Commit();
            }
            return true;
        }
    }
}
