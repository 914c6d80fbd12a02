using System;

namespace Welravo.Shared.Models
{
    /// <summary>
    /// Models the details 
    /// </summary>
    public class RequestDetails
    {
        /// <summary>
        /// Path of the web api for which logs are being captured.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Who initiated this incoming request.
        /// </summary>
        public string Referer { get; set; }

        /// <summary>
        /// When did the request occur.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; } 
    }
}
