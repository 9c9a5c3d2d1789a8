/*
 * Declares the store for captured messages, each found by folder id and UIDL. It covers single and
 * batch writes, deletes by list or by folder, and loading a folder whole or since a timestamp.
 * Sync takes one message or a list, and GetTimestamp gives a folder's latest Timestamp.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.EntityObject;

namespace PELDEBEX.ServerCluster.Email.Capture
{
    public interface IEmailCaptureDao
    {
        EmailCapture Save(EmailCapture emailCapture);

        void SaveBatch(IList<EmailCapture> emailCaptureList);

        void UpdateBatch(IList<EmailCapture> emailCaptureList);

        void DeleteBatch(IList<EmailCapture> emailCaptureList);

        void DeleteByEmailCaptureFolderId(Guid emailCaptureFolderId);

        IList<EmailCapture> LoadAll(Guid emailCaptureFolderId);

        IList<EmailCapture> LoadAll(Guid emailCaptureFolderId, DateTime timestamp);

        EmailCapture Find(Guid emailCaptureFolderId, string uidl);

        bool Exists(Guid emailCaptureFolderId, string uidl);

        EmailCapture Sync(EmailCapture emailCapture);

        void Sync(IList<EmailCapture> emailCaptureList);

        DateTime GetTimestamp(Guid emailCaptureFolderId);
    }
}
