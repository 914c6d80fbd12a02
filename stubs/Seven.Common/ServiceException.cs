// Stand-in for the maker's Seven.Common library (no registry serves it): only the members Welravo calls.
using System;
using Newtonsoft.Json;

namespace Seven.Common.Models.Services
{
    /// <summary>
    /// The error body a service answers with: {"statusCode": N, "message": "..."}.
    /// </summary>
    public class ErrorResponse
    {
        [JsonProperty(PropertyName = "statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// A failed call to a service.
    /// </summary>
    public class ServiceException : Exception
    {
        public ErrorResponse ErrorResponse { get; }

        public ServiceException(ErrorResponse errorResponse) : base($"{errorResponse.StatusCode} : {errorResponse.Message}")
        {
            ErrorResponse = errorResponse;
        }
    }
}
