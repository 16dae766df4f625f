// Stand-in for the outside library's Bluetooth helpers (Xmas12.Windows.Devices.Bluetooths): this machine has no
// Bluetooth radio, so every member reports it as absent.
namespace Xmas12.Windows.Devices.Bluetooths;

public static class Bluetooth
{
    /// <summary>The Bluetooth radio; null when there is none.</summary>
    public static global::Windows.Devices.Radios.Radio Radio => null;

    public static bool IsOnline => Radio != null;

    /// <summary>The USB Bluetooth adapter; null when there is none.</summary>
    public static BluetoothAdapterInfo UsbBluetoothDevice => null;

    public static string BroadcastMACAddress => "";

    /// <summary>Watcher of connected LE devices; null without a radio.</summary>
    public static BluetoothLEConnectionWatcher LEDeviceConnectionWatcher => null;
}

public sealed class BluetoothAdapterInfo
{
    public string LocalName { get; set; } = "";
}

public sealed class BluetoothLEConnectionWatcher
{
    public bool HasConnected => DeviceInfoList.Count > 0;
    public List<BluetoothDeviceInfo> DeviceInfoList { get; } = new List<BluetoothDeviceInfo>();
}

public sealed class BluetoothDeviceInfo
{
    /// <summary>Device address, e.g. "AA:BB:CC:DD:EE:FF".</summary>
    public string Address { get; set; } = "";
    public string Name { get; set; } = "";
}
