/*
 * Request body that carries only the identifier of a device.
 */
using Seven.Common.Models.Services;

namespace Welravo.Shared.Contracts
{
    public class PickRequest
    {
        public string DeviceId { get; set; }
    }
}
