/*
 * Holds static helpers for converting between an email and its account id, reading the email claim
 * from an ID token, and reading the caller's IP address from an HttpContext. It also prints
 * command results for console apps.
 */
using Welravo.Shared.Clients;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using System.Net.NetworkInformation;
using Google.Apis.Auth;
using Microsoft.Extensions.Configuration;
using Seven.Common.Models.Services;

namespace Welravo.Shared.Utilities
{
    #region NetworkUtilities
    
    /// <summary>
    /// Util methods meant for common use
    /// </summary>
    public static partial class WelravoFunctions
    {
        public static string ConvertEmailToAccountId(string email)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(email));
        }

        public static string ConvertAccountIdToEmail(string accountId)
        {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(accountId));
        }

        public static string GetEmailFromIdToken(string idToken)
        {
            // Returns the value of the first "email" claim in the parsed token. A token without
            // one makes First throw InvalidOperationException.
            return new JwtSecurityTokenHandler().ReadJwtToken(idToken).Claims.First(claim => claim.Type == "email").Value;
        }

        public static string GetIncomingRequestorsIpAddress(this HttpContext context)
        {
            return context.Connection.RemoteIpAddress.MapToIPv4().ToString();
        }
        #endregion

        #region Console Apps
        public static void HandleSuccessfulAPIResponse<T>(T response)
        {
            Console.WriteLine();
            Console.WriteLine(JsonConvert.SerializeObject(response, Formatting.Indented));
            Console.WriteLine();
        }

        /// <summary>
        /// Any exception from the command is caught and printed, not rethrown, so the caller
        /// carries on the same way whether the command failed or not.
        /// </summary>
        public static async Task HandleCommandLineAsync<T>(CommandLineClient.HandleCommandAsync<T> execution)
        {
            try
            {                
                HandleSuccessfulAPIResponse(await execution.Invoke());
            }
            catch (Exception ex)
            {
                HandleFailedAPIResponse(ex);
            }
        }

        public static void HandleFailedAPIResponse(Exception ex)
        {
            Console.WriteLine();
            // A ServiceException prints its ErrorResponse as indented JSON; any other exception
            // prints only its message.
            Console.WriteLine(ex is ServiceException serviceException ?
                JsonConvert.SerializeObject(serviceException.ErrorResponse, Formatting.Indented) :
                $"Failed with error : {ex.Message}");
            Console.WriteLine();
        }
        #endregion
    }
}
