/*
 * Marks a captured message as Downloaded, the enum's default value, or Deleted.
 */
namespace PELDEBEX.ServerCluster.EntityObject
{
    public enum DownloadStatus
    {
        Downloaded,
        Deleted
    }
}
