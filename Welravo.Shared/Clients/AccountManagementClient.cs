/*
 * Client for the account routes of the leader. Each method only fills a path under /accounts, with
 * the account id inserted as given, and leaves the url prefix, the JSON and the error status to
 * CommandLineClient.SendAsync.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Welravo.Shared.Contracts;
using Welravo.Shared.Contracts.Shorthand;
using Welravo.Shared.Models;

namespace Welravo.Shared.Clients
{
    public class AccountManagementClient : CommandLineClient
    {
        public AccountManagementClient(HttpClient httpClient, string leaderUrl, string version) : base(httpClient, leaderUrl, version)
        {
        }

        public Task<AccountResponse> CreateAccountAsync(CreateAccountRequest createAccountRequest)
        {
            // Only creation sends a body. The leader reads the account id from that body and
            // checks it against the signed-in user.
            return SendAsync<AccountResponse>(HttpMethod.Post, "/accounts", createAccountRequest);
        }

        public Task<AccountResponse> GetAccountDetailsAsync(string accountId)
        {
            return SendAsync<AccountResponse>(HttpMethod.Get, $"/accounts/{accountId}");
        }

        public Task<List<WorkerHeartbeat>> GetActiveWorkersForAccountAsync(string accountId)
        {
            return SendAsync<List<WorkerHeartbeat>>(HttpMethod.Get, $"/accounts/{accountId}/workers");
        }

        public Task<List<ApplicationShorthandResponse>> GetAppShorthandsForAccountAsync(string accountId)
        {
            return SendAsync<List<ApplicationShorthandResponse>>(HttpMethod.Get, $"/accounts/{accountId}/shorthands");
        }
    }
}
