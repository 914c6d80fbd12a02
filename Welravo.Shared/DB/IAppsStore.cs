/*
 * Stores one kind of application detail, keyed by account id and app name. The leader uses it with
 * WebApplicationDetail, kept in Cosmos DB or on disk.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welravo.Shared.DB
{
    public interface IAppsStore<T> where T : ApplicationDetail
    {
        Task<T> CreateAppAsync(T applicationDetail, string traceId);

        Task DeleteAppAsync(string accountId, string appName, string traceId);

        Task<T> GetAppAsync(string accountId, string appName, string traceId);

        Task<List<T>> GetAppsAsync(string accountId, string traceId);
    }
}
