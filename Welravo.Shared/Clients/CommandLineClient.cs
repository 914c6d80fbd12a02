/*
 * Each typed leader client derives from this class and only chooses the method, path and body.
 * SendAsync sends through the given HttpClient, reads the whole answer as text and returns it
 * deserialized as T, so T must match the leader's JSON.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seven.Common.Models.Services;

namespace Welravo.Shared.Clients
{
    /// <summary>
    /// Calls the leader's API of one version; a non-2xx answer is thrown as a ServiceException.
    /// </summary>
    public class CommandLineClient
    {
        public delegate Task<T> HandleCommandAsync<T>();

        private HttpClient _httpClient;
        private string _baseUrl;

        public CommandLineClient(HttpClient httpClient, string leaderUrl, string version)
        {
            _httpClient = httpClient;
            _baseUrl = $"{leaderUrl.TrimEnd('/')}/v{version}";
        }

        protected async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, _baseUrl + path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            var response = await _httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // An empty error body deserializes to null and falls back to a blank
                // ErrorResponse, and a body that is not JSON throws a JsonReaderException instead.
                // The HTTP status always overrides any StatusCode in the body.
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(content) ?? new ErrorResponse();
                errorResponse.StatusCode = (int)response.StatusCode;
                throw new ServiceException(errorResponse);
            }

            return JsonConvert.DeserializeObject<T>(content);
        }
    }
}
