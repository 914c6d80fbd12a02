/*
 * Persists each account as a JSON file named after its id in a base directory, serialized with
 * Newtonsoft.Json. One semaphore per store instance serializes creates and reads, so an existence
 * check and the write that follows can't interleave with another call on the same instance.
 */
using Welravo.Shared.DB;
using Newtonsoft.Json;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Welravo.Shared.Logic
{
    public class DiskBasedAccountStore : IAccountStore
    {
        string _baseDirectoryPath;

        SemaphoreSlim _lock = new SemaphoreSlim(1); 
        public DiskBasedAccountStore(string baseDirectoryPath)
        {
            _baseDirectoryPath = baseDirectoryPath;
        }

        public async Task<Account> CreateAccountAsync(Account account, string traceId)
        {
            var pathOfAccount = GetAccountPathOnDisk(account.Id);
            try
            {
                await _lock.WaitAsync();
                // A second create for the same account id throws ArgumentException, with the trace
                // id and email in the message, and leaves the existing file untouched.
                if (File.Exists(pathOfAccount)) 
                {
                    throw new ArgumentException($"{traceId} - Account for email {account.Email} already exists.");
                }

                await File.WriteAllTextAsync(pathOfAccount, JsonConvert.SerializeObject(account));
                return account;
            } 
            finally
            {
                _lock.Release();
            }
        }

        public Task DeleteAccountByIdAsync(string accountId, string traceId)
        {
            throw new NotImplementedException();
        }

        public async Task<Account> GetAccountByIdAsync(string accountId, string traceId)
        {
            var pathOfAccount = GetAccountPathOnDisk(accountId);            
            try
            {
                await _lock.WaitAsync();                
                // A missing account file surfaces as the FileNotFoundException thrown by
                // File.ReadAllTextAsync.
                return JsonConvert.DeserializeObject<Account>(await File.ReadAllTextAsync(pathOfAccount));
            }
            finally
            {
                _lock.Release();
            }
        }

        private string GetAccountPathOnDisk(string accountId)
        {
            // With base "/data" and id "abc" this yields "/data//abc.json".
            return _baseDirectoryPath + "//" + accountId + ".json";
        }
    }
}
