using System.Data.Common;
using Microsoft.Data.Sqlite;
using NHibernate.Driver;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure
{
    /// <summary>
    /// NHibernate's way to the database file through Microsoft.Data.Sqlite, whose native SQLite
    /// loads on Windows and on x64 and Arm64 Linux alike.
    /// </summary>
    public class SqliteDriver : DriverBase
    {
        public override DbConnection CreateConnection()
        {
            return new SqliteConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqliteCommand();
        }

        public override bool UseNamedPrefixInSql
        {
            get { return true; }
        }

        public override bool UseNamedPrefixInParameter
        {
            get { return true; }
        }

        public override string NamedPrefix
        {
            get { return "@"; }
        }

        public override bool SupportsMultipleOpenReaders
        {
            get { return false; }
        }
    }
}
