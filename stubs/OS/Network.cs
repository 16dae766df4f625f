// Stand-in for the outside library's network adapter, Wi-Fi and WLAN helpers (Xmas12.OS.Network, .WIFI, .WLAN),
// read from System.Net.NetworkInformation. Radios cannot be switched here.
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xmas12.Log;

namespace Xmas12.OS.Network
{
    public static class NetWorkUtil
    {
        /// <summary>Ids of this machine's Ethernet adapters.</summary>
        public static IEnumerable<string> GetEthernetAdapterList() => All()
            .Where(n => Safe(() => n.NetworkInterfaceType.ToString().Contains("Ethernet"))).Select(n => n.Id).ToList();

        internal static NetworkInterface[] All()
        {
            try { return NetworkInterface.GetAllNetworkInterfaces(); }
            catch (Exception ex) { LogHelper.Error(ex); return new NetworkInterface[0]; }
        }

        /// <summary>The adapter whose id (braces ignored) or name matches, ignoring case.</summary>
        internal static NetworkInterface Find(string id) =>
            All().FirstOrDefault(n => new[] { n.Id, n.Name }.Any(x => string.Equals(x?.Trim('{', '}'), id?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase)));

        internal static T Safe<T>(Func<T> read)
        {
            try { return read(); } catch { return default; }
        }
    }

    /// <summary>One adapter's settings, read when built. What is unknown stays empty/false.</summary>
    public class EthernetClass
    {
        /// <summary>Raised when any adapter's address changes.</summary>
        public static event Action OnIPAddressChanged;

        static EthernetClass()
        {
            try { NetworkChange.NetworkAddressChanged += (s, e) => OnIPAddressChanged?.Invoke(); }
            catch (Exception ex) { LogHelper.Error(ex); }
        }

        public EthernetClass(string adapterIdOrGuid)
        {
            NetworkInterface n = NetWorkUtil.Find(adapterIdOrGuid);
            if (n == null) return;
            AdapterName = n.Name ?? "";
            AdapterEnabled = NetWorkUtil.Safe(() => n.OperationalStatus == OperationalStatus.Up);
            PhysicalAddress = NetWorkUtil.Safe(() => string.Join("-", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")))) ?? "";
            IPInterfaceProperties ip = NetWorkUtil.Safe(() => n.GetIPProperties());
            var v4 = NetWorkUtil.Safe(() => ip.UnicastAddresses.First(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
            IPEnabled = v4 != null;
            IpAddress = v4?.Address.ToString() ?? "";
            SubnetMask = NetWorkUtil.Safe(() => v4.IPv4Mask.ToString()) ?? "";
            Gateway = NetWorkUtil.Safe(() => ip.GatewayAddresses.First(g => g.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString()) ?? "";
            DhcpEnabled = NetWorkUtil.Safe(() => ip.GetIPv4Properties().IsDhcpEnabled);
            if (DhcpEnabled) { DhcpIpAddress = IpAddress; DhcpSubnetMask = SubnetMask; DhcpGateway = Gateway; }
        }

        public string AdapterName { get; } = "";
        public string PhysicalAddress { get; } = "";
        public bool IPEnabled { get; }
        public bool DhcpEnabled { get; }
        /// <summary>Address, mask and gateway when DHCP gave them, else empty.</summary>
        public string DhcpIpAddress { get; } = "";
        public string DhcpSubnetMask { get; } = "";
        public string DhcpGateway { get; } = "";
        public string IpAddress { get; } = "";
        public string SubnetMask { get; } = "";
        public string Gateway { get; } = "";
        public bool AdapterEnabled { get; }
    }
}

namespace Xmas12.OS.WIFI
{
    using Xmas12.OS.Network;

    public class Wifi
    {
        /// <summary>Id of the first wireless adapter when it is a GUID (Windows), else empty.</summary>
        public string WlanInterfaceGuid { get; } = NetWorkUtil.All()
            .Where(n => NetWorkUtil.Safe(() => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
            .Select(n => n.Id).FirstOrDefault(id => Guid.TryParse(id, out _)) ?? "";
    }
}

namespace Xmas12.OS.WLAN
{
    using Xmas12.OS.Network;

    /// <summary>WLAN radio power: the state is read, never switched, so WifiPowerStateChange never fires.</summary>
    public sealed class WlanManager
    {
        public static WlanManager Instance { get; } = new WlanManager();

        private WlanManager() { }

        /// <summary>(sender, isOn).</summary>
        public event Action<object, bool> WifiPowerStateChange;

        /// <summary>Whether the wireless adapter with this id is up; false when there is none.</summary>
        public bool WlanIsTurnOn(Guid interfaceGuid)
        {
            NetworkInterface n = NetWorkUtil.Find(interfaceGuid.ToString());
            return n != null && NetWorkUtil.Safe(() => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && n.OperationalStatus == OperationalStatus.Up);
        }

        /// <summary>Whether the radio is on afterwards.</summary>
        public bool WlanTurnOn(Guid interfaceGuid) => WlanIsTurnOn(interfaceGuid);

        public void WlanTurnOff(Guid interfaceGuid) { }
    }
}
