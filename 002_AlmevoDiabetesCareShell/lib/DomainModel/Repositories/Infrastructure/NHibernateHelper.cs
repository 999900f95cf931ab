/*
 * Keeps one lazily built NHibernate session factory for a SQLite file, with one lock guarding both
 * the factory and the path. OpenSession builds the factory on first use and opens sessions from
 * it. Changing DatabasePath or calling DeleteDatabase disposes the factory and clears the
 * connection pools, so the next open rebuilds against the current file. BuildSessionFactory
 * creates the folder, configures dialect and driver, and creates the tables only when the file has
 * none.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Tool.hbm2ddl;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure
{
    /// <summary>
    /// The one SQLite database file of the program; its tables are made on the first open of a
    /// file that has none.
    /// </summary>
    public static class NHibernateHelper
    {
        /// <summary>
        /// Guards _sessionFactory and _databasePath together, so a path change cannot interleave
        /// with a factory build.
        /// </summary>
        private static readonly object _sync = new object();
        private static string _databasePath = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Almevo", "DiabetesCare.db");
        private static ISessionFactory _sessionFactory;

        /// <summary>
        /// Setting another file closes the sessions factory of the previous one.
        /// </summary>
        public static string DatabasePath
        {
            get { return _databasePath; }
            set
            {
                lock (_sync)
                {
                    // Dropping the factory before switching makes the next OpenSession build one
                    // on the new file instead of reusing the old connection string.
                    CloseFactory();
                    _databasePath = value;
                }
            }
        }

        private static string ConnectionString
        {
            get { return new SqliteConnectionStringBuilder { DataSource = _databasePath }.ToString(); }
        }

        public static ISession OpenSession()
        {
            lock (_sync)
            {
                // Built inside the lock, so concurrent first calls build only one factory.
                if (_sessionFactory == null)
                    _sessionFactory = BuildSessionFactory();
                return _sessionFactory.OpenSession();
            }
        }

        public static void VacuumDatabase()
        {
            // Run without a transaction, since SQLite refuses VACUUM inside one.
            using (var session = OpenSession())
                session.CreateSQLQuery("VACUUM").ExecuteUpdate();
        }

        /// <summary>
        /// The next open makes an empty database.
        /// </summary>
        public static void DeleteDatabase()
        {
            lock (_sync)
            {
                // After this the next OpenSession rebuilds the factory and, finding no tables,
                // creates the schema again.
                CloseFactory();
                if (File.Exists(_databasePath))
                    File.Delete(_databasePath);
            }
        }

        private static void CloseFactory()
        {
            if (_sessionFactory != null)
            {
                _sessionFactory.Dispose();
                _sessionFactory = null;
            }
            // Pooled connections would keep the file open.
            SqliteConnection.ClearAllPools();
        }

        private static ISessionFactory BuildSessionFactory()
        {
            // GetFullPath gives a relative path its directory; CreateDirectory does nothing when
            // the folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_databasePath)));
            var configuration = new Configuration();
            configuration.DataBaseIntegration(db =>
                {
                    db.Dialect<SQLiteDialect>();
                    db.Driver<SqliteDriver>();
                    db.ConnectionString = ConnectionString;
                    // Reading the keywords asks the connection for a schema Microsoft.Data.Sqlite has not.
                    db.KeywordsAutoImport = Hbm2DDLKeyWords.None;
                });
            configuration.AddMapping(Mappings.Create());

            using (var connection = new SqliteConnection(ConnectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table'";
                // A new or empty file counts 0 tables and gets the schema (executed, not printed);
                // a file with any table is used as it is.
                if ((long)command.ExecuteScalar() == 0)
                    new SchemaExport(configuration).Create(false, true);
            }
            return configuration.BuildSessionFactory();
        }
    }
}
