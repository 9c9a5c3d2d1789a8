/*
 * Tests AccountDao and AccountServerDao against the database that the NHibernate configuration
 * points to, through one shared HibernateTemplate. Each test makes fresh user ids and Guid-based
 * addresses, so rows left by other tests or runs do not disturb its checks. Accounts are saved
 * with a Port setting so their SettingsXml can be checked after a reload.
 */
using System;
using System.Linq;
using PELDEBEX.ServerCluster.Email.Capture;
using PELDEBEX.ServerCluster.EntityObject;
using Spring.Data.NHibernate.Generic;
using Xunit;

namespace PELDEBEX.ServerCluster.Tests
{
    public class AccountDaoTests
    {
        // the session factory and HibernateTemplate as the example joins them
        internal static readonly HibernateTemplate Template = new HibernateTemplate(new global::NHibernate.Cfg.Configuration().Configure().BuildSessionFactory());

        private readonly AccountDao accountDao = new AccountDao { HibernateTemplate = Template };

        /// <summary>
        /// Saves an account for the given user with a unique address and Port set to 110. A null
        /// server leaves both server references empty.
        /// </summary>
        private Account NewAccount(Guid userId, AccountServer server = null)
        {
            Account account = new Account { UserId = userId, EmailAddress = Guid.NewGuid() + "@example.com", IncomingServer = server, OutgoingServer = server };
            account.Settings["Port"] = "110";
            return accountDao.Save(account);
        }

        [Fact]
        public void SavedAccountIsFoundByAddressAndEmptyAddressFindsNothing()
        {
            Account account = NewAccount(Guid.NewGuid());

            Account found = accountDao.FindByEmailAddress(account.EmailAddress);

            Assert.Equal(account.Id, found.Id);
            // SettingsXml must contain the Port value, so Save is expected to serialize Settings
            // before storing.
            Assert.Contains("110", found.SettingsXml);
            // An empty address matches no stored account, so the lookup returns null rather than
            // throwing.
            Assert.Null(accountDao.FindByEmailAddress(""));
        }

        [Fact]
        public void SaveRefusesAStoredAddressButNotTheOutlookSyncAddress()
        {
            Account account = NewAccount(Guid.NewGuid());

            // A second account with an already stored address must throw ApplicationException,
            // even for a different user.
            Assert.Throws<ApplicationException>(() => accountDao.Save(new Account { UserId = Guid.NewGuid(), EmailAddress = account.EmailAddress }));
            Guid userId = Guid.NewGuid();
            // The special address saved twice for one user succeeds, which gives that user two
            // accounts.
            accountDao.Save(new Account { UserId = userId, EmailAddress = UserAccount.OutlookSyncEmailAddress });
            accountDao.Save(new Account { UserId = userId, EmailAddress = UserAccount.OutlookSyncEmailAddress });
            Assert.Equal(2, accountDao.LoadAll(userId).Count);
        }

        [Fact]
        public void UpdateStoresChangeAndRefusesAnotherAccountsAddress()
        {
            Account account = NewAccount(Guid.NewGuid());
            Account other = NewAccount(Guid.NewGuid());

            // The changed Port reaches the store only if Update serializes Settings again, which
            // the next assert checks.
            account.Settings["Port"] = "995";
            accountDao.Update(account);
            Assert.Contains("995", accountDao.FindByEmailAddress(account.EmailAddress).SettingsXml);
            account.EmailAddress = other.EmailAddress;
            // Taking another account's address makes this a duplicate, which Update must refuse.
            Assert.Throws<ApplicationException>(() => accountDao.Update(account));
        }

        [Fact]
        public void LoadAllListsOnlyTheUsersAccounts()
        {
            Guid userId = Guid.NewGuid();
            Account first = NewAccount(userId);
            Account second = NewAccount(userId);
            NewAccount(Guid.NewGuid());

            // Both sides are ordered by Id, so the assert does not depend on the order LoadAll
            // returns.
            Assert.Equal(new[] { first.Id, second.Id }.OrderBy(id => id), accountDao.LoadAll(userId).Select(account => account.Id).OrderBy(id => id));
        }

        [Fact]
        public void IsServerIdInUseAsIncomingOrOutgoingServer()
        {
            AccountServerDao accountServerDao = new AccountServerDao { HibernateTemplate = Template };
            AccountServer incoming = accountServerDao.Save(new AccountServer());
            AccountServer outgoing = accountServerDao.Save(new AccountServer());
            AccountServer unused = accountServerDao.Save(new AccountServer());
            // One account splits the two servers, so each id is found through only one of the two
            // references.
            accountDao.Save(new Account { UserId = Guid.NewGuid(), EmailAddress = Guid.NewGuid() + "@example.com", IncomingServer = incoming, OutgoingServer = outgoing });

            Assert.True(accountDao.IsServerIdInUse(incoming.Id));
            Assert.True(accountDao.IsServerIdInUse(outgoing.Id));
            Assert.False(accountDao.IsServerIdInUse(unused.Id));
        }

        [Fact]
        public void DeleteByUserIdRemovesOnlyThatUsersAccounts()
        {
            AccountServer server = new AccountServerDao { HibernateTemplate = Template }.Save(new AccountServer());
            Guid userId = Guid.NewGuid();
            Guid otherUserId = Guid.NewGuid();
            // Two accounts belong to userId and one to otherUserId, all on one server; afterwards
            // only the other user's account may remain.
            NewAccount(userId, server);
            NewAccount(userId, server);
            NewAccount(otherUserId, server);

            accountDao.DeleteByUserId(userId);

            Assert.Empty(accountDao.LoadAll(userId));
            Assert.Single(accountDao.LoadAll(otherUserId));
        }

        [Fact]
        public void AccountServerDaoSavesUpdatesAndDeletes()
        {
            AccountServerDao accountServerDao = new AccountServerDao { HibernateTemplate = Template };
            AccountServer server = accountServerDao.Save(new AccountServer());

            accountServerDao.Update(server);
            // Each check opens its own session, so Get reads from the database rather than from a
            // cache that a DAO session filled.
            using (global::NHibernate.ISession session = Template.SessionFactory.OpenSession())
            {
                Assert.NotNull(session.Get<AccountServer>(server.Id));
            }

            accountServerDao.Delete(server);
            using (global::NHibernate.ISession session = Template.SessionFactory.OpenSession())
            {
                Assert.Null(session.Get<AccountServer>(server.Id));
            }
        }
    }
}
