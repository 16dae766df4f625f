/*
 * Powers on the control board, builds the model-specific controller from the versions the board
 * reports, and keeps the board connection watched in the background. GetController polls the board
 * for its versions and picks a liquid or gas controller from the board category.
 * StartConnectionStatusWatcher runs an endless task gated by a shared manual-reset event. The
 * event is set by an error disconnect, or at start if the current controller is not yet connected,
 * and is reset only after a connection check succeeds. A returning board with the same serial
 * number only resumes its daemon. Any other board tears down the controller and rebuilds it
 * through Program.InitializeController.
 */
using System.ComponentModel;
using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.Controller.Board;
using IXVOTRA.BLL.Controller.Enums;
using IXVOTRA.BLL.Controller.Gas;
using IXVOTRA.BLL.Controller.Liquid;
using IXVOTRA.BLL.ExtInterface;
using IXVOTRA.BLL.NngService;
using IXVOTRA.BLL.NngService.ConfigHelper;
using IXVOTRA.Common.Enum;
using IXVOTRA.ConfigCenter;
using IXVOTRA.Platform;
using Xmas12.Business.PressureModule;
using Xmas12.Core;
using Xmas12.Log;
using Xmas12.OS;
using Xmas12.OS.Native;

namespace IXVOTRA.BLL
{
    /// <summary>
    /// 控制器装载器
    /// </summary>
    public class ControllerManager
    {
        /// <summary>
        /// While set, the watcher loop checks the connection on every pass; while reset, the loop
        /// blocks. Being manual-reset, it stays set across failed checks until a successful one
        /// resets it.
        /// </summary>
        private static ManualResetEvent s_ControlBoardReconnectionEvent = new ManualResetEvent(false);
        /// <summary>
        /// Nothing in this class sets this event, so each wait on it times out and acts as the
        /// pause between checks.
        /// </summary>
        private static AutoResetEvent s_StatusWatcherIntervalEvent = new AutoResetEvent(false);

        /// <summary>
        /// 获取机型软件控制器
        /// </summary>
        /// <returns></returns>
        public static BaseController GetController()
        {
            PlatformManager.PowerOnController();

            XVersion boardVersion = XVersion.Default;
            XVersion fwVersion = XVersion.Default;

            string boardFirmwareVersion = string.Empty;
            string sensorBundleVersion = string.Empty;

            int loop = 0;
            // Up to 10 attempts one second apart, about 10 s in all; if every attempt fails, the
            // versions keep their defaults and building the controller goes ahead anyway.
            while (loop++ < 10)
            {
                if (ControlBoard.GetVersions(out boardVersion, out fwVersion, out boardFirmwareVersion, out sensorBundleVersion))
                {
                    LogHelper.Info("Controller board connected: {0}, {1}", boardVersion, fwVersion);
                    break;
                }
                Thread.Sleep(1000);
            }

            BaseController controller = null;
            // Only categories containing "IXVOTRA-HPL" or "APC-HPL" get a liquid controller. Any other
            // category, including the default left by a failed read, gets a gas controller.
            if (boardVersion.Category.Contains("IXVOTRA-HPL") || boardVersion.Category.Contains("APC-HPL"))
                controller = new LiquidController(boardVersion, fwVersion);
            else
                controller = new GasController(boardVersion, fwVersion);
            ControlBoardFeature.SetFirmwareMoreInfo(controller.Feature, boardFirmwareVersion, sensorBundleVersion);

            return controller;
        }

        /// <summary>
        /// 启动控制板通信状态监测任务
        /// </summary>
        public static void StartConnectionStatusWatcher()
        {
            int intervalMilliseconds = 2 * 1000;

            if (Program.Controller != null && Program.Controller.Board.ConnectionStatus < BoardConnectionStatus.Connected)
                s_ControlBoardReconnectionEvent.Set();

            Task task = new Task(() =>
            {
                while (true)
                {
                    s_ControlBoardReconnectionEvent.WaitOne();

                    XVersion deviceVersion;
                    string serialNumber;
                    // A failed check leaves the event set, so the loop tries again after the 2 s
                    // pause.
                    if (ControlBoard.CheckConnection(out deviceVersion, out serialNumber))
                    {
                        // A matching serial, compared case-insensitively, means the same board
                        // came back; an empty stored serial always forces a full rebuild.
                        if (Program.Controller != null && !string.IsNullOrEmpty(Program.Controller.Board.SerialNumber) && string.Equals(Program.Controller.Board.SerialNumber, serialNumber, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Program.Controller.Board.ResumeDaemon();
                        }
                        else
                        {
                            if (Program.Controller != null) { Program.Controller.UnInitialize(); }
                            Program.InitializeController(false);
                        }
                        s_ControlBoardReconnectionEvent.Reset();
                    }

                    s_StatusWatcherIntervalEvent.WaitOne(intervalMilliseconds);
                }
            });

            // Removing before adding keeps the handler subscribed once across repeated calls.
            ControlBoard.OnControlBoardConnectionStatusChanged -= ControlBoard_OnControlBoardConnectionStatusChanged;
            ControlBoard.OnControlBoardConnectionStatusChanged += ControlBoard_OnControlBoardConnectionStatusChanged;

            task.Start();
        }

        private static void ControlBoard_OnControlBoardConnectionStatusChanged(ControlBoard board, BoardConnectionStatus status)
        {
            // Only an error disconnect starts reconnection; other status changes are ignored.
            if (status == BoardConnectionStatus.DisconnectedWithError)
            {
                s_ControlBoardReconnectionEvent.Set();
            }
        }
    }
}
