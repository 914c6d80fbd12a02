/*
 * Persists each application as a JSON file named "<accountId>.<appName>.json" in one base
 * directory, so the account and name together pick the file. Every operation first takes a shared
 * semaphore. This keeps each check-then-act sequence in this process from interleaving with
 * another call, such as the existence check before a create or the read, change and rewrite in
 * RegisterMachineAsync. Get, register and delete throw ArgumentException when the file is missing,
 * and create throws it when the file already exists.
 */
using Welravo.Shared.DB;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Welravo.Shared.Logic
{
    public class DiskBasedApplicationStore<T> : IAppsStore<T> where T : ApplicationDetail
    {
        string _baseDirectoryPath;
        /// <summary>
        /// Static fields belong to each closed generic type, so every instance with the same type
        /// argument shares this one lock, while a store for a different T gets its own.
        /// </summary>
        static SemaphoreSlim _lock = new SemaphoreSlim(1);
        public DiskBasedApplicationStore(string baseDirectoryPath) 
        {
            _baseDirectoryPath = baseDirectoryPath;
        }

        public async Task<T> RegisterMachineAsync(string accountId, string name, string machineName) 
        {
            var pathOfApp = GetApplicationPathOnDisk(accountId, name);
            try
            {
                await _lock.WaitAsync();
                if (!File.Exists(pathOfApp))
                {
                    throw new ArgumentException($"Application with name {name} does not exist.");
                }

                var fileContents = await File.ReadAllTextAsync(pathOfApp);
                var app = JsonConvert.DeserializeObject<T>(fileContents);
                // The whole record is read, changed in memory and written back. Holding the lock
                // across these steps keeps two concurrent registrations from each rewriting the
                // file with only their own machine added.
                app.AllowedMachines.Add(machineName);

                await File.WriteAllTextAsync(pathOfApp, JsonConvert.SerializeObject(app));
                return app;
            }
            finally 
            {
                _lock.Release();
            }
        }

        public Task DisableApplicationAsync(string name) 
        {
            throw new NotImplementedException();
        }

        public Task EnableApplicationAsync(string name) 
        {
            throw new NotImplementedException();
        }

        // apps are keyed by account: the same name may stand in several accounts
        private string GetApplicationPathOnDisk(string accountId, string appName) 
        {
            // With base "/data", account "abc" and app "shop" this yields "/data//abc.shop.json".
            return _baseDirectoryPath + "//" + accountId + "." + appName + ".json";
        }

        #region AppsDB methods

        public async Task<T> GetAppAsync(string accountId, string appName, string traceId)
        {
            var pathOfApp = GetApplicationPathOnDisk(accountId, appName);
            try
            {
                await _lock.WaitAsync();
                if (!File.Exists(pathOfApp))
                {
                    throw new ArgumentException($"Application with name {appName} does not exist.");
                }

                var fileContents = await File.ReadAllTextAsync(pathOfApp);                
                return JsonConvert.DeserializeObject<T>(fileContents);
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task<List<T>> GetAppsAsync(string accountId, string traceId)
        {            
            List<T> appList = new List<T>();
            try
            {
                await _lock.WaitAsync();
                // The pattern "abc.*.json" matches "abc.shop.json" but not "abcd.shop.json",
                // because the dot right after the account id is part of the pattern. An account
                // with no apps gives an empty list.
                var files = Directory.GetFiles(_baseDirectoryPath, accountId + ".*.json");
                foreach (var file in files) 
                {
                    var appDetail = JsonConvert.DeserializeObject<T>(await File.ReadAllTextAsync(file));
                    appList.Add(appDetail);
                }

                return appList;
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task<T> CreateAppAsync(T applicationDetail, string traceId)
        {
            var pathOfApp = GetApplicationPathOnDisk(applicationDetail.AccountId, applicationDetail.ApplicationName);
            try
            {
                await _lock.WaitAsync();
                if (File.Exists(pathOfApp))
                {
                    throw new ArgumentException($"Application with name {applicationDetail.ApplicationName} already exists.");
                }

                await File.WriteAllTextAsync(pathOfApp, JsonConvert.SerializeObject(applicationDetail));
                return applicationDetail;
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task DeleteAppAsync(string accountId, string appName, string traceId)
        {
            var pathOfApp = GetApplicationPathOnDisk(accountId, appName);
            try
            {
                await _lock.WaitAsync();
                if (!File.Exists(pathOfApp))
                {
                    throw new ArgumentException($"Application with name {appName} does not exist.");
                }
                File.Delete(pathOfApp);
            }
            finally
            {
                _lock.Release();
            }
        }
        #endregion

       
    }
}
