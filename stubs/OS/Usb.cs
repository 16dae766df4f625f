// Stand-in for the outside library's USB helpers (Xmas12.OS.USB): GPIB adapters are looked up in Linux sysfs;
// there is no device watcher, so its events never fire.
using Xmas12.Log;

namespace Xmas12.OS.USB;

public class UsbGPIBDevice
{
    /// <summary>The sysfs device name, e.g. "1-1.2" (also the DeviceID).</summary>
    public string PortName { get; set; }
    public string DeviceID { get; set; }
    public string Product { get; set; }

    /// <summary>The first attached USB device whose product name contains the keyword, else null.</summary>
    public static UsbGPIBDevice GetAttachedGPIBDevice(string keyword) => Scan("", keyword);

    /// <summary>The device with this id if its product name contains the keyword, else null.</summary>
    public static UsbGPIBDevice GetAttachedGPIBDevice(string deviceId, string keyword) => deviceId == null ? null : Scan(deviceId, keyword);

    private static UsbGPIBDevice Scan(string deviceId, string keyword)
    {
        try
        {
            if (!Directory.Exists("/sys/bus/usb/devices")) return null;
            foreach (string dir in Directory.GetDirectories("/sys/bus/usb/devices"))
            {
                string id = Path.GetFileName(dir), file = Path.Combine(dir, "product");
                if (deviceId.Length > 0 && id != deviceId || !File.Exists(file)) continue;
                string product = File.ReadAllText(file).Trim();
                if (product.IndexOf(keyword ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                    return new UsbGPIBDevice { PortName = id, DeviceID = id, Product = product };
            }
        }
        catch (Exception ex) { LogHelper.Error(ex); }
        return null;
    }
}

/// <summary>USB plug events; no watcher runs in this stand-in, so they never fire.</summary>
public sealed class UsbDeviceWatcher
{
    public static UsbDeviceWatcher Instance { get; } = new UsbDeviceWatcher();

    private UsbDeviceWatcher() { }

    public event EventHandler<UsbStorageCreatEventArgs> OnUsbStorageInserted;
    public event EventHandler<UsbStorageDeleteEventArgs> OnUsbStorageRemoved;
    public event EventHandler<UsbDeviceStatusChangedEventArgs> OnUsbDeviceInserted;
    public event EventHandler<UsbDeviceStatusChangedEventArgs> OnUsbDeviceRemoved;

    public class UsbDeviceStatusChangedEventArgs : EventArgs { public string DeviceID { get; set; } }

    public class UsbStorageCreatEventArgs : EventArgs
    {
        public string DiskRoot { get; set; }
        public string DriveType { get; set; }
        public string PNPDeviceID { get; set; }
    }

    public class UsbStorageDeleteEventArgs : EventArgs { public string PNPDeviceID { get; set; } }
}
