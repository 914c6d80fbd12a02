/*
 * Builds a new account from a creation request and hands it to the injected account store. Lookups
 * and deletes pass straight through to that store with their trace id.
 */
using System;
using System.Threading.Tasks;
using Welravo.Shared.Contracts;
using Welravo.Shared.DB;

namespace Welravo.Shared.Logic
{
    public class AccountManager : IAccountManager
    {
        IAccountStore _accountStore;
        public AccountManager(IAccountStore accountStore)
        {
            _accountStore = accountStore;
        }        
        public Task<Account> CreateAccountAsync(CreateAccountRequest accountCreationRequest, string traceId)
        {
            // Each new account gets a fresh GUID string as its API key, the Free tier, creation
            // and update times of now, and the request's Id as partition key; whether a duplicate
            // is rejected is left to the store.
            var account = new Account()
            {
                Email = accountCreationRequest.Email,
                ApiKey = Guid.NewGuid().ToString(),
                AccountTier = AccountTier.Free,
                CreatedAt = DateTimeOffset.UtcNow,
                LastUpdatedAt = DateTimeOffset.UtcNow,
                UpdateReason = "AccountCreated",
                PartitionKey = accountCreationRequest.Id,
            };

            return _accountStore.CreateAccountAsync(account, traceId);
        }

        public Task DeleteAccountByIdAsync(string accountId, string traceId)
        {
            return _accountStore.DeleteAccountByIdAsync(accountId, traceId);
        }

        public Task<Account> GetAccountByIdAsync(string accountId, string traceId)
        {
            return _accountStore.GetAccountByIdAsync(accountId, traceId);
        }
    }
}
