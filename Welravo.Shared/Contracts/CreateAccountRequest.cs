/*
 * Request body for creating an account; its JSON id is always derived from the email and cannot be
 * set.
 */
using Welravo.Shared.Utilities;
using Newtonsoft.Json;

namespace Welravo.Shared.Contracts
{
    public class CreateAccountRequest
    {
        [JsonProperty(PropertyName = "id")]
        public string Id => WelravoFunctions.ConvertEmailToAccountId(Email);

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
    }
}
