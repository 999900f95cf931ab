/*
 * Keeps named text settings as Setting rows looked up by name, each call in its own NHibernate
 * session. Reads fall back to a given default when no row has the name. Writes go through Merge,
 * so a caller need not know whether the name is already stored.
 */
using Almevo.DiabetesCare.Commons.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.DomainModel.Settings.Entities;

namespace Almevo.DiabetesCare.DomainModel.Repositories
{
    public class SettingsRepository : ISettingsRepository
    {
        private readonly INHibernateFactory _factory;

        public SettingsRepository(INHibernateFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// A key never set reads as an empty text.
        /// </summary>
        public string GetKey(string key)
        {
            return GetKey(key, string.Empty);
        }

        public string GetKey(string key, string defaultValue)
        {
            using (var session = _factory.OpenSession())
            {
                // Get finds the row by its identifier, which here is the setting's name.
                var setting = session.Get<Setting>(key);
                return setting == null ? defaultValue : setting.Value;
            }
        }

        public void SetKey(string key, string value)
        {
            using (var session = _factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                // Merge copies the new value onto the stored row when the name exists and inserts
                // a row otherwise.
                session.Merge(new Setting { Name = key, Value = value });
                transaction.Commit();
            }
        }
    }
}
