/*
 * Web app operations for the leader. Before CreateWebAppAsync, the leader fills AccountId and
 * ApplicationName from the route and calls Validate, and it wraps the details it reads back in
 * WebAppDetailResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welravo.Shared.Contracts;
using Welravo.Shared.DB;

namespace Welravo.Shared.Logic
{
    public interface IWebAppsManager
    {
        Task<WebApplicationDetail> CreateWebAppAsync(WebAppCreationRequest webAppCreationRequest, string traceId);

        Task DeleteWebAppAsync(string accountId, string webAppName, string traceId);

        Task<WebApplicationDetail> GetWebAppAsync(string accountId, string webAppName, string traceId);

        Task<List<WebApplicationDetail>> GetWebAppsAsync(string accountId, string traceId);
    }
}
