/*
 * Application entry point that allows a single running instance, loads configuration and custom
 * pressure units, builds the controller and its main form, then runs a message loop with no form
 * attached. InitializeController runs both at start-up and from the connection watcher when the
 * board changes. Its first-time flag gates platform setup, the self test, config backup and
 * exit-watcher registration. The controller and main form live in static fields that other classes
 * read through the Controller and MainForm properties. Each main form runs its own modal loop on a
 * long-running task, not on the Main thread.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using IXVOTRA.BLL;
using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.Controller.Gas;
using IXVOTRA.BLL.Controller.Liquid;
using IXVOTRA.BLL.ExtInterface;
using IXVOTRA.BLL.Gas;
using IXVOTRA.BLL.Liquid;
using IXVOTRA.BLL.NngService;
using IXVOTRA.BLL.NngService.ConfigHelper;
using IXVOTRA.Common;
using IXVOTRA.Common.Enum;
using IXVOTRA.ConfigCenter;
using IXVOTRA.Platform;
using Xmas12.Business.PressureModule;
using Xmas12.Core;
using Xmas12.DotNetEx;
using Xmas12.Log;
using Xmas12.OS;
using Xmas12.OS.Native;

namespace IXVOTRA.BLL
{
    internal static class Program
    {
        /// <summary>
        /// Named after the executable; owning it marks this process as the running instance.
        /// </summary>
        private static Mutex s_SingleInstanceMutex;

        private static BaseController s_Controller;
        private static Form s_MainForm;
        internal static BaseController Controller { get => s_Controller; }
        internal static Form MainForm { get => s_MainForm; }

        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string exeName = $"{Assembly.GetExecutingAssembly().GetName().Name}.exe";

            bool singleInstanceCreated = false;
            try
            {
                // A second launch finds the name already taken, gets createdNew false and returns
                // at once, before any configuration or hardware is touched.
                s_SingleInstanceMutex = new Mutex(initiallyOwned: true, exeName, out singleInstanceCreated);
                if (!singleInstanceCreated)
                {
                    return;
                }

                // To customize application configuration such as set high DPI settings or default font,
                // see https://aka.ms/applicationconfiguration.
                ApplicationConfiguration.Initialize();

                try
                {
                    // Logger setup failures are swallowed so start-up continues without the
                    // configured logging.
                    LogHelper.CreateConfigFileLogger("nlog.config");
                }
                catch { }

                XEnvironment.SystemStatus = SystemStatus.Initializing;          // 系统初始化状态

                MfrConfigManager.LoadProduct();
                UserConfigManager.LoadConfig();

                //加载自定义单位消息
                var customUnitConfig = UserConfigManager.GetCustomPressureUnitConfig();
                List<PressureUnit> units = new List<PressureUnit>();
                foreach (var customUnit in customUnitConfig.CustomUnits)
                {
                    // Each custom unit's factor is stored relative to its reference unit; for
                    // example, Factor 1000 with RefFactor 10 registers 100.
                    units.Add(new PressureUnit(customUnit.Id, customUnit.Name, customUnit.RefUnit, customUnit.Factor / customUnit.RefFactor) { IsCustomized = true });
                }
                PressureUnit.RegisterCustomUnits(units.ToArray());

                InitializeController(true);

                // 启动控制板监测任务
                ControllerManager.StartConnectionStatusWatcher();

                // Run without a form keeps the message loop alive until it is exited; the forms
                // run their own loops on their own threads.
                Application.Run();
            }
            catch (Exception exp)
            {
                LogHelper.Error(exp);
            }
            finally
            {
                // ReleaseMutex is called only when this instance created and so owns the mutex,
                // since releasing a mutex the thread does not own throws.
                if (singleInstanceCreated) { s_SingleInstanceMutex?.ReleaseMutex(); }
                s_SingleInstanceMutex?.Close();
                s_SingleInstanceMutex = null;
            }

            // Reached when the message loop returns or after a logged exception; a process ended
            // through Environment.Exit does not come back here.
            ExitApplication();
        }

        /// <summary>
        /// 初始化控制器
        /// </summary>
        /// <param name="isFirstInitialization"></param>
        internal static void InitializeController(bool isFirstInitialization)
        {
            // 启动核心控制器
            BaseController controller = null;
            if (Xmas12.OS.Helper.IsIPCMachine || true)
            {
                if (isFirstInitialization) PlatformManager.Initialize();
                // 加载控制器
                controller = ControllerManager.GetController();
                // The callback passes each module and board it receives to the pressure-module
                // config loader.
                controller.Initialize((module, board) =>
                {
                    ModuleConfigHelper.PressureModuleConfigLoading(module, board);
                });

                // 添加扩展接口
                if (controller is LiquidController)
                {
                    ZeroReturnerInterface zeroReturnerInterface = new ZeroReturnerInterface(controller as LiquidController);
                    ExtendInterfaceService.Instance.RegisterInterface(zeroReturnerInterface);
                }
                else
                {
                    // A liquid controller gets the zero-returner interface; any other controller
                    // gets the gas-liquid separator interface, built from an as cast to
                    // GasController.
                    GasLiquidSeparatorInterface gasLiquidSeparatorInterface = new GasLiquidSeparatorInterface(controller as GasController);
                    ExtendInterfaceService.Instance.RegisterInterface(gasLiquidSeparatorInterface);
                }

                // A callback rather than a snapshot, so the service reads the current self-test
                // progress each time it asks.
                ServiceManager.InitializeConfig(controller, () =>
                {
                    return GetSystemInfo();
                });

                ServiceManager.InitializeNngService();

                //开机自检
                if (isFirstInitialization) PowerOnSelfTest.Start(controller);

                // 初始化前开门管理器
                FrontDoorManager.Instance.Initialize(controller);

                //流水线扩展接口启动
                ExtendInterfaceService.Instance.Start(controller);

                controller.SetMeasure();
            }
            if (isFirstInitialization) ConfigBackupHelper.BackupToLast();

            // Published only after setup, so during a rebuild Program.Controller still refers to
            // the previous controller.
            s_Controller = controller;

            // Registered only on first initialization, so rebuilds add no further watchers.
            if (isFirstInitialization) { new ApplicationExitWatcher("IXVOTRA.BLL").Start(NotifyToExit); }

            // 加载主窗体
            if (s_MainForm != null)
            {
                // Detached first so that closing the old form during a rebuild does not trigger
                // NotifyToExit and end the process.
                s_MainForm.FormClosed -= MainForm_FormClosed;
                // The form runs its modal loop on its own thread, so it is closed and disposed there.
                Form oldForm = s_MainForm;
                Action closeForm = () =>
                {
                    oldForm.Close();
                    oldForm.Dispose();
                };
                // Invoke is used only when the old form has a handle owned by another thread;
                // otherwise close and dispose run directly.
                if (oldForm.IsHandleCreated && oldForm.InvokeRequired) oldForm.Invoke(closeForm); else closeForm();
                s_MainForm = null;
            }
            Form mainForm = null;
            if (controller is LiquidController)
                mainForm = new LiquidControllerMainForm(controller as LiquidController);
            else if (controller is GasController)
                mainForm = new GasControllerMainForm(controller as GasController);
            else
                mainForm = new MainForm();
            s_MainForm = mainForm;

            // When this named process is running, the form is shown only on demand. The task waits
            // on a named system event, shows the form modally, and resets the event after the
            // dialog closes. Closing the form here does not exit the process.
            if (NativeMethods.IsProcessRunning("Bootloader.exe"))
            {
                Task task = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Opens or creates the named manual-reset event, with a new handle on
                            // each pass.
                            EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "EVENT_IXVOTRA_BLL_DEBUG_SHOWFORM");
                            if (eventWaitHandle != null)
                            {
                                if (eventWaitHandle.WaitOne())
                                {
                                    // A form disposed by a later rebuild is skipped, but the event
                                    // is still reset so the loop waits again.
                                    if (!mainForm.IsDisposed)
                                        mainForm.ShowDialog();
                                    eventWaitHandle.Reset();
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch { }
                }, TaskCreationOptions.LongRunning);
                task.Start();
            }
            else
            {
                // Otherwise the form starts minimized on its own task, and closing it ends the
                // process through MainForm_FormClosed.
                mainForm.WindowState = FormWindowState.Minimized;
                Task task = new Task(() =>
                {
                    // Removing before adding keeps the handler attached once.
                    mainForm.FormClosed -= MainForm_FormClosed;
                    mainForm.FormClosed += MainForm_FormClosed;
                    mainForm.ShowDialog();
                }, TaskCreationOptions.LongRunning);

                task.Start();
            }
        }

        private static void MainForm_FormClosed(object? sender, FormClosedEventArgs e)
        {
            NotifyToExit();
        }

        private static void ExitApplication()
        {
            if (s_Controller != null)
            {
                // 释放控制器
                s_Controller.UnInitialize();
            }
            s_Controller = null;

            PlatformManager.UnInitialize();
            ExtendInterfaceService.Instance.Stop();
        }

        private static void NotifyToExit()
        {
            // Ends the process with exit code 0 from whichever thread calls it.
            Environment.Exit(0);
        }

        public static SystemInfo GetSystemInfo()
        {
            // Only the self-test progress is filled, read fresh on each call.
            SystemInfo systemInfo = new SystemInfo();

            systemInfo.PowerOnSeflTestProgress = PowerOnSelfTest.Progress;

            return systemInfo;
        }



    }
}
