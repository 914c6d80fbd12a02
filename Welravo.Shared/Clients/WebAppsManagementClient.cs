/*
 * Client for one account's web app routes: the apps themselves and the shorthand handles under
 * each app. Each method only builds a path under /accounts/{accountId}/webapps and passes it to
 * the base SendAsync.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Welravo.Shared.Contracts;
using Welravo.Shared.Contracts.Shorthand;

namespace Welravo.Shared.Clients
{
    public class WebAppsManagementClient : CommandLineClient
    {
        public WebAppsManagementClient(HttpClient httpClient, string leaderUrl, string version) : base(httpClient, leaderUrl, version)
        {
        }

        public Task<WebAppDetailResponse> CreateWebAppAsync(string accountId, string appName, WebAppCreationRequest creationRequest)
        {
            // The leader takes the account id and app name from this path, not from the body, and
            // validates the request before creating the app.
            return SendAsync<WebAppDetailResponse>(HttpMethod.Post, $"/accounts/{accountId}/webapps/{appName}", creationRequest);
        }

        public Task<WebAppDetailResponse> GetWebAppAsync(string accountId, string appName)
        {
            return SendAsync<WebAppDetailResponse>(HttpMethod.Get, $"/accounts/{accountId}/webapps/{appName}");
        }

        public Task<List<WebAppDetailResponse>> GetWebAppsAsync(string accountId)
        {
            return SendAsync<List<WebAppDetailResponse>>(HttpMethod.Get, $"/accounts/{accountId}/webapps");
        }

        public Task<List<ApplicationShorthandResponse>> GetWebAppShorthandsAsync(string accountId, string appName)
        {
            return SendAsync<List<ApplicationShorthandResponse>>(HttpMethod.Get, $"/accounts/{accountId}/webapps/{appName}/shorthands");
        }

        /// <summary>
        /// The shorthand methods take the handle first, then the account id and app name. All three
        /// are strings, so a swapped order still compiles.
        /// </summary>
        public Task<ApplicationShorthandResponse> GetWebAppShorthandAsync(string handle, string accountId, string appName)
        {
            return SendAsync<ApplicationShorthandResponse>(HttpMethod.Get, $"/accounts/{accountId}/webapps/{appName}/shorthands/{handle}");
        }

        public Task<ApplicationShorthandResponse> CreateWebAppShorthandAsync(string handle, string accountId, string appName)
        {
            // No body is sent; the handle in the path is enough. The leader reads the app first,
            // so creation fails when the app is missing.
            return SendAsync<ApplicationShorthandResponse>(HttpMethod.Post, $"/accounts/{accountId}/webapps/{appName}/shorthands/{handle}");
        }

        public Task DeleteWebAppShorthandAsync(string handle, string accountId, string appName)
        {
            // The leader answers 204 with no body, so the deserialized result is null.
            return SendAsync<object>(HttpMethod.Delete, $"/accounts/{accountId}/webapps/{appName}/shorthands/{handle}");
        }
    }
}
