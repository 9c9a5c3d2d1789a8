/*
 * Holds a fixed address that AccountDao.Save, per the tests, lets one user store twice.
 */
namespace PELDEBEX.ServerCluster.EntityObject
{
    public static class UserAccount
    {
        public static readonly string OutlookSyncEmailAddress = StringDecoder.DecodeBase64("bwB1AHQAbABvAG8AawBzAHkAbgBjAEAAbABvAGMAYQBsAGgAbwBzAHQA");
    }
}
