using NHibernate;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure
{
    /// <summary>
    /// Sessions on the database file NHibernateHelper names.
    /// </summary>
    public class NHibernateFactory : INHibernateFactory
    {
        public ISession OpenSession()
        {
            return NHibernateHelper.OpenSession();
        }
    }
}
