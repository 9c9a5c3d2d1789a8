// Stand-in for Spring.NET's generic HibernateTemplate (Spring.Data.NHibernate.Generic), which NuGet does not serve:
// only the members that the DAOs call, each running on a session of its NHibernate session factory.
using System.Collections.Generic;
using NHibernate;

namespace Spring.Data.NHibernate.Generic
{
    public delegate IList<T> FindHibernateDelegate<T>(ISession session);

    public class HibernateTemplate
    {
        public HibernateTemplate(ISessionFactory sessionFactory)
        {
            SessionFactory = sessionFactory;
        }

        public ISessionFactory SessionFactory { get; set; }

        public IList<T> Find<T>(string queryString, params object[] values)
        {
            return ExecuteFind<T>(delegate(ISession session)
            {
                IQuery query = session.CreateQuery(queryString);

                for (int i = 0; i < values.Length; i++)
                {
                    query.SetParameter(i, values[i]);
                }

                return query.List<T>();
            });
        }

        public IList<T> ExecuteFind<T>(FindHibernateDelegate<T> action)
        {
            using (ISession session = SessionFactory.OpenSession())
            {
                return action(session);
            }
        }
    }
}
