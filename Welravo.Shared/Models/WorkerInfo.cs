/*
 * Describes a worker process and the device it runs on. Newtonsoft attributes bind each property
 * to a camelCase JSON name.
 */
using Newtonsoft.Json;


namespace Welravo.Shared.Models
{
    /// <summary>
    /// Models details about the device
    /// </summary>
    public class WorkerInfo
    {        
        /// <summary>
        /// Sent together with the instance id as headers on every call made through
        /// APIKeyAuthenticatingHandler.
        /// </summary>
        [JsonProperty(PropertyName = "deviceId")]
        public string DeviceId { get; set; }
        
        [JsonProperty(PropertyName = "nickName")]
        public string NickName { get; set; }

        /// <summary>
        /// Identifies the worker within its account. The in-memory tracker keys heartbeats by this
        /// id, and lets a worker already counted as active keep reporting once the limit is
        /// reached.
        /// </summary>
        [JsonProperty(PropertyName = "instanceId")]
        public string InstanceId { get; set; }

        /// <summary>
        /// Must match the account id a heartbeat is recorded under, ignoring case, or the tracker
        /// throws ArgumentException.
        /// </summary>
        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }

        [JsonProperty(PropertyName = "machineName")]
        public string MachineName { get; set; }

        [JsonProperty(PropertyName = "processorCount")]
        public int ProcessorCount { get; set; }

        [JsonProperty(PropertyName = "memoryInGB")]
        public string MemoryInGB { get; set; }

        [JsonProperty(PropertyName = "platform")]
        public string Platform { get; set; }

        [JsonProperty(PropertyName = "osVersion")]
        public string OSVersion { get; set; }

        [JsonProperty(PropertyName = "macAddress")]
        public string MACAddress { get; set; }

        [JsonProperty(PropertyName = "userName")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "userDomainName")]
        public string UserDomainName { get; set; }

        [JsonProperty(PropertyName = "hostName")]
        public string HostName { get; set; }

        [JsonProperty(PropertyName = "appName")]
        public string AppName { get; set; }                
    }
}
