/*
 * Stores the shorthand handles that point to web apps. A handle alone identifies one for reading
 * or deleting, while lists are taken per account or per app of an account.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welravo.Shared.DB.Applications
{
    public interface IAppShorthandStore
    {
        Task<ApplicationShorthand> CreateAppShorthandAsync(ApplicationShorthand shorthand, string traceId);

        Task DeleteAppShorthandAsync(string handle, string traceId);

        Task<ApplicationShorthand> GetAppShorthandAsync(string handle, string traceId);

        Task<List<ApplicationShorthand>> GetAppShorthandsForAccountAsync(string accountId, string traceId);

        Task<List<ApplicationShorthand>> GetAppShorthandsForAppAsync(string accountId, string appName, string traceId);
    }
}
