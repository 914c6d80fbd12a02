// Stand-in for the maker's Seven.Common library (no registry serves it): only the members Welravo calls.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.Cosmos;
using Microsoft.Azure.Cosmos.Linq;
using Microsoft.Extensions.Logging;
using Seven.Common.Models.DB;

namespace Seven.Common.Logic.DB
{
    /// <summary>
    /// Stores documents of one type in one Cosmos DB container.
    /// </summary>
    public class BasicDBClient<T> where T : BaseCosmosDBDocument
    {
        protected CosmosClient _cosmosClient;
        protected string _databaseName;
        protected string _collectionName;
        protected ILogger _logger;

        public BasicDBClient(CosmosClient cosmosClient, string databaseName, string collectionName, ILogger logger)
        {
            _cosmosClient = cosmosClient;
            _databaseName = databaseName;
            _collectionName = collectionName;
            _logger = logger;
        }

        private Container Container => _cosmosClient.GetContainer(_databaseName, _collectionName);

        protected async Task<T> CreateDocumentAsync(T document, string traceId)
        {
            _logger.LogInformation($"{traceId} - creating document in {_collectionName}");
            return (await Container.CreateItemAsync(document, new PartitionKey(document.PartitionKey))).Resource;
        }

        protected async Task<T> GetDocumentAsync(string id, string partitionKey, string traceId)
        {
            _logger.LogInformation($"{traceId} - reading document {id} from {_collectionName}");
            return (await Container.ReadItemAsync<T>(id, new PartitionKey(partitionKey))).Resource;
        }

        protected async Task DeleteDocumentAsync(string id, string partitionKey, string traceId)
        {
            _logger.LogInformation($"{traceId} - deleting document {id} from {_collectionName}");
            await Container.DeleteItemAsync<T>(id, new PartitionKey(partitionKey));
        }

        protected async Task<List<T>> GetDocumentsAsync(string operationName, string traceId, IQueryable<T> query, string owner)
        {
            _logger.LogInformation($"{traceId} - {operationName} of {owner} from {_collectionName}");
            var documents = new List<T>();
            using var iterator = query.ToFeedIterator();
            while (iterator.HasMoreResults)
            {
                documents.AddRange(await iterator.ReadNextAsync());
            }
            return documents;
        }
    }
}
