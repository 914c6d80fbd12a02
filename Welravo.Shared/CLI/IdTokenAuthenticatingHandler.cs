/*
 * Gets the singleton DeviceCodeLogin that CLIHelper.SetupLogin registers, so each request awaits
 * the same cached sign-in task. If the sign-in fails, the request throws and nothing is sent.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Welravo.Shared.CLI
{
    /// <summary>
    /// Sends the signed-in user's id token as the bearer of each request.
    /// </summary>
    public class IdTokenAuthenticatingHandler : DelegatingHandler
    {
        private DeviceCodeLogin _login;

        public IdTokenAuthenticatingHandler(DeviceCodeLogin login)
        {
            _login = login;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _login.GetIdTokenAsync());
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
