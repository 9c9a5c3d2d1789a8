/*
 * Declares the Account store: save and update one, list and delete by user, find by address, and
 * check whether any account uses a server.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.EntityObject;

namespace PELDEBEX.ServerCluster.Email.Capture
{
    public interface IAccountDao
    {
        Account Save(Account account);

        void Update(Account account);

        IList<Account> LoadAll(Guid userId);

        Account FindByEmailAddress(string emailAddress);

        bool IsServerIdInUse(Guid emailServerId);

        void DeleteByUserId(Guid userId);
    }
}
