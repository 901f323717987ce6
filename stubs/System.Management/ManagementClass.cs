// Stand-in for WMI's System.Management, which throws NotImplementedException under Mono. It holds
// only what OddishClientLib calls, and answers Win32_NetworkAdapterConfiguration from the
// machine's network interfaces.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public IEnumerable<ManagementObject> GetInstances()
        {
            // Unlike WMI, which returns the instances of any existing class, this throws
            // NotSupportedException for every class except Win32_NetworkAdapterConfiguration.
            if ("Win32_NetworkAdapterConfiguration" != this.path)
            {
                throw new NotSupportedException("the stand-in knows no WMI class " + this.path);
            }
            return NetworkInterface.GetAllNetworkInterfaces().Select(adapter => new ManagementObject(new Dictionary<string, object>
            {
                ["IPEnabled"] = OperationalStatus.Up == adapter.OperationalStatus
                    && NetworkInterfaceType.Loopback != adapter.NetworkInterfaceType
                    && adapter.GetIPProperties().UnicastAddresses.Any(a => AddressFamily.InterNetwork == a.Address.AddressFamily),
                ["MacAddress"] = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))),
            })).ToList();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return this.properties[propertyName]; }
        }
    }
}
