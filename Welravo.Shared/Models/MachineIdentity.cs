/*
 * Pairs a machine's name with its IP address, both kept as strings.
 */
namespace Welravo.Shared.Models
{
    public class MachineIdentity
    {
        public string MachineName { get; set; }
        
        public string MachineIPAddress { get; set; }
    }    
}
