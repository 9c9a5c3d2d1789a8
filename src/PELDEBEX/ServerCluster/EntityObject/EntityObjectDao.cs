/*
 * EntityObjectDao gives derived DAOs generic Save, Update and Delete, plus a LINQ queryable over
 * T. Execute runs each write in its own session and transaction, and commits once the action
 * returns. HibernateTemplate must be set before any call, because every method reads its
 * SessionFactory.
 */
using System;
using System.Linq;
using NHibernate.Linq;
using Spring.Data.NHibernate.Generic;

namespace PELDEBEX.ServerCluster.EntityObject
{
    public abstract class EntityObjectDao<T> where T : class
    {
        #region Properties

        public HibernateTemplate HibernateTemplate { get; set; }

        #endregion Properties

        #region Public Methods

        public virtual T Save(T entity)
        {
            Execute(session => session.Save(entity));

            return entity;
        }

        public virtual void Update(T entity)
        {
            Execute(session => session.Update(entity));
        }

        public void Delete(T entity)
        {
            Execute(session => session.Delete(entity));
        }

        public IQueryable<T> GetQueryable()
        {
            return HibernateTemplate.SessionFactory.OpenSession().Query<T>();
        }

        #endregion Public Methods

        #region Private Methods

        private void Execute(Action<global::NHibernate.ISession> action)
        {
            using (global::NHibernate.ISession session = HibernateTemplate.SessionFactory.OpenSession())
            using (global::NHibernate.ITransaction transaction = session.BeginTransaction())
            {
                // If the action throws, Commit is skipped, and disposing the uncommitted
                // transaction rolls it back before the session closes.
                action(session);

                transaction.Commit();
            }
        }

        #endregion Private Methods
    }
}
