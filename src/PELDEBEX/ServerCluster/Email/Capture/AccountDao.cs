/*
 * Persists Account entities through the generic EntityObjectDao base and keeps each email address
 * on one account, except UserAccount.OutlookSyncEmailAddress, which is exempt. Save and Update
 * look up a stored account by address and throw ApplicationException on a clash. Each then calls
 * Serialize on the account before handing it to the base class. Queries run as LINQ over
 * GetQueryable, and DeleteByUserId reuses LoadAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.EntityObject;

namespace PELDEBEX.ServerCluster.Email.Capture
{
    public class AccountDao : EntityObjectDao<Account>, IAccountDao
    {
        #region Constructors

        public AccountDao()
        {
        }

        #endregion Constructors

        #region Public Methods

        public override Account Save(Account account)
        {
            //get the duplicates to eliminate invalid state
            if (string.Compare(account.EmailAddress, UserAccount.OutlookSyncEmailAddress, true) != 0)
            {
                Account entity = FindByEmailAddress(account.EmailAddress);

                // Any stored match rejects the save, including a row with the same Id, so Save
                // only succeeds for an address no stored account uses.
                if (entity != null)
                {
                    throw new ApplicationException(string.Format(StringDecoder.DecodeBase64("ewAwAH0AIABhAGwAcgBlAGEAZAB5ACAAZQB4AGkAcwB0AHMALgA="), account.EmailAddress));
                }
            }

            account.Serialize();

            base.Save(account);

            return account;
        }

        public override void Update(Account account)
        {
            //get the duplicates to eliminate invalid state
            if (string.Compare(account.EmailAddress, UserAccount.OutlookSyncEmailAddress, true) != 0)
            {
                Account entity = FindByEmailAddress(account.EmailAddress);

                // A match on the account's own Id is allowed, so updating an account without
                // changing its address passes.
                if (entity != null && entity.Id != account.Id)
                {
                    throw new ApplicationException(string.Format(StringDecoder.DecodeBase64("ewAwAH0AIABhAGwAcgBlAGEAZAB5ACAAZQB4AGkAcwB0AHMALgA="), account.EmailAddress));
                }
            }

            account.Serialize();

            base.Update(account);
        }

        #endregion Public Methods

        #region Account Queries

        public IList<Account> LoadAll(Guid userId)
        {
            return (from account in GetQueryable()
                    where account.UserId == userId
                    select account).ToList<Account>();
        }

        public Account FindByEmailAddress(string emailAddress)
        {
            // A null or empty address returns null without a query, so Save and Update then see no
            // clash.
            if (!string.IsNullOrEmpty(emailAddress))
            {
                // SingleOrDefault throws if more than one account holds the address.
                return (from account in GetQueryable()
                        where account.EmailAddress == emailAddress
                        select account).SingleOrDefault<Account>();
            }
            else
            {
                return null;
            }
        }

        public bool IsServerIdInUse(Guid emailServerId)
        {
            return (from account in GetQueryable()
                    where account.IncomingServer.Id == emailServerId ||
                          account.OutgoingServer.Id == emailServerId
                    select account).Any();
        }

        public void DeleteByUserId(Guid userId)
        {
            // Each account is deleted through the base Delete one at a time; a user with no
            // accounts deletes nothing.
            IList<Account> list = LoadAll(userId);

            foreach (Account entity in list)
            {
                Delete(entity);
            }
        }

        #endregion Account Queries
    }
}
