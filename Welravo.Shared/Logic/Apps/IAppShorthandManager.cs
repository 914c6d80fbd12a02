/*
 * Contract for shorthand handle operations: create, delete and fetch by handle, and list by
 * account or by account and app. Each operation takes a trace id, and results come back as
 * response objects rather than stored documents.
 */
using Welravo.Shared.Contracts.Shorthand;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welravo.Shared.Logic.Apps
{
    public interface IAppShorthandManager
    {
        Task<ApplicationShorthandResponse> CreateAppShorthandAsync(string handle, string accountId, string appName, string traceId);

        Task DeleteAppShorthandAsync(string handle, string traceId);

        Task<ApplicationShorthandResponse> GetAppShorthandAsync(string handle, string traceId);

        Task<List<ApplicationShorthandResponse>> GetAppShorthandsForAccountAsync(string accountId, string traceId);

        Task<List<ApplicationShorthandResponse>> GetAppShorthandsForAppAsync(string accountId, string appName, string traceId);
    }
}
