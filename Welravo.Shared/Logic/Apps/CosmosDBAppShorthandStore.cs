/*
 * Persists shorthand documents in a Cosmos DB container through the BasicDBClient base.
 * Single-document calls address a shorthand by its handle, used as both id and partition key. The
 * two list calls run LINQ queries filtered by account, and optionally by app name. Each method
 * catches CosmosException and rethrows a new one whose message names the operation and keys, while
 * copying the status code, sub-status, activity id and request charge so callers can still branch
 * on status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welravo.Shared.DB.Applications;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Logging;
using Seven.Common.Logic.DB;

namespace Welravo.Shared.Logic.Apps
{
    public class CosmosDBAppShorthandStore : BasicDBClient<ApplicationShorthand>, IAppShorthandStore
    {
        public CosmosDBAppShorthandStore(CosmosClient cosmosClient, string databaseName, string collectionName, ILogger logger) :
            base(cosmosClient, databaseName, collectionName, logger)
        { }


        public async Task<ApplicationShorthand> CreateAppShorthandAsync(ApplicationShorthand shorthand, string traceId)
        {
            try
            {
                // Cosmos DB reports a duplicate id in a partition as 409 Conflict, and that status
                // survives the rethrow below.
                return await base.CreateDocumentAsync(shorthand, traceId);
            }
            catch (CosmosException cosmosException)
            {
                // Only the message changes. For example, handle h1 on account acc and app web
                // failing with 409 gives "Failed to create handle : h1 on account acc and web due
                // to status code : Conflict."
                throw new CosmosException(
                    message: GetExceptionMessage("create", shorthand.Handle, shorthand.AccountId, shorthand.AppName, traceId, cosmosException),
                    statusCode: cosmosException.StatusCode,
                    subStatusCode: cosmosException.SubStatusCode,
                    activityId: cosmosException.ActivityId,
                    requestCharge: cosmosException.RequestCharge);
            }
        }

        public async Task DeleteAppShorthandAsync(string handle, string traceId)
        {
            try
            {
                // The handle fills both arguments because shorthands are created with id and
                // partition key equal to the handle.
                await base.DeleteDocumentAsync(handle, handle, traceId);
            }
            catch (CosmosException cosmosException)
            {
                throw new CosmosException(
                    message: GetExceptionMessage("delete", handle, traceId, cosmosException),
                    statusCode: cosmosException.StatusCode,
                    subStatusCode: cosmosException.SubStatusCode,
                    activityId: cosmosException.ActivityId,
                    requestCharge: cosmosException.RequestCharge);
            }
        }

        public async Task<ApplicationShorthand> GetAppShorthandAsync(string handle, string traceId)
        {
            try
            {

                // Cosmos DB reports a missing handle as 404 NotFound, and the rethrow keeps that
                // status.
                return await base.GetDocumentAsync(handle, handle, traceId);
            }
            catch (CosmosException cosmosException)
            {
                throw new CosmosException(
                    message: GetExceptionMessage("get", handle, traceId, cosmosException),
                    statusCode: cosmosException.StatusCode,
                    subStatusCode: cosmosException.SubStatusCode,
                    activityId: cosmosException.ActivityId,
                    requestCharge: cosmosException.RequestCharge);
            }
        }

        public async Task<List<ApplicationShorthand>> GetAppShorthandsForAccountAsync(string accountId, string traceId)
        {
            try
            {
                // true allows synchronous query execution, null starts with no continuation token,
                // and EnableScanInQuery lets the filter run where the index would not serve it.
                // The account filter cannot target a single partition, because partitions are
                // keyed by handle.
                IQueryable<ApplicationShorthand> query = this._cosmosClient.GetContainer(this._databaseName, this._collectionName)
                    .GetItemLinqQueryable<ApplicationShorthand>(true, null, new QueryRequestOptions
                    {
                        EnableScanInQuery = true
                    })
                    .Where(shorthand => shorthand.AccountId == accountId);
                return await base.GetDocumentsAsync("list shorthands", traceId, query, accountId);
            }
            catch (CosmosException cosmosException)
            {
                // The message names only the account, since a listing involves no single handle.
                throw new CosmosException(
                    message: $"Failed to list all handles on account : {accountId} due to status code : {cosmosException.StatusCode}",
                    statusCode: cosmosException.StatusCode,
                    subStatusCode: cosmosException.SubStatusCode,
                    activityId: cosmosException.ActivityId,
                    requestCharge: cosmosException.RequestCharge);
            }
        }

        public async Task<List<ApplicationShorthand>> GetAppShorthandsForAppAsync(string accountId, string appName, string traceId)
        {
            try
            {
                // Same query as the account listing with an added app-name match; both values must
                // be equal, and Cosmos DB compares strings case-sensitively.
                IQueryable<ApplicationShorthand> query = this._cosmosClient.GetContainer(this._databaseName, this._collectionName)
                    .GetItemLinqQueryable<ApplicationShorthand>(true, null, new QueryRequestOptions
                    {
                        EnableScanInQuery = true
                    })
                    .Where(shorthand => shorthand.AccountId == accountId && shorthand.AppName == appName);
                return await base.GetDocumentsAsync("list shorthands", traceId, query, accountId);
            }
            catch (CosmosException cosmosException)
            {
                throw new CosmosException(
                    message: $"Failed to list all handles on account : {accountId} and app : {appName} due to status code : {cosmosException.StatusCode}",
                    statusCode: cosmosException.StatusCode,
                    subStatusCode: cosmosException.SubStatusCode,
                    activityId: cosmosException.ActivityId,
                    requestCharge: cosmosException.RequestCharge);
            }
        }

        /// <summary>
        /// Message for calls that know the account and app; only create uses it, since it has the
        /// whole document at hand.
        /// </summary>
        private string GetExceptionMessage(string operationName, string handle, string accountId, string appName, string traceId, CosmosException ex)
        {
            return $"Failed to {operationName} handle : {handle} " +
                $"on account {accountId} and {appName} due to status code : {ex.StatusCode}.";
        }

        /// <summary>
        /// Handle-only message. The leading space in its second part yields two spaces before
        /// "due", as in "Failed to delete handle : h1  due to status code : NotFound."
        /// </summary>
        private string GetExceptionMessage(string operationName, string handle, string traceId, CosmosException ex)
        {
            return $"Failed to {operationName} handle : {handle} " +
                $" due to status code : {ex.StatusCode}.";
        }
    }
}
