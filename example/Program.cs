/*
 * Builds one NHibernate session factory and HibernateTemplate and gives the template to all three
 * DAOs. It then runs a short scenario: it stores a server and an account that uses it, and seeds
 * two captured messages in a new folder. Next it syncs a changed list against those messages.
 * Last, it prints what the folder holds and its latest timestamp.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Email.Capture;
using PELDEBEX.ServerCluster.EntityObject;
using Spring.Data.NHibernate.Generic;

namespace PELDEBEX.ServerCluster.Example
{
    public class Program
    {
        public static void Main()
        {
            // what the server's container does: one session factory, one HibernateTemplate for the DAOs
            HibernateTemplate template = new HibernateTemplate(new global::NHibernate.Cfg.Configuration().Configure().BuildSessionFactory());
            AccountServerDao accountServerDao = new AccountServerDao { HibernateTemplate = template };
            AccountDao accountDao = new AccountDao { HibernateTemplate = template };
            EmailCaptureDao emailCaptureDao = new EmailCaptureDao { HibernateTemplate = template };

            // The server is saved first, so the account refers to a stored server that already has
            // an Id.
            AccountServer server = accountServerDao.Save(new AccountServer());
            Account account = new Account { UserId = Guid.NewGuid(), EmailAddress = Guid.NewGuid() + "@example.com", IncomingServer = server, OutgoingServer = server };
            accountDao.Save(account);
            Console.WriteLine("account {0} uses server {1}: {2}", account.EmailAddress, server.Id, accountDao.IsServerIdInUse(server.Id));

            Guid folderId = Guid.NewGuid();
            emailCaptureDao.SaveBatch(new List<EmailCapture>
            {
                new EmailCapture { EmailCaptureFolderId = folderId, UIDL = "changed", ReceivedDate = DateTime.UtcNow, Timestamp = DateTime.UtcNow },
                new EmailCapture { EmailCaptureFolderId = folderId, UIDL = "deleted", ReceivedDate = DateTime.UtcNow, Timestamp = DateTime.UtcNow }
            });
            // Sync gets one unseen UIDL, one seeded UIDL with a ReceivedDate a day older, and one
            // seeded UIDL marked Deleted. Going by the EmailCaptureDao tests, the first is stored,
            // the second is updated and restamped, and the third is removed.
            emailCaptureDao.Sync(new List<EmailCapture>
            {
                new EmailCapture { EmailCaptureFolderId = folderId, UIDL = "new", ReceivedDate = DateTime.UtcNow },
                new EmailCapture { EmailCaptureFolderId = folderId, UIDL = "changed", ReceivedDate = DateTime.UtcNow.AddDays(-1) },
                new EmailCapture { EmailCaptureFolderId = folderId, UIDL = "deleted", Status = DownloadStatus.Deleted }
            });

            foreach (EmailCapture emailCapture in emailCaptureDao.LoadAll(folderId))
            {
                Console.WriteLine("{0} {1} received {2:u} stamped {3:u}", emailCapture.UIDL, emailCapture.Status, emailCapture.ReceivedDate, emailCapture.Timestamp);
            }

            // Going by the tests, this is the latest Timestamp stored in the folder.
            Console.WriteLine("folder {0} timestamp {1:u}", folderId, emailCaptureDao.GetTimestamp(folderId));
        }
    }
}
