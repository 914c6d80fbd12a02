 /*
  * Keeps worker heartbeats in memory, grouped by account and then by worker instance id, and caps
  * how many workers may be active in one account at a time. RecordHeartbeatAsync handles one
  * recording at a time behind a semaphore. It asks GetActiveWorkersAsync for the account's live
  * workers, rejects a newcomer once the configured limit is reached, and otherwise stores a fresh
  * timestamped heartbeat. A worker counts as active only while its latest heartbeat is under 30
  * seconds old; older entries stay in the dictionaries and are filtered out when read.
  */
 using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Welravo.Shared.Models;

namespace Welravo.Shared
{
    public class InMemoryWorkerTracker : IWorkerTracker
    {

        #region "Private fields"
        // collects heartbeats for each active worker against each account
        private ConcurrentDictionary<string, ConcurrentDictionary<string, WorkerHeartbeat>> _workerHeartbeats = 
            new ConcurrentDictionary<string, ConcurrentDictionary<string, WorkerHeartbeat>>();        
        
        // to synchronize the creation of new heartbeat dictionaries
        private object _lockHeartbeatCollectionCreation = new object();
        // to check the limit and record a heartbeat as one step
        private SemaphoreSlim _lockHeartbeatRecording = new SemaphoreSlim(1);
        private IConfiguration _configuration;
        #endregion

        #region Constructors
        
        public InMemoryWorkerTracker(IConfiguration configuration)
        {
            _configuration = configuration;
        }
        #endregion

        #region Public Methods
        public async Task<WorkerHeartbeat> RecordHeartbeatAsync(string accountId, WorkerInfo workerInfo)
        {
            // The account match ignores case, but the path accountId exactly as given is the key
            // used below, so "ABC" and "abc" land in different buckets.
            if (!accountId.Equals(workerInfo.AccountId, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("AccountId from the path and from the worker heartbeat don't match.");
            }

            // Counting and writing must be one step; otherwise two new workers could both see one
            // active worker under a limit of 2, both be stored, and leave three.
            await _lockHeartbeatRecording.WaitAsync();
            try
            {
                // Besides counting, this call creates the account's inner dictionary when it is
                // missing, which the indexer write below relies on.
                var activeWorkers = await GetActiveWorkersAsync(accountId);
             
                // Falls back to 2 when "Limits:WorkersPerAccount" isn't set. With a limit of 2 and
                // active instances A and B, a heartbeat from A passes because A is already listed,
                // while one from C throws.
                var maxWorkersPerAccount = _configuration.GetValue<int>("Limits:WorkersPerAccount", 2);

                // if the count of active workers is at the limit, allow the update only if the incoming worker is one of the already
                // active workers
                if (activeWorkers.Count >= maxWorkersPerAccount && 
                    activeWorkers.Where(w => w.WorkerInfo.InstanceId.Equals(workerInfo.InstanceId)).Count() == 0)
                {
                    throw new ArgumentException($"Reached limit of active workers connected to account. Limit is {maxWorkersPerAccount}");
                }

                var heartbeat = new WorkerHeartbeat()
                {
                    LastHeartbeatAt = DateTimeOffset.UtcNow,
                    WorkerInfo = workerInfo
                };

                // Replaces any earlier heartbeat of the same instance, so each instance holds one
                // entry.
                _workerHeartbeats[accountId][workerInfo.InstanceId] = heartbeat;

                return heartbeat;
            }
            finally
            {
                _lockHeartbeatRecording.Release();
            }
        }

        public Task<List<WorkerHeartbeat>> GetActiveWorkersAsync(string accountId)
        {
            // The outer check skips the lock once the account exists. The inner check stops two
            // first callers from both assigning, since the later assignment would replace a
            // dictionary that may already hold heartbeats.
            if (!_workerHeartbeats.ContainsKey(accountId))
            {
                lock (_lockHeartbeatCollectionCreation)
                {
                    if (!_workerHeartbeats.ContainsKey(accountId))
                    {
                        _workerHeartbeats[accountId] = new ConcurrentDictionary<string, WorkerHeartbeat>();
                    }
                }
            }

            var accountLevelHeartbeats = _workerHeartbeats[accountId];

            if (accountLevelHeartbeats.Count == 0)
            {
                return Task.FromResult(new List<WorkerHeartbeat>());
            }

            return Task.FromResult(accountLevelHeartbeats
                .Where(entry => DateTimeOffset.UtcNow.Subtract(entry.Value.LastHeartbeatAt) < TimeSpan.FromSeconds(30)) // send workers that are alive
                .Select(entry => entry.Value)
                .ToList());
        }
        #endregion
    }
}
