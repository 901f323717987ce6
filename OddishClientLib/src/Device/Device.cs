/*
 * Collects the machine's IPv4 address and a network adapter's MAC address once and serves them as
 * a cached DeviceInfo, which serializes to JSON with snake_case keys. Both lookups turn any
 * failure into an empty string rather than throwing.
 */
using System;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace OddishClientLib.Device
{
    public static class Device
    {
        private static DeviceInfo _deviceInfo;

        public static DeviceInfo DeviceInfo
        {
            get
            {
                // After the first read the same object is returned, including any empty values
                // from a failed lookup; nothing refreshes it.
                if (_deviceInfo != null)
                {
                    return _deviceInfo;
                }
                _deviceInfo = new DeviceInfo
                {
                    IpAddress = GetIpAddress(),
                    MacAddress = GetMacAddress()
                };
                return _deviceInfo;
            }
        }

        private static string GetIpAddress()
        {
            try
            {
                // Takes the first IPv4 entry for this host's own name; IPv6 addresses are skipped,
                // so a host with only IPv6 gives "".
                foreach (var address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (AddressFamily.InterNetwork.Equals(address.AddressFamily))
                    {
                        return address.ToString();
                    }
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        private static string GetMacAddress()
        {
            try
            {
                var macAddress = "";
                var adapterClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                // The first adapter in WMI enumeration order with IPEnabled true wins, so with
                // several active adapters the result depends on that order.
                foreach (ManagementObject adapter in adapterClass.GetInstances())
                {
                    if ((bool) adapter["IPEnabled"])
                    {
                        macAddress = adapter["MacAddress"].ToString();
                        break;
                    }
                }
                return macAddress;
            }
            catch
            {
                return "";
            }
        }
    }

    [KnownType(typeof(DeviceInfo))]
    public class DeviceInfo
    {
        [JsonProperty(PropertyName = "ip_address")]
        public string IpAddress { get; set; }
        [JsonProperty(PropertyName = "mac_address")]
        public string MacAddress { get; set; }
    }
}
