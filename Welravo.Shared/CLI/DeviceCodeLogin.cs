/*
 * Asks DeviceCodeUrl for a device code, prints the verification url and user code, then polls
 * TokenUrl until an id_token comes back. The Lazy makes every caller await one shared task, so a
 * failed sign-in is not retried: each later caller gets the same exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Seven.Common.Models.Services;

namespace Welravo.Shared.CLI
{
    /// <summary>
    /// Signs the user in, once, through the OAuth device authorization flow (RFC 8628) of the Login settings.
    /// </summary>
    public class DeviceCodeLogin
    {
        private Lazy<Task<string>> _idToken = new Lazy<Task<string>>(SignInAsync);

        public Task<string> GetIdTokenAsync()
        {
            return _idToken.Value;
        }

        private static async Task<string> SignInAsync()
        {
            var login = CLIHelper.Configuration.GetSection("Login");
            using var httpClient = new HttpClient();
            var deviceCode = await PostFormAsync(httpClient, login["DeviceCodeUrl"], new Dictionary<string, string>()
            {
                ["client_id"] = login["ClientId"],
                ["scope"] = "openid email"
            });

            Console.WriteLine($"To sign in, open {deviceCode["verification_url"]} and enter the code {deviceCode["user_code"]}");

            // The cast throws when the answer has no interval. Polls start that many seconds
            // apart, for example 5, and become 10 after one slow_down.
            var interval = (int)deviceCode["interval"];
            while (true)
            {
                var token = await PostFormAsync(httpClient, login["TokenUrl"], new Dictionary<string, string>()
                {
                    ["client_id"] = login["ClientId"],
                    ["device_code"] = (string)deviceCode["device_code"],
                    ["grant_type"] = "urn:ietf:params:oauth:grant-type:device_code"
                });

                if (token["id_token"] != null)
                {
                    return (string)token["id_token"];
                }

                // slow_down: keep polling, 5 seconds further apart (RFC 8628, 3.5)
                if ((string)token["error"] == "slow_down")
                {
                    interval += 5;
                }
                else if ((string)token["error"] != "authorization_pending")
                {
                    // An answer with neither id_token nor error also ends here, because a null
                    // error matches neither case.
                    throw new ServiceException(new ErrorResponse() { StatusCode = 401, Message = $"Sign-in failed : {token["error"]}" });
                }

                await Task.Delay(TimeSpan.FromSeconds(interval));
            }
        }

        /// <summary>
        /// The body is parsed whatever the status, because the token endpoint sends its pending and
        /// slow_down answers with an HTTP error status and a JSON error field. A body that is not a
        /// JSON object throws.
        /// </summary>
        private static async Task<JObject> PostFormAsync(HttpClient httpClient, string url, Dictionary<string, string> form)
        {
            var response = await httpClient.PostAsync(url, new FormUrlEncodedContent(form));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}
