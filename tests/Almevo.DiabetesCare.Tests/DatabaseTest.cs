/*
 * Gives each test an empty folder under the system temp path. It points the process-wide
 * NHibernateHelper.DatabasePath at a new database file there. xUnit creates a new instance for
 * every test, so the constructor and Dispose bracket each test: Dispose deletes the database and
 * then the whole folder. Derived tests build repositories on Factory, place extra files with
 * TempFile so they are removed with the folder, and seed patients with AddPatient.
 */
using System;
using System.IO;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Xunit;

// NHibernateHelper's database file is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Almevo.DiabetesCare.Tests
{
    /// <summary>
    /// Each test on a database file of its own.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        protected readonly NHibernateFactory Factory = new NHibernateFactory();

        protected DatabaseTest()
        {
            Directory.CreateDirectory(_folder);
            NHibernateHelper.DatabasePath = Path.Combine(_folder, "test.db");
        }

        protected string TempFile(string name)
        {
            return Path.Combine(_folder, name);
        }

        protected Patient AddPatient(string firstName, string lastName, string city = null, string pesel = null)
        {
            // BirthDate and CreatedAtUtcOffset are fixed so that tests can check them after a save
            // and reload, as PatientsTests does.
            var patient = new Patient { FirstName = firstName, LastName = lastName, City = city, PESEL = pesel,
                                        BirthDate = new DateTime(1970, 1, 2), CreatedAtUtcOffset = TimeSpan.FromHours(2) };
            new PatientRepository(Factory).Save(patient);
            return patient;
        }

        public void Dispose()
        {
            NHibernateHelper.DeleteDatabase();
            Directory.Delete(_folder, true);
        }
    }
}
