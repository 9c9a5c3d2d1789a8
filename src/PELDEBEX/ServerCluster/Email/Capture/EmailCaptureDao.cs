/*
 * Stores and synchronizes EmailCapture records, each looked up by a folder id and a UIDL string.
 * The batch, sync, find and folder-delete methods open their own NHibernate session and
 * transaction from HibernateTemplate.SessionFactory, while Save, LoadAll and GetTimestamp use the
 * inherited HibernateTemplate. Sync matches an incoming capture against the stored one returned by
 * the private Find, then inserts, updates or deletes it by DownloadStatus. Init gives a capture a
 * new Guid when its Id is empty; Save, SaveBatch and the insert branch of Sync call it first.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.EntityObject;
using NHibernate;
using NHibernate.Criterion;

namespace PELDEBEX.ServerCluster.Email.Capture
{
    public class EmailCaptureDao : EntityObjectDao<EmailCapture>, IEmailCaptureDao
    {
        #region Constructors

        public EmailCaptureDao()
        {
        }

        #endregion Constructors

        #region Public Methods

        public void DeleteBatch(IList<EmailCapture> emailCaptureList)
        {
            // All deletes share one transaction; if any throws, Commit is never reached and
            // disposing the transaction applies none of the batch.
            using (global::NHibernate.ISession session = HibernateTemplate.SessionFactory.OpenSession())
            {
                using (global::NHibernate.ITransaction transaction = session.BeginTransaction())
                {
                    foreach (EmailCapture emailCapture in emailCaptureList)
                    {
                        Init(emailCapture);

                        session.Delete(emailCapture);
                    }

                    session.Transaction.Commit();
                }

                session.Flush();
            }
        }

        public override EmailCapture Save(EmailCapture emailCapture)
        {
            // The Id is assigned here, before the base save, so the capture is stored with a
            // non-empty Guid.
            emailCapture = Init(emailCapture);

            return base.Save(emailCapture);
        }

        public IList<EmailCapture> LoadAll(Guid emailCaptureFolderId, DateTime timestamp)
        {
            // The folder id is formatted into the decoded HQL text in lowercase, and the timestamp
            // is passed to HibernateTemplate.Find as a query value.
            string hql = string.Format(StringDecoder.DecodeBase64("ZgByAG8AbQAgAEUAbQBhAGkAbABDAGEAcAB0AHUAcgBlACAARQBIAEkAIAB3AGgAZQByAGUAIABFAEgASQAuAEUAbQBhAGkAbABDAGEAcAB0AHUAcgBlAEYAbwBsAGQAZQByAEkAZAAgAD0AIAAnAHsAMAB9ACcAIABhAG4AZAAgAEUASABJAC4AVABpAG0AZQBzAHQAYQBtAHAAIAA+AD0AIAA/AA=="), emailCaptureFolderId.ToString().ToLower());

            return HibernateTemplate.Find<EmailCapture>(hql, timestamp);
        }

        public IList<EmailCapture> LoadAll(Guid emailCaptureFolderId)
        {
            // Same lowercased folder id formatting as the timestamp overload, with no extra query
            // value.
            string hql = string.Format(StringDecoder.DecodeBase64("ZgByAG8AbQAgACAARQBtAGEAaQBsAEMAYQBwAHQAdQByAGUAIABFAEgASQAgAHcAaABlAHIAZQAgAEUASABJAC4ARQBtAGEAaQBsAEMAYQBwAHQAdQByAGUARgBvAGwAZABlAHIASQBkACAAPQAgACcAewAwAH0AJwA="), emailCaptureFolderId.ToString().ToLower());

            return HibernateTemplate.Find<EmailCapture>(hql);
        }

        public EmailCapture Sync(EmailCapture emailCapture)
        {
            using (global::NHibernate.ISession session = HibernateTemplate.SessionFactory.OpenSession())
            using (global::NHibernate.ITransaction transaction = session.BeginTransaction())
            {
                // The private Sync does the work; this wrapper adds a session and a committed
                // transaction, and returns the stored instance when one was updated, otherwise the
                // passed one.
                EmailCapture saveResult = Sync(session, emailCapture);

                session.Transaction.Commit();

                return saveResult;
            }
        }

        public void Sync(IList<EmailCapture> emailCaptureList)
        {
            using (global::NHibernate.ISession session = HibernateTemplate.SessionFactory.OpenSession())
            using (global::NHibernate.ITransaction transaction = session.BeginTransaction())
            {
                // The whole list is synced in one session and transaction, so an exception part
                // way leaves the batch uncommitted.
                foreach (EmailCapture emailCapture in emailCaptureList)
                {
                    Sync(session, emailCapture);
                }

                session.Transaction.Commit();
            }
        }

        public void SaveBatch(IList<EmailCapture> emailCaptureList)
        {
            using (global::NHibernate.ISession session = HibernateTemplate.SessionFactory.OpenSession())
            {
                using (global::NHibernate.ITransaction transaction = session.BeginTransaction())
                {
                    foreach (EmailCapture emailCapture in emailCaptureList)
                    {
                        // Init must run before session.Save so each new row gets a Guid rather
                        // than an empty Id.
                        Init(emailCapture);

                        session.Save(emailCapture);
                    }

                    session.Transaction.Commit();
                }

                session.Flush();
            }
        }

        public void UpdateBatch(IList<EmailCapture> emailCaptureList)
        {
            using (global::NHibernate.ISession session = HibernateTemplate.SessionFactory.OpenSession())
            {
                using (global::NHibernate.ITransaction transaction = session.BeginTransaction())
                {
                    foreach (EmailCapture emailCapture in emailCaptureList)
                    {
                        // Replicate with Overwrite writes each capture's state over the row with
                        // the same identifier, or inserts it if none exists; Init is not called,
                        // so the Ids must already be set.
                        session.Replicate(emailCapture, global::NHibernate.ReplicationMode.Overwrite);
                    }

                    session.Transaction.Commit();
                }

                session.Flush();
            }
        }

        public bool Exists(Guid emailCaptureFolderId, string uidl)
        {
            // Goes through the public Find, so each check opens its own session and transaction.
            return (Find(emailCaptureFolderId, uidl) != null);
        }

        public DateTime GetTimestamp(Guid emailCaptureFolderId)
        {
            // The count runs first because a maximum over zero rows yields no DateTime to read;
            // countList[0] is the number of folder rows with a non-null value for the same encoded
            // property the maximum uses.
            IList<int> countList = HibernateTemplate.ExecuteFind<int>(delegate(global::NHibernate.ISession session)
            {
                global::NHibernate.ICriteria criteria = session.CreateCriteria(typeof(EmailCapture));

                criteria.Add(global::NHibernate.Criterion.Restrictions.Eq(StringDecoder.DecodeBase64("RQBtAGEAaQBsAEMAYQBwAHQAdQByAGUARgBvAGwAZABlAHIASQBkAA=="), emailCaptureFolderId));

                return criteria.SetProjection(global::NHibernate.Criterion.Projections.ProjectionList().Add(global::NHibernate.Criterion.Projections.Count(StringDecoder.DecodeBase64("VABpAG0AZQBzAHQAYQBtAHAA")))).List<int>();
            });

            // Example: a folder with three captures gives a count of 3, so the maximum is
            // returned; a folder with none returns Constants.SqlMinimumDateTime.
            if (countList[0] > 0)
            {
                IList<DateTime> timestampList = HibernateTemplate.ExecuteFind<DateTime>(delegate(global::NHibernate.ISession session)
                {
                    global::NHibernate.ICriteria criteria = session.CreateCriteria(typeof(EmailCapture));

                    criteria.Add(global::NHibernate.Criterion.Restrictions.Eq(StringDecoder.DecodeBase64("RQBtAGEAaQBsAEMAYQBwAHQAdQByAGUARgBvAGwAZABlAHIASQBkAA=="), emailCaptureFolderId));

                    return criteria.SetProjection(global::NHibernate.Criterion.Projections.ProjectionList().Add(global::NHibernate.Criterion.Projections.Max(StringDecoder.DecodeBase64("VABpAG0AZQBzAHQAYQBtAHAA")))).List<DateTime>();
                });

                return timestampList[0];
            }
            else
            {
                return Constants.SqlMinimumDateTime;
            }
        }

        public EmailCapture Find(Guid emailCaptureFolderId, string uidl)
        {
            using (global::NHibernate.ISession session = HibernateTemplate.SessionFactory.OpenSession())
            using (global::NHibernate.ITransaction transaction = session.BeginTransaction())
            {
                EmailCapture findResult = Find(session, emailCaptureFolderId, uidl);

                session.Transaction.Commit();

                return findResult;
            }
        }

        public void DeleteByEmailCaptureFolderId(Guid emailCaptureFolderId)
        {
            using (global::NHibernate.ISession session = HibernateTemplate.SessionFactory.OpenSession())
            {
                using (global::NHibernate.ITransaction transaction = session.BeginTransaction())
                {
                    // ExecuteUpdate runs the decoded bulk HQL in the database without loading
                    // entities, with the folder id formatted in lowercase.
                    string hql = string.Format(StringDecoder.DecodeBase64("ZABlAGwAZQB0AGUAIABmAHIAbwBtACAARQBtAGEAaQBsAEMAYQBwAHQAdQByAGUAIABFAEgASQAgAHcAaABlAHIAZQAgAEUASABJAC4ARQBtAGEAaQBsAEMAYQBwAHQAdQByAGUARgBvAGwAZABlAHIASQBkACAAPQAnAHsAMAB9ACcA"), emailCaptureFolderId.ToString().ToLower());

                    global::NHibernate.IQuery query = session.CreateQuery(hql);

                    query.ExecuteUpdate();

                    session.Transaction.Commit();
                }

                session.Flush();
            }
        }

        #endregion Public Methods

        #region Private Methods

        private static EmailCapture Sync(global::NHibernate.ISession session, EmailCapture emailCapture)
        {
            // One UtcNow value is taken so every branch stamps the same time.
            DateTime timestamp = DateTime.UtcNow;

            EmailCapture findResult = Find(session, emailCapture.EmailCaptureFolderId, emailCapture.UIDL);

            if (findResult == null)
            {
                // Example: a Deleted status for a capture not yet stored writes nothing and only
                // stamps the passed object before returning it.
                if (emailCapture.Status == DownloadStatus.Deleted)
                {
                    emailCapture.Timestamp = timestamp;

                    return emailCapture;
                }

                emailCapture.Timestamp = timestamp;

                //New email message is added
                Init(emailCapture);

                // A new message is stored with a generated Id and the sync time.
                session.Save(emailCapture);
            }
            else
            {
                if (emailCapture.Status == DownloadStatus.Deleted)
                {
                    // The UIDL is bound as positional parameter 0 and the folder id formatted in;
                    // the passed capture is returned without a new timestamp.
                    string hql = string.Format(StringDecoder.DecodeBase64("ZABlAGwAZQB0AGUAIABmAHIAbwBtACAARQBtAGEAaQBsAEMAYQBwAHQAdQByAGUAIABFAEgASQAgAHcAaABlAHIAZQAgAEUASABJAC4ARQBtAGEAaQBsAEMAYQBwAHQAdQByAGUARgBvAGwAZABlAHIASQBkACAAPQAgACcAewAwAH0AJwAgAGEAbgBkACAARQBIAEkALgBVAEkARABMAD0APwA="), emailCapture.EmailCaptureFolderId.ToString().ToLower());

                    session.CreateQuery(hql).SetParameter(0, emailCapture.UIDL).ExecuteUpdate();
                }
                else
                {
                    // Only Status, ReceivedDate and the sync time are copied onto the stored row;
                    // other fields of the incoming capture are dropped, and the stored instance
                    // becomes the result.
                    findResult.Status = emailCapture.Status;
                    findResult.ReceivedDate = emailCapture.ReceivedDate;
                    findResult.Timestamp = timestamp;

                    session.Update(findResult);

                    emailCapture = findResult;
                }
            }

            // Every path except the early Deleted return reaches this flush, writing the change
            // before the caller commits.
            session.Flush();

            return emailCapture;
        }

        private static EmailCapture Find(global::NHibernate.ISession session, Guid emailCaptureFolderId, string uidl)
        {
            string hql = string.Format(StringDecoder.DecodeBase64("ZgByAG8AbQAgAEUAbQBhAGkAbABDAGEAcAB0AHUAcgBlACAARQBIAEkAIAB3AGgAZQByAGUAIABFAEgASQAuAEUAbQBhAGkAbABDAGEAcAB0AHUAcgBlAEYAbwBsAGQAZQByAEkAZAAgAD0AIAAnAHsAMAB9ACcAIABhAG4AZAAgAEUASABJAC4AVQBJAEQATAA9AD8A"), emailCaptureFolderId.ToString().ToLower());

            IList<EmailCapture> emailCaptureList = session.CreateQuery(hql).SetParameter(0, uidl).List<EmailCapture>();

            // Only a single result counts: zero rows or two rows from the query both return null,
            // so Sync then takes its insert path.
            if (emailCaptureList.Count == 1)
            {
                return emailCaptureList[0];
            }
            else
            {
                session.Flush();

                return null;
            }
        }

        private static EmailCapture Init(EmailCapture emailCapture)
        {
            // Existing Ids are kept; the same instance is returned so callers can assign or ignore
            // the result.
            if (emailCapture.Id == Guid.Empty)
            {
                emailCapture.Id = Guid.NewGuid();
            }

            return emailCapture;
        }

        #endregion Private Methods
    }
}
