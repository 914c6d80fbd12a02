/*
 * Turns shorthand operations into store calls and stored documents into response objects. Creation
 * builds a new ApplicationShorthand keyed by its handle, which lets get and delete work from the
 * handle alone. Listing maps each stored shorthand to an ApplicationShorthandResponse. The manager
 * keeps no state beyond its store.
 */
using Welravo.Shared.Contracts.Shorthand;
using Welravo.Shared.DB;
using Welravo.Shared.DB.Applications;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welravo.Shared.Logic.Apps
{
    public class AppShorthandManager : IAppShorthandManager
    {
        private IAppShorthandStore _appShorthandStore;

        public AppShorthandManager(IAppShorthandStore appShorthandStore)
        {
            _appShorthandStore = appShorthandStore;
        }

        public async Task<ApplicationShorthandResponse> CreateAppShorthandAsync(string handle, string accountId, string appName, string traceId)
        {
            // Id and PartitionKey are both the handle, so a handle names exactly one document.
            // CreatedAt and LastUpdatedAt each read the clock separately, so they can differ by a
            // few ticks.
            ApplicationShorthand appShortHandCreationRequest = new()
            {
                AccountId = accountId,
                AppName = appName,
                Handle = handle,
                CreatedAt = DateTime.UtcNow,
                Id = handle,
                LastUpdatedAt = DateTime.UtcNow,
                UpdateReason = "Creation",
                PartitionKey = handle
            };
            // Wraps the document the store returns, not the request object.
            return new ApplicationShorthandResponse(await this._appShorthandStore.CreateAppShorthandAsync(appShortHandCreationRequest, traceId));
        }

        public Task DeleteAppShorthandAsync(string handle, string traceId)
        {
            // Returns the store's task without awaiting it, so the task and any exception it
            // carries reach the caller unchanged.
            return this._appShorthandStore.DeleteAppShorthandAsync(handle, traceId);
        }

        public async Task<ApplicationShorthandResponse> GetAppShorthandAsync(string handle, string traceId)
        {
            return new ApplicationShorthandResponse(await this._appShorthandStore.GetAppShorthandAsync(handle, traceId));
        }

        public async Task<List<ApplicationShorthandResponse>> GetAppShorthandsForAccountAsync(string accountId, string traceId)
        {
            var shorthands = await this._appShorthandStore.GetAppShorthandsForAccountAsync(accountId, traceId);
            var response = new List<ApplicationShorthandResponse>();
            // Copies the shorthands in store order; if the store returns no items, the result is
            // an empty list, not null.
            foreach (var shorthand in shorthands)
            {
                response.Add(new ApplicationShorthandResponse(shorthand));
            }
            return response;
        }

        public async Task<List<ApplicationShorthandResponse>> GetAppShorthandsForAppAsync(string accountId, string appName, string traceId)
        {
            var shorthands =  await this._appShorthandStore.GetAppShorthandsForAppAsync(accountId, appName, traceId);
            var response = new List<ApplicationShorthandResponse>();
            foreach(var shorthand in shorthands)
            {
                response.Add(new ApplicationShorthandResponse(shorthand));
            }
            return response;
        }
    }
}
