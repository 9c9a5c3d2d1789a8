/*
 * EmailCapture records one message of a capture folder, found by folder id and UIDL, with its
 * status, received date and a Timestamp.
 */
using System;

namespace PELDEBEX.ServerCluster.EntityObject
{
    public class EmailCapture
    {
        public Guid Id { get; set; }

        public Guid EmailCaptureFolderId { get; set; }

        public string UIDL { get; set; }

        public DownloadStatus Status { get; set; }

        public DateTime ReceivedDate { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
