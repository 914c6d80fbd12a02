/*
 * Keeps accounts in an Azure Cosmos DB container through the BasicDBClient<Account> base, which
 * performs the document create, read and delete. Each operation catches a CosmosException and
 * throws a new one whose message names the operation and the account. The new exception carries
 * over the status code, sub-status code, activity id and request charge, so callers can still
 * branch on the status code.
 */
using Welravo.Shared.DB;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Logging;
using Seven.Common.Logic.DB;

using System.Threading.Tasks;

namespace Welravo.Shared.Logic
{
    public class CosmosDBAccountStore : BasicDBClient<Account>, IAccountStore
    {
        public CosmosDBAccountStore(
            CosmosClient cosmosClient,
            string databaseName,
            string collectionName,
            ILogger logger) : base(cosmosClient, databaseName, collectionName, logger)
        {

        }

        public async Task<Account> CreateAccountAsync(Account account, string traceId)
        {
            try
            {
                return await base.CreateDocumentAsync(account, traceId);
            }
            catch (CosmosException ex)
            {
                throw new CosmosException(GetExceptionMessage("create", account.Id, traceId, ex),
                  ex.StatusCode, ex.SubStatusCode, ex.ActivityId, ex.RequestCharge);
            }
        }

        public async Task<Account> GetAccountByIdAsync(string accountId, string traceId)
        {
            try
            {
                // The account id is passed for both id arguments of the base call, as it is for
                // the delete below.
                return await base.GetDocumentAsync(accountId, accountId, traceId);
            }
            catch (CosmosException ex)
            {
                throw new CosmosException(GetExceptionMessage("get", accountId, traceId, ex),
                  ex.StatusCode, ex.SubStatusCode, ex.ActivityId, ex.RequestCharge);
            }
        }

      

        public async Task DeleteAccountByIdAsync(string accountId, string traceId)
        {
            try
            {
                await base.DeleteDocumentAsync(accountId, accountId, traceId);
            }
            catch (CosmosException ex)
            {
                throw new CosmosException(GetExceptionMessage("delete", accountId, traceId, ex),
                  ex.StatusCode, ex.SubStatusCode, ex.ActivityId, ex.RequestCharge);
            }
        }

        private string GetExceptionMessage(string operationName, string accountId, string traceId, CosmosException ex)
        {
            // A failed read of account "abc" that returned 404 yields "Failed to get account abc
            // due to status code : NotFound.", because the HttpStatusCode value prints by name.
            return $"Failed to {operationName} " +
                $"account {accountId} due to status code : {ex.StatusCode}.";
        }
    }
}
