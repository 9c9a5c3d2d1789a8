/*
 * Tests EmailCaptureDao on the template shared with AccountDaoTests. Each test instance gets a new
 * folder id, and NewMessage puts every message in that folder with the fixed Received date.
 * Queries by folder therefore see only the test's own rows. Uidls reduces a list to its sorted
 * UIDLs, so assertions ignore load order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Email.Capture;
using PELDEBEX.ServerCluster.EntityObject;
using Xunit;

namespace PELDEBEX.ServerCluster.Tests
{
    public class EmailCaptureDaoTests
    {
        /// <summary>
        /// Timestamps are derived from this fixed date by adding hours, so LoadAll and GetTimestamp
        /// comparisons have known answers.
        /// </summary>
        private static readonly DateTime Received = new DateTime(2026, 1, 2, 3, 4, 5);

        private readonly EmailCaptureDao emailCaptureDao = new EmailCaptureDao { HibernateTemplate = AccountDaoTests.Template };

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly Guid folderId = Guid.NewGuid();

        private EmailCapture NewMessage(string uidl, DateTime timestamp, DownloadStatus status = DownloadStatus.Downloaded)
        {
            return new EmailCapture { EmailCaptureFolderId = folderId, UIDL = uidl, Status = status, ReceivedDate = Received, Timestamp = timestamp };
        }

        private string[] Uidls(IEnumerable<EmailCapture> list)
        {
            return list.Select(emailCapture => emailCapture.UIDL).OrderBy(uidl => uidl).ToArray();
        }

        [Fact]
        public void SaveGivesANewIdAndFindAndExistsLookItUp()
        {
            EmailCapture saved = emailCaptureDao.Save(NewMessage("a", Received));

            // Save must assign an Id, because the entity was built with Guid.Empty.
            Assert.NotEqual(Guid.Empty, saved.Id);
            Assert.Equal(saved.Id, emailCaptureDao.Find(folderId, "a").Id);
            Assert.True(emailCaptureDao.Exists(folderId, "a"));
            Assert.Null(emailCaptureDao.Find(folderId, "b"));
            // Lookup uses folder and UIDL together: the stored UIDL in a fresh folder is not
            // found.
            Assert.False(emailCaptureDao.Exists(Guid.NewGuid(), "a"));
        }

        [Fact]
        public void SaveBatchAndLoadAllSinceATimestamp()
        {
            emailCaptureDao.SaveBatch(new List<EmailCapture> { NewMessage("a", Received), NewMessage("b", Received.AddHours(1)) });

            Assert.Equal(new[] { "a", "b" }, Uidls(emailCaptureDao.LoadAll(folderId)));
            // With a at Received and b one hour later, loading since Received plus one hour
            // returns only b. The bound is inclusive, and earlier rows are left out.
            Assert.Equal(new[] { "b" }, Uidls(emailCaptureDao.LoadAll(folderId, Received.AddHours(1))));
        }

        [Fact]
        public void UpdateBatchOverwritesStoredMessages()
        {
            EmailCapture saved = emailCaptureDao.Save(NewMessage("a", Received));

            // A detached entity carrying the saved Id replaces the stored row; only Status differs
            // from what was saved.
            emailCaptureDao.UpdateBatch(new List<EmailCapture> { new EmailCapture { Id = saved.Id, EmailCaptureFolderId = folderId, UIDL = "a", Status = DownloadStatus.Deleted, ReceivedDate = Received, Timestamp = Received } });

            Assert.Equal(DownloadStatus.Deleted, emailCaptureDao.Find(folderId, "a").Status);
        }

        [Fact]
        public void DeleteBatchAndDeleteByFolderRemoveOnlyTheirMessages()
        {
            EmailCapture a = emailCaptureDao.Save(NewMessage("a", Received));
            emailCaptureDao.Save(NewMessage("b", Received));
            // A message in another folder shows that deleting by folder stays inside folderId.
            EmailCapture other = emailCaptureDao.Save(new EmailCapture { EmailCaptureFolderId = Guid.NewGuid(), UIDL = "c", ReceivedDate = Received, Timestamp = Received });

            emailCaptureDao.DeleteBatch(new List<EmailCapture> { a });
            Assert.Equal(new[] { "b" }, Uidls(emailCaptureDao.LoadAll(folderId)));

            emailCaptureDao.DeleteByEmailCaptureFolderId(folderId);
            Assert.Empty(emailCaptureDao.LoadAll(folderId));
            Assert.True(emailCaptureDao.Exists(other.EmailCaptureFolderId, "c"));
        }

        [Fact]
        public void SyncStoresNewUpdatesKnownAndRemovesDeleted()
        {
            emailCaptureDao.SaveBatch(new List<EmailCapture> { NewMessage("known", Received), NewMessage("gone", Received) });
            // Set one second back, so stamps written during the syncs below compare as later.
            DateTime before = DateTime.UtcNow.AddSeconds(-1);

            // Items arrive with DateTime.MinValue timestamps; the asserts below expect Sync to
            // overwrite them with the current time.
            emailCaptureDao.Sync(new List<EmailCapture>
            {
                NewMessage("new", DateTime.MinValue),
                NewMessage("gone", DateTime.MinValue, DownloadStatus.Deleted)
            });
            EmailCapture changed = NewMessage("known", DateTime.MinValue);
            changed.ReceivedDate = Received.AddDays(1);
            emailCaptureDao.Sync(changed);
            // An unknown UIDL marked Deleted is not stored, yet the returned entity is still
            // stamped.
            EmailCapture unknown = emailCaptureDao.Sync(NewMessage("unknown", DateTime.MinValue, DownloadStatus.Deleted));

            // gone is removed because it came in marked Deleted, while known and new remain.
            Assert.Equal(new[] { "known", "new" }, Uidls(emailCaptureDao.LoadAll(folderId)));
            EmailCapture known = emailCaptureDao.Find(folderId, "known");
            Assert.Equal(Received.AddDays(1), known.ReceivedDate);
            Assert.True(known.Timestamp > before);
            Assert.True(emailCaptureDao.Find(folderId, "new").Timestamp > before);
            Assert.True(unknown.Timestamp > before);
        }

        [Fact]
        public void GetTimestampGivesTheLatestOrTheSqlMinimum()
        {
            // An empty folder yields the SQL minimum date rather than DateTime.MinValue.
            Assert.Equal(Constants.SqlMinimumDateTime, emailCaptureDao.GetTimestamp(folderId));

            emailCaptureDao.SaveBatch(new List<EmailCapture> { NewMessage("a", Received), NewMessage("b", Received.AddHours(1)) });

            // With a at Received and b at Received plus one hour, b's stamp is the latest and is
            // returned.
            Assert.Equal(Received.AddHours(1), emailCaptureDao.GetTimestamp(folderId));
        }
    }
}
