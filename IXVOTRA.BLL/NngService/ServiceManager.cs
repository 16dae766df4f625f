using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.NngService.ConfigHelper;
using IXVOTRA.Common;
using Xmas12.Log;
using Xmas12.OS.USB;

namespace IXVOTRA.BLL.NngService
{
    /// <summary>Hosts the NNG services and the state they share.</summary>
    public static class ServiceManager
    {
        private static int s_NngStarted;

        /// <summary>The controller that the services report on and command.</summary>
        public static BaseController Controller { get; private set; }

        /// <summary>Gives the current system info (self-test progress) on each call.</summary>
        public static Func<SystemInfo> GetSystemInfo { get; private set; }

        /// <summary>Guards GPIBDeviceList while it is published or changed.</summary>
        public static object Lockobj { get; } = new object();

        public static List<UsbGPIBDevice> GPIBDeviceList { get; } = new List<UsbGPIBDevice>();

        /// <summary>Set once the WLAN radio has been set up; enables the Wi-Fi publishing.</summary>
        public static bool IsWlanRestart { get; set; }

        /// <summary>Takes the (new) controller and loads its auto-step plan; safe to call on each reconnect.</summary>
        public static void InitializeConfig(BaseController controller, Func<SystemInfo> getSystemInfo)
        {
            Controller = controller;
            GetSystemInfo = getSystemInfo;
            try
            {
                AutoStepConfigHelper.LoadAutoStepConfig();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>Starts the publisher, the controller live data and the request end, once per process.</summary>
        public static void InitializeNngService()
        {
            if (Interlocked.Exchange(ref s_NngStarted, 1) == 1) return;
            SystemPubService.Entity.Start();
            ControllerLivePublisher.Start();
            RepMgr.Start();
        }
    }
}
