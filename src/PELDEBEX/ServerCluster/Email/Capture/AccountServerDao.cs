/*
 * Gives AccountServer entities the inherited EntityObjectDao persistence, adding nothing but an
 * empty constructor.
 */
using PELDEBEX.ServerCluster.EntityObject;

namespace PELDEBEX.ServerCluster.Email.Capture
{
    public class AccountServerDao : EntityObjectDao<AccountServer>, IAccountServerDao
    {
        #region Constructors

        public AccountServerDao()
        {
        }

        #endregion Constructors
    }
}
