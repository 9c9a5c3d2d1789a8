/*
 * Declares saving, updating and deleting AccountServer entities, which Account entities point to.
 */
using PELDEBEX.ServerCluster.EntityObject;

namespace PELDEBEX.ServerCluster.Email.Capture
{
    public interface IAccountServerDao
    {
        AccountServer Save(AccountServer accountServer);

        void Update(AccountServer accountServer);

        void Delete(AccountServer accountServer);
    }
}
