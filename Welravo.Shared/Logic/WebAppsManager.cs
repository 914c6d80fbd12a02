/*
 * Turns a web app creation request into a WebApplicationDetail and stores it through the injected
 * IAppsStore. Reading, listing and deleting pass straight through to the same store.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welravo.Shared.Contracts;
using Welravo.Shared.DB;

namespace Welravo.Shared.Logic
{
    public class WebAppsManager : IWebAppsManager
    {
        IAppsStore<WebApplicationDetail> _webAppsStore;
        public WebAppsManager(IAppsStore<WebApplicationDetail> webAppsStore)
        {
            _webAppsStore = webAppsStore;
        }        
        public Task<WebApplicationDetail> CreateWebAppAsync(WebAppCreationRequest webAppCreationRequest, string traceId)
        {
            // Every new web app starts Enabled and typed as a stateless API, with both timestamps
            // set to now and update reason "Creation"; the other fields are copied from the
            // request.
            var web = new WebApplicationDetail()
            {
                AccountId = webAppCreationRequest.AccountId,
                ApplicationName = webAppCreationRequest.ApplicationName,
                CreatedAt = DateTimeOffset.UtcNow,
                Description = webAppCreationRequest.Description,
                Language = webAppCreationRequest.Language,
                LastUpdatedAt = DateTimeOffset.UtcNow,
                PathPrefix = webAppCreationRequest.PathPrefix,
                Port = webAppCreationRequest.Port,
                Protocol = webAppCreationRequest.Protocol,
                State = ApplicationState.Enabled,
                Type = ApplicationType.StatelessAPI,
                UpdateReason = "Creation",                
                PartitionKey = webAppCreationRequest.AccountId,
                Id = webAppCreationRequest.ApplicationName
            };

            return _webAppsStore.CreateAppAsync(web, traceId);
        }

        public Task DeleteWebAppAsync(string accountId, string webAppName, string traceId)
        {
            return _webAppsStore.DeleteAppAsync(accountId, webAppName, traceId);
        }

        public Task<WebApplicationDetail> GetWebAppAsync(string accountId, string webAppName, string traceId)
        {
            return _webAppsStore.GetAppAsync(accountId, webAppName, traceId);
        }

        public Task<List<WebApplicationDetail>> GetWebAppsAsync(string accountId, string traceId)
        {
            return _webAppsStore.GetAppsAsync(accountId, traceId);
        }       
    }
}
