namespace IXVOTRA.NngComm.BusinessModel.SysData
{
    /// <summary>Date, time and volume settings, published every second.</summary>
    public class NngSystemInfo
    {
        public NngDateTimeInfo DateTimeInfo { get; set; }
        public NngVolumeInfo VolumeInfo { get; set; }
    }

    public class NngDateTimeInfo
    {
        public DateTime DateTimeNow { get; set; }
        public string DateFormat { get; set; }
        public string TimeFormat { get; set; }
    }

    public class NngVolumeInfo
    {
        public int Volume { get; set; }
        public bool TouchToneEnable { get; set; }
        public bool PromptToneEnable { get; set; }
        public bool OverrangeToneEnable { get; set; }
        public bool PressureSwitchToneEnable { get; set; }
    }

    /// <summary>State of the Bluetooth radio and its connected devices.</summary>
    public class NngBluetooth
    {
        public bool IsOnline { get; set; }
        public bool IsTurnON { get; set; }
        public string Name { get; set; }
        public string MAC { get; set; }
        public bool IsConnected { get; set; }
        public List<ConnectedDevice> ConnectedDevices { get; set; } = new List<ConnectedDevice>();

        public class ConnectedDevice
        {
            public ConnectedDevice(string address, string name) { Address = address; Name = name; }

            public string Address { get; set; }
            public string Name { get; set; }
        }
    }

    /// <summary>The first attached GPIB adapter and the configured address.</summary>
    public class NngGPIBInfo
    {
        public string PortName { get; set; }
        public string DeviceID { get; set; }
        public string Product { get; set; }
        public int Address { get; set; }
    }

    public class NngEthernets
    {
        public List<NngEthernet> Enthernets { get; set; } = new List<NngEthernet>();
    }

    /// <summary>One network adapter.</summary>
    public class NngEthernet
    {
        public string AdapterName { get; set; }
        public string PhysicalAddress { get; set; }
        public bool IPEnabled { get; set; }
        public bool DhcpEnabled { get; set; }
        public string DhcpIpAddress { get; set; }
        public string DhcpSubnetMask { get; set; }
        public string DhcpGateway { get; set; }
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
        public bool AdapterEnabled { get; set; }
    }

    /// <summary>The WLAN interface and the network it is connected to.</summary>
    public class NngWifi
    {
        public string WlanInterfaceGuid { get; set; }
        public bool WlanIsTurnOn { get; set; }
        public NngEthernet Ethernet { get; set; }
        public bool WiFiIsConnected { get; set; }
        public string WifiName { get; set; }
        /// <summary>0, 50, 75 or 100.</summary>
        public int SignalStrength { get; set; }
    }

    public class NngWlan
    {
        public bool WifiPowerStae { get; set; }
    }

    /// <summary>A USB disk was inserted.</summary>
    public class NngUDisksInserted
    {
        public string DiskRoot { get; set; }
        public string DriveType { get; set; }
        public string PNPDeviceID { get; set; }
    }

    /// <summary>A USB disk was removed; pairs with the insert by PNPDeviceID.</summary>
    public class NngUDisksDelete
    {
        public string PNPDeviceID { get; set; }
    }

    /// <summary>The UI language (a culture name) and whether it is a custom one.</summary>
    public class NngLanguage
    {
        public string Language { get; set; }
        public bool IsCustom { get; set; }
    }

    /// <summary>The remote communication protocol in use, e.g. "SCPI".</summary>
    public class NngCommunicationProtocolInfo
    {
        public string Protocol { get; set; }
    }
}
