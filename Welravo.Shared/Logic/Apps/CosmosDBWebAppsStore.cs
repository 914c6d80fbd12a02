/*
 * Persists web application details in a Cosmos DB container through BasicDBClient. Single-document
 * calls pass the app name and account id to the base methods, and the listing runs a LINQ query
 * over documents with a matching account. Each CosmosException is rethrown as a new one whose
 * message names the operation, app and account, while the status code, sub-status, activity id and
 * request charge are copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welravo.Shared.DB;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Logging;
using Seven.Common.Logic.DB;

namespace Welravo.Shared.Logic.Apps
{
    public class CosmosDBWebAppsStore : BasicDBClient<WebApplicationDetail>, IAppsStore<WebApplicationDetail>
    {

        public CosmosDBWebAppsStore(CosmosClient cosmosClient, string databaseName, string collectionName, ILogger logger) :
            base(cosmosClient, databaseName, collectionName, logger)
        { }

        public async Task<WebApplicationDetail> CreateAppAsync(WebApplicationDetail appCreationRequest, string traceId)
        {
            try
            {
                // Nothing here fills in an id or timestamps; the document goes to the base exactly
                // as given.
                return await base.CreateDocumentAsync(appCreationRequest, traceId);
            }
            catch (CosmosException cosmosException)
            {
                throw new CosmosException(
                    message: GetExceptionMessage("create", appCreationRequest.AccountId, appCreationRequest.ApplicationName, traceId, cosmosException),
                    statusCode: cosmosException.StatusCode,
                    subStatusCode: cosmosException.SubStatusCode,
                    activityId: cosmosException.ActivityId,
                    requestCharge: cosmosException.RequestCharge);
            }
        }

        public async Task DeleteAppAsync(string accountId, string appName, string traceId)
        {
            try
            {
                // Passes the app name and account id in that order, the same pairing GetAppAsync
                // uses, so a document is read and deleted with one key pair.
                await base.DeleteDocumentAsync(appName, accountId, traceId);
            }
            catch (CosmosException cosmosException)
            {
                throw new CosmosException(
                    message: GetExceptionMessage("delete", accountId, appName, traceId, cosmosException),
                    statusCode: cosmosException.StatusCode,
                    subStatusCode: cosmosException.SubStatusCode,
                    activityId: cosmosException.ActivityId,
                    requestCharge: cosmosException.RequestCharge);
            }
        }

        public async Task<WebApplicationDetail> GetAppAsync(string accountId, string appName, string traceId)
        {
            try
            {
                return await base.GetDocumentAsync(appName, accountId, traceId);
            }
            catch (CosmosException cosmosException)
            {

                // A missing app keeps its 404 NotFound status, with a message such as "Failed to
                // get web app : web on account acc due to status code : NotFound."
                throw new CosmosException(
                    message: GetExceptionMessage("get", accountId, appName, traceId, cosmosException),
                    statusCode: cosmosException.StatusCode,
                    subStatusCode: cosmosException.SubStatusCode,
                    activityId: cosmosException.ActivityId,
                    requestCharge: cosmosException.RequestCharge);
            }
        }

        public async Task<List<WebApplicationDetail>> GetAppsAsync(string accountId, string traceId)
        {
            try
            {
                // Scan is enabled so the account filter can run over the container; synchronous
                // execution is allowed and no continuation token is given.
                IQueryable<WebApplicationDetail> query = this._cosmosClient.GetContainer(this._databaseName, this._collectionName)
                    .GetItemLinqQueryable<WebApplicationDetail>(true, null, new QueryRequestOptions
                    {
                        EnableScanInQuery = true
                    })
                    .Where(webapp => webapp.AccountId == accountId);
                return await base.GetDocumentsAsync("list web apps", traceId, query, accountId);
            }
            catch (CosmosException cosmosException)
            {
                // Passes "all" as the app name, so the message reads "Failed to list web app : all
                // on account ...".
                throw new CosmosException(
                    message: GetExceptionMessage("list", accountId, "all", traceId, cosmosException),
                    statusCode: cosmosException.StatusCode,
                    subStatusCode: cosmosException.SubStatusCode,
                    activityId: cosmosException.ActivityId,
                    requestCharge: cosmosException.RequestCharge);
            }
        }

        /// <summary>
        /// Shared by all four operations; the text puts the app before the account.
        /// </summary>
        private string GetExceptionMessage(string operationName, string accountId, string appName, string traceId, CosmosException ex)
        {
            return $"Failed to {operationName} web app : {appName} " +
                $"on account {accountId} due to status code : {ex.StatusCode}.";
        }
    }
}
