/*
 * Publishes system and hardware status over an NNG publisher socket that listens on in-process,
 * IPC and TCP addresses. Initialize starts hardware monitoring and two background loops that
 * publish once per second: one for system info, the other for diagnosis, GPIB, Ethernet, Wi-Fi,
 * RS232 and Bluetooth state. USB, IP-address and Wi-Fi power events push one-off messages, and
 * internal methods let other services publish diagnostic-UI, protocol, screen and language
 * messages. All sends go through the single static Pub instance, and the GPIB device list is
 * shared with the USB insert and remove handlers under ServiceManager.Lockobj.
 */
using IXVOTRA.NngComm.Control;
using IXVOTRA.Common.Enum;

using Xmas12.Message.NNG.Protocols;
using Xmas12.Message.NNG.Serialization;
using Xmas12.Log;
using Xmas12.OS.WLAN;
using Xmas12.OS.Network;
using Xmas12.OS.WIFI;

using IXVOTRA.Common.Constants;
using IXVOTRA.NngComm.BusinessModel;
using IXVOTRA.NngComm.BusinessModel.SysData;
using IXVOTRA.NngComm.BusinessModel.Controller;
using IXVOTRA.BLL.NngService.ConfigHelper;
using IXVOTRA.ConfigCenter;
using System.Threading;
using Xmas12.OS.USB;
using IXVOTRA.Common;
using System.IO;
using IXVOTRA.NngComm;
using IXVOTRA.Diagnosis.DB;
using IXVOTRA.BLL.Diagnosis;
using Xmas12.Diagnosis;
using IXVOTRA.BLL.Controller.Main;
using Xmas12.Windows.Devices.Bluetooths;
using Windows.Devices.Radios;

namespace IXVOTRA.BLL.NngService
{
    /// <summary>
    /// NNGPubService
    /// </summary>
    class SystemPubService : ServiceBase
    {
        /// <summary>
        /// The lazy singleton creates the service on first access to Entity, and the private
        /// constructor then sets the static publisher.
        /// </summary>
        private static readonly Lazy<SystemPubService> _Entity = new Lazy<SystemPubService>(() => new SystemPubService());

        internal static SystemPubService Entity
        {
            get { return _Entity.Value; }
        }

        /// <summary>
        /// Static field shared by every Send call; it stays null until Entity is first read,
        /// because only the constructor assigns it.
        /// </summary>
        private static Pub _Instance;

        /// <summary>
        /// constructor
        /// </summary>
        private SystemPubService()
        {
            _Instance = new Pub();
        }

        /// <summary>
        /// Monitor
        /// </summary>
        protected override void Listen()
        {
            // The same publisher listens on three transports, so local and remote subscribers all
            // receive each message.
            _Instance.PubListen(ConfigDefine.SystemPubInprocURI);
            _Instance.PubListen(ConfigDefine.SystemPubIpcURI);
            _Instance.PubListen(ConfigDefine.SystemPubTcpURI);
        }

        protected override void Initialize()
        {
            InitializeMsg();
        }

        /// <summary>
        /// Send
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="topic">订阅主题</param>
        /// <param name="model">消息体</param>
        /// <param name="serializeType">序列化类型</param>
        static int Send<T>(Topic topic, T model, SerializeType serializeType = SerializeType.Json)
        {
            // The enum name of the topic is used as the topic string, so subscribers must filter
            // on those exact names. JSON serialization is the default.
            return _Instance.PubSend(topic.ToString(), model, serializeType);
        }

        /// <summary>Publishes one controller live frame (see ControllerLivePublisher).</summary>
        internal static int SendControllerLiveData(IXVOTRA.NngClient.Model.LiveData model) => Send(Topic.LivePubControllerLiveData, model);

        #region Event Subscribe
        /// <summary>
        /// 初始化DataGetter
        /// </summary>
        static void InitializeMsg()
        {
            // Hardware monitoring is set up first so the GPIB list and WLAN state are in place
            // before the loops start reading them.
            InitHwMonitor();
            StartAutoSendLiveData();
        }
        #endregion

        #region Test

        private static void StartAutoSendLiveData()
        {
            SendSystemInfoLiveData();
            SendEthernetLiveData();
        }

        private static void SendSystemInfoLiveData()
        {
            // The loop runs for the whole life of the process: 1 second between normal passes and
            // 2 seconds after an exception, so a failure slows the loop but does not stop it.
            Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        SystemPubSystemInfo();
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        System.Threading.Thread.Sleep(2000);
                    }
                }
            });
        }

        private static void SendEthernetLiveData()
        {
            Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        // Diagnosis, Ethernet, Wi-Fi, RS232 and Bluetooth publishers catch their
                        // own exceptions, so the outer catch mainly takes failures from GPIB and
                        // Bluetooth, which do not. One of those aborts the rest of that pass.
                        SystemPubLiveDiagnosis();
                        SystemPubGPIB();
                        SystemPubEthernet(Topic.LivePubEthernet);
                        // Wi-Fi state is only published after InitHwMonitor has set this flag at
                        // the start of its WLAN setup task.
                        if (ServiceManager.IsWlanRestart)
                        {
                            SystemPubWifi(Topic.LivePubWifi);
                        }
                        SystemPubRS232();
                        SystemPubBluetooth();
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        System.Threading.Thread.Sleep(2000);
                    }
                }
            });
        }

        internal static void SystemPubBluetooth()
        {
            var para = new NngBluetooth();

            // When no radio is present, a default NngBluetooth is still sent, so subscribers
            // always get one message per pass.
            if (Bluetooth.Radio != null)
            {
                para.IsOnline = Bluetooth.IsOnline;

                // Defaults to off and unconnected, and is overwritten only when the radio or
                // connection watcher can be read.
                para.IsTurnON = false;

                if (Bluetooth.Radio != null)
                    para.IsTurnON = Bluetooth.Radio.State == RadioState.On;

                if (Bluetooth.UsbBluetoothDevice != null)
                {
                    para.Name = Bluetooth.UsbBluetoothDevice.LocalName;
                    para.MAC = Bluetooth.BroadcastMACAddress;
                }
                else
                {
                    para.Name = string.Empty;
                    para.MAC = string.Empty;
                }

                para.IsConnected = false;

                if (Bluetooth.LEDeviceConnectionWatcher != null)
                {
                    var connectionWatcher = Bluetooth.LEDeviceConnectionWatcher;

                    para.IsConnected = connectionWatcher.HasConnected;

                    // Each device known to the connection watcher is added to the list, whether or
                    // not HasConnected is set.
                    foreach (var info in connectionWatcher.DeviceInfoList)
                    {
                        para.ConnectedDevices.Add(new NngBluetooth.ConnectedDevice(info.Address, info.Name));
                    }
                }
            }

            Send(Topic.LivePubBluetooth, para);
        }

        internal static void SystemPubGPIB()
        {
            // The lock is shared with the USB insert and remove handlers, so the list cannot
            // change while it is being read here.
            lock (ServiceManager.Lockobj)
            {
                var para = new NngGPIBInfo();

                // Only the first GPIB device is reported. With no device, an empty NngGPIBInfo is
                // published.
                if (ServiceManager.GPIBDeviceList != null && ServiceManager.GPIBDeviceList.Count > 0)
                {
                    var config = UserConfigManager.GetGPIBConfig();

                    para.PortName = ServiceManager.GPIBDeviceList[0].PortName;
                    para.DeviceID = ServiceManager.GPIBDeviceList[0].DeviceID;
                    para.Product = ServiceManager.GPIBDeviceList[0].Product;
                    // The bus address comes from the user's GPIB config, not from the device
                    // itself.
                    para.Address = config.Address;
                }

                Send(Topic.LivePubGPIB, para);
            }
        }

        internal static void SystemPubRS232()
        {
            try
            {
                var rs232Info = RepMgr.GetRS232();
                Send(Topic.LivePubRS232, rs232Info);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private static void SystemPubLiveDiagnosis()
        {
            try
            {

                var diagnosisCollections = new NngDiagnosisCollections();

                // Only entries whose log level is Tracking are published. Null parameter arrays
                // become empty lists so subscribers always get a list.
                var trackingItems = LiveDiagnosis.ExceptionMgr.ExceptionDictionary.Where(o => o.Value.Loglevel == ExceptionLogLevel.Tracking);

                foreach (var entry in trackingItems)
                {
                    diagnosisCollections.DiagnosisList.Add(new NngDiagnosis()
                    {
                        ExceptionCode = entry.Value.ErrorCode,
                        ExceptionTriggerType = TriggerType.Tracking,
                        Level = entry.Value.ExceptionLevel,
                        ExceptionParams = entry.Value.Params?.ToList() ?? new List<string>(),
                        ExceptionDateTime = entry.Value.ExceptionDateTime
                    });
                }


                Send(Topic.LivePubLiveDiagnosis, diagnosisCollections);
            }
            catch(Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private static void SystemPubEthernet(Topic topic)
        {
            try
            {

                var nngEthernets = new NngEthernets();
                // Each adapter name from the list is used to build an EthernetClass, and one
                // converted entry is added per adapter.
                var adapterList = NetWorkUtil.GetEthernetAdapterList();

                foreach (string adapter in adapterList)
                {
                    EthernetClass ethernetClass = new EthernetClass(adapter);
                    nngEthernets.Enthernets.Add(ConvertNngEthernet(ethernetClass));
                }

                Send(topic, nngEthernets);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private static void SystemPubSystemInfo()
        {
            try
            {
                var sysInfo = new NngSystemInfo();

                #region Date/Time
                // The current local time is sent together with the user's date and time formats,
                // so the receiver can format the time itself.
                var personalizationConfig = UserConfigManager.GetPersonalizationConfig();
                var now = DateTime.Now;

                sysInfo.DateTimeInfo = new NngDateTimeInfo()
                {
                    DateTimeNow = now,
                    DateFormat = personalizationConfig.DateFormat,
                    TimeFormat = personalizationConfig.TimeFormat
                };
                #endregion

                #region Volume
                var volumeInfo = new NngVolumeInfo();
                var personalConfig = UserConfigManager.GetPersonalizationConfig();
                volumeInfo.Volume = personalConfig.VolumeValue;
                volumeInfo.TouchToneEnable = personalConfig.EnableTouchTone;
                volumeInfo.PromptToneEnable = personalConfig.EnablePromptTone;
                volumeInfo.OverrangeToneEnable = personalConfig.EnableAlarmTone;
                volumeInfo.PressureSwitchToneEnable = personalConfig.EnablePressureSwitchTone;
                sysInfo.VolumeInfo = volumeInfo;
                #endregion

                // One message carries both the date/time and the volume settings.
                Send(Topic.LivePubSystemInfo, sysInfo);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private static void SystemPubWifi(Topic topic)
        {
            try
            {

                var nngWifi = new NngWifi();

                Wifi wifi = new Wifi();

                // With no WLAN interface GUID, only WlanIsTurnOn = false is set and the rest of
                // the NngWifi keeps its defaults.
                if (wifi != null && !string.IsNullOrEmpty(wifi.WlanInterfaceGuid))
                {
                    nngWifi.WlanInterfaceGuid = wifi.WlanInterfaceGuid;
                    nngWifi.WlanIsTurnOn = WlanManager.Instance.WlanIsTurnOn(new Guid(wifi.WlanInterfaceGuid));

                    EthernetClass ec = new EthernetClass(wifi.WlanInterfaceGuid);
                    nngWifi.Ethernet = ConvertNngEthernet(ec);

                    // The asynchronous Windows calls are waited on with .Result, so this runs
                    // synchronously on the publishing loop's thread.
                    var adapterList = Windows.Devices.WiFi.WiFiAdapter.FindAllAdaptersAsync().AsTask().Result?.ToList();
                    if (adapterList != null && adapterList.Count > 0)
                    {
                        // Only the first Wi-Fi adapter is checked for a connected profile and
                        // SSID.
                        var connectedProfile = adapterList[0].NetworkAdapter.GetConnectedProfileAsync().AsTask().Result;
                        var ssid = connectedProfile?.WlanConnectionProfileDetails?.GetConnectedSsid();

                        if (!string.IsNullOrEmpty(ssid))
                        {
                            // Connected is reported only when the connected SSID also appears in
                            // the adapter's list of available networks, since the signal bars come
                            // from that entry.
                            var connectedSsid = adapterList[0]?.NetworkReport?.AvailableNetworks?.FirstOrDefault(o => o.Ssid == ssid);

                            if (connectedSsid != null)
                            {
                                nngWifi.WiFiIsConnected = true;
                                nngWifi.WifiName = ssid;
                                // Maps signal bars to a percentage: 0 or 1 gives 0, 2 gives 50, 3
                                // gives 75, and 4 or more gives 100.
                                switch (connectedSsid.SignalBars)
                                {
                                    case 0:
                                    case 1:
                                        nngWifi.SignalStrength = 0;
                                        break;
                                    case 2:
                                        nngWifi.SignalStrength = 50;
                                        break;
                                    case 3:
                                        nngWifi.SignalStrength = 75;
                                        break;
                                    case 4:
                                        nngWifi.SignalStrength = 100;
                                        break;
                                    case 5:
                                        nngWifi.SignalStrength = 100;
                                        break;
                                    default:
                                        nngWifi.SignalStrength = 100;
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    nngWifi.WlanIsTurnOn = false;
                }

                Send(topic, nngWifi);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Copies the adapter fields one by one, including both the DHCP-assigned and the
        /// configured address, mask and gateway, so the receiver can show either.
        /// </summary>
        private static NngEthernet ConvertNngEthernet(EthernetClass ethernet)
        {
            var nngEthernet = new NngEthernet();
            nngEthernet.AdapterName = ethernet.AdapterName;
            nngEthernet.PhysicalAddress = ethernet.PhysicalAddress;
            nngEthernet.IPEnabled = ethernet.IPEnabled;
            nngEthernet.DhcpEnabled = ethernet.DhcpEnabled;
            nngEthernet.DhcpIpAddress = ethernet.DhcpIpAddress;
            nngEthernet.DhcpSubnetMask = ethernet.DhcpSubnetMask;
            nngEthernet.DhcpGateway = ethernet.DhcpGateway;
            nngEthernet.IpAddress = ethernet.IpAddress;
            nngEthernet.SubnetMask = ethernet.SubnetMask;
            nngEthernet.Gateway = ethernet.Gateway;
            nngEthernet.AdapterEnabled = ethernet.AdapterEnabled;
            return nngEthernet;
        }

        #endregion
        #region Process Diagnostic

        internal static void ProcessDiagnosticUIOpen(byte processDiagnosticType)
        {
            try
            {

                // The byte argument tells the receiver which process-diagnostic UI to open. Close
                // and start/stop send an empty byte model.
                var model = new NngByteModel(processDiagnosticType);
                Send(Topic.DiagOpenProcessDiagnosticUI, model);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void ProcessDiagnosticUIClose()
        {
            try
            {
                var model = new NngByteModel();
                Send(Topic.DiagCloseProcessDiagnosticUI, model);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void ProcessDiagnosticUIStartOrStop()
        {
            try
            {
                var model = new NngByteModel();

                Send(Topic.DiagStopOrStartSampleDisplayUI, model);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void SCPIProcessUIStart(NngSCPIProcessItem item)
        {
            try
            {
                Send(Topic.DiagOpenScpiProcessDiagnosticUI, item);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void SCPIProcessUIStop(NngSCPIProcessItem item)
        {
            try
            {
                Send(Topic.DiagCloseScpiProcessDiagnosticUI, item);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        #endregion

        internal static void UpdateProtocol(NngCommunicationProtocolInfo para)
        {
            try
            {
                Send(Topic.UpdateCommunicationProtocol, para);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void UpdateLockScreen(NngBooleanModel state)
        {
            try
            {
                Send(Topic.UpdateLockScreen, state);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void UpdateHomeScreen(NngBooleanModel state)
        {
            try
            {
                Send(Topic.UpdateHomeScreen, state);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private static void InitHwMonitor()
        {
            Task.Run(() =>
            {
                // Set at the start of the task, so the Wi-Fi part of the publishing loop can start
                // before the WLAN setup below has finished.
                ServiceManager.IsWlanRestart = true;

                //init wlan module
                var wifi = new Wifi();

                if (wifi != null && !string.IsNullOrEmpty(wifi.WlanInterfaceGuid))
                {
                    //whether turn on the wlan module
                    var isTurnOn = WlanManager.Instance.WlanIsTurnOn(new Guid(wifi.WlanInterfaceGuid));

                    //turn on/off wlan modle
                    var networkConnection = UserConfigManager.GetWLANConfig();
                    // Brings the radio to the state in the user's WLAN config: it is turned on
                    // only if enabled and currently off, and turned off whenever the config
                    // disables it.
                    if (networkConnection.Enable)
                    {
                        if (!isTurnOn)
                            isTurnOn = WlanManager.Instance.WlanTurnOn(new Guid(wifi.WlanInterfaceGuid));

                    }
                    else
                    {
                        WlanManager.Instance.WlanTurnOff(new Guid(wifi.WlanInterfaceGuid));
                    }
                }
                // The power-state handler is attached only after the toggling above, in the same
                // background task.
                WlanManager.Instance.WifiPowerStateChange += WifiPowerStateChange;

            });

            // Unlike the WLAN setup, the IP, GPIB and USB setup below runs right away on the
            // calling thread.
            EthernetClass.OnIPAddressChanged += Ethernet_OnIPAddressChanged;

            // A GPIB device already attached at startup is added here, while later attach and
            // detach events go through the USB device handlers.
            UsbGPIBDevice deviceInfo = UsbGPIBDevice.GetAttachedGPIBDevice("GPIB");

            if (deviceInfo != null)
            {
                ServiceManager.GPIBDeviceList.Add(deviceInfo);
            }

            UsbDeviceWatcher.Instance.OnUsbStorageInserted += UsbStorageInsertedHandler;
            UsbDeviceWatcher.Instance.OnUsbStorageRemoved += UsbStorageRemovedHandler;
            UsbDeviceWatcher.Instance.OnUsbDeviceInserted += Instance_OnUsbDeviceInserted;
            UsbDeviceWatcher.Instance.OnUsbDeviceRemoved += Instance_OnUsbDeviceRemoved;
        }

        private static void Instance_OnUsbDeviceRemoved(object sender, UsbDeviceWatcher.UsbDeviceStatusChangedEventArgs e)
        {
            // Matching is by device ID, and only the first matching entry is removed.
            var index = ServiceManager.GPIBDeviceList.FindIndex(device => String.Equals(device.DeviceID, e.DeviceID));
            if (index != -1)
            {
                lock (ServiceManager.Lockobj) { ServiceManager.GPIBDeviceList.RemoveAt(index); }
            }

        }

        private static void Instance_OnUsbDeviceInserted(object sender, UsbDeviceWatcher.UsbDeviceStatusChangedEventArgs e)
        {
            // The inserted device is checked for GPIB, and any other USB device is ignored.
            var device = UsbGPIBDevice.GetAttachedGPIBDevice(e.DeviceID, "GPIB");

            if (device != null)
            {
                lock (ServiceManager.Lockobj) { ServiceManager.GPIBDeviceList.Add(device); }
            }
        }

        private static void WifiPowerStateChange(object sender, bool state)
        {
            try
            {
                var nngWlan = new NngWlan();
                nngWlan.WifiPowerStae = state;

                Send(Topic.LivePubWifiPowerState, nngWlan);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        private static void Ethernet_OnIPAddressChanged()
        {
            // IP changes are published under the system update topic, apart from the periodic live
            // Ethernet topic, so subscribers can tell event-driven updates from polled ones.
            SystemPubEthernet(Topic.SysUpdateEthernetInfo);
        }

        private static void UsbStorageInsertedHandler(object sender, UsbDeviceWatcher.UsbStorageCreatEventArgs e)
        {
            try
            {
                var nngUDisksInserted = new NngUDisksInserted()
                {
                    DiskRoot = e.DiskRoot,
                    DriveType = e.DriveType,
                    PNPDeviceID = e.PNPDeviceID
                };

                // Insertion publishes the drive root, type and PNP ID. Removal publishes only the
                // PNP ID, which subscribers can use to match the two.
                Send(Topic.LivePubUDisks, nngUDisksInserted);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private static void UsbStorageRemovedHandler(object sender, UsbDeviceWatcher.UsbStorageDeleteEventArgs e)
        {
            try
            {
                var nngUDisksDelete = new NngUDisksDelete()
                {
                    PNPDeviceID = e.PNPDeviceID
                };

                Send(Topic.LivePubUDisksDelete, nngUDisksDelete);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        #region UIService

        internal static void SetLanguage(NngLanguage language)
        {
            try
            {
                // Publishes the language model for subscribers. Failures are logged and not passed
                // back to the caller.
                Send(Topic.LivePubSetLanguage, language);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        #endregion
    }
}
