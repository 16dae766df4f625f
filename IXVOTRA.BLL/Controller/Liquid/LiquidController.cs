/*
 * Drives a liquid pressure board through the shared board singleton. Initialize wires the board
 * events, loads the stored accumulator data, registers the front-door handler, starts the board
 * daemon and diagnosis, and launches a background reciprocation task. Module add and remove events
 * keep the controllable functional items in step with the internal module and the first external
 * module. Option changes and function-item changes push stability, filter and range settings down
 * to the board and modules. The reciprocation task polls live data; when the piston nears either
 * end of travel, it hands the board a sequence that toggles DRV1 and DRV2 through the turn-off and
 * turn-on callbacks, then waits on status and progress.
 */
using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.Controller.Board;
using IXVOTRA.BLL.Controller.Liquid;
using IXVOTRA.Common;
using Xmas12.Business.Pressure;
using Xmas12.Business.PressureModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xmas12.Core;
using System.Threading.Tasks;
using IXVOTRA.BLL.ExtInterface;
using Xmas12.DotNetEx;
using IXVOTRA.BLL.Controller.Liquid.Board;
using Xmas12.Log;
using Xmas12.Business.ProcessFunctions;
using IXVOTRA.Common.Enum;
using Xmas12.Business.Config;
using IXVOTRA.DataCenter;
using System.IO;
using System.Text;

namespace IXVOTRA.BLL.Controller.Liquid {
    public class LiquidController : BaseController {

        /// <summary>
        /// Every instance reads the same LiquidControlBoard.Instance, so all controllers share one
        /// board object and its state.
        /// </summary>
        public LiquidControlBoard LiquidBoard {
            get { return LiquidControlBoard.Instance; }
        }

        /// <summary>
        /// Base-class code reaches the liquid board through this override, so Board and LiquidBoard
        /// are the same object.
        /// </summary>
        public override ControlBoard Board {
            get { return LiquidBoard; }
        }
        /// <summary>
        /// Static guard set by the detection task once it starts running; after that,
        /// InitializeReciprocationControl returns without starting another task, for any controller
        /// instance.
        /// </summary>
        private static bool ReciprocationControlIsInitFlag = false;

        public LiquidController(XVersion firmwareVersion, XVersion hardwareVersion) : base(firmwareVersion, hardwareVersion) {
        }

        public override bool Initialize(Action<PressureModule, ControlBoard> pressureModuleConfigLoadingHandle) {
            this.Board.PressureModuleConfigLoadingHandle = pressureModuleConfigLoadingHandle;
            // Each handler is removed before it is added, so calling Initialize again does not
            // subscribe it twice; the live-data delegate is a plain assignment and is simply
            // replaced.
            this.Board.OnControllableModulesChanged -= Board_OnControllableModulesChanged;
            this.Board.OnControllableModulesChanged += Board_OnControllableModulesChanged;
            this.Board.OnControllingFunctionItemChanged -= Board_OnControllingFunctionItemChanged;
            this.Board.OnControllingFunctionItemChanged += Board_OnControllingFunctionItemChanged;
            this.Board.OnLivedataUpdating = Board_OnLiveDataUpdating;
            // If the board fails to initialize, false is returned before the accumulator data,
            // door handler, daemon, diagnosis or reciprocation task are set up.
            if (!this.Board.Initialize()) {
                LogHelper.Error("Liquid Board intialized failed!!!");
                return false;
            }
            var accumulator = DataManager.ReadAccumulatorData();
            LiquidBoard.UpdateAccumulatorInfo(accumulator.Pressure_kPa, accumulator.UpdateDateTime);

            FrontDoorManager.Instance.OnFrontDoorOpeningTaskMethod = OnFrontDoorOpening;
            // Captured once here from the ATM reference module's currently selected item; later
            // selection changes on that module are not reflected.
            ATMRefFuncItem = LiquidBoard.ATMRefModule.Channel.SelectedPressureFunctionalItem;
            LiquidBoard.StartDaemon();
            LiquidDiagnosis.Initialize(this);
            InitializeReciprocationControl();
            return true;
        }

        private void Board_OnControllingFunctionItemChanged(ControlBoard sender, PressureFunctionalItem theNewFuncItem) {
            SetControlFunctionItemStability();
        }

        /// <summary>
        /// Converts the selected item's full span to kPa and turns it into a single-side kPa band
        /// using the stability option. The band is sent to the board with the stability time. The
        /// same band becomes the filter maximum delta on the internal module, and on the first
        /// external module when one is online. Runs after each function-item change and after each
        /// accepted SetControlOption.
        /// </summary>
        private void SetControlFunctionItemStability() {
            double span_kPa = PressureUnit.ConverttoKPa(
                this.SelectedControllingFuncItem.Range.Span,
                this.SelectedControllingFuncItem.PUnit);
            double stabilitykPaValue
                = this.ControlOption.StabilityOption.GetStabilityValuekPaInSingleSide(span_kPa);
            this.Board.SetControlStabilityConfig(
                stabilitykPaValue,
                this.ControlOption.StabilityOption.StabilityTimeSeconds);
            if (LiquidBoard.IPMH.IsOnline) {
                this.SetPMFilterMaxDelta(LiquidBoard.IPMH, stabilitykPaValue);
            }
            if (LiquidBoard.IsExternalModuleOnline) {
                this.SetPMFilterMaxDelta(LiquidBoard.ExternalModules[0], stabilitykPaValue);
            }
        }

        /// <summary>
        /// Only filters that are already enabled are changed; disabled ones keep their settings.
        /// The delta is stored with its unit set to kPa, so no conversion into the item's own unit
        /// is needed.
        /// </summary>
        private void SetPMFilterMaxDelta(TelveriaPressureModule pm, double singleSide_kPa) {
            foreach (var pfItem in pm.Channel.FunctionalItems) {
                FilterConfig filter = pfItem.FuncMgr.configHelper.GetFilterConfig();
                if (filter.Enable) {
                    filter.MaxDelta = singleSide_kPa;
                    filter.MaxDeltaUnit = PressureUnit.kPa;
                    pfItem.FuncMgr.configHelper.SetFilterConfig(filter);
                }
            }
        }

        /// <summary>
        /// On add, the internal module's items get logical ids 21, 22, … and the first external
        /// module's items get 41, 42, …, in channel order. For example, three items yield 21, 22,
        /// 23. Auto-range enabling follows the current RangeSelectionMode.
        /// </summary>
        private void Board_OnControllableModulesChanged(ControlBoard sender, TelveriaPressureModule pm, bool isAdd) {
            if (isAdd) {
                if (LiquidBoard.IPMH == pm) {
                    int line = 1;
                    foreach (var item in pm.Channel.PressureFunctionalItems) {
                        item.LogicalId = 20 + line++;
                        _ControllableFuncItems.Add(item);
                    }
                    pm.Channel.SetIsAutoRangeEnabled(this.ControlOption.RangeSelectionMode == RangeSelectionMode.Auto);
                }
                // A module matching neither check is ignored, and none of its items join the
                // controllable list.
                if (LiquidBoard.IsExternalModuleOnline && LiquidBoard.ExternalModules[0] == pm) {
                    int line = 1;
                    foreach (var item in pm.Channel.PressureFunctionalItems) {
                        item.LogicalId = 40 + line++;
                        _ControllableFuncItems.Add(item);
                    }
                    pm.Channel.SetIsAutoRangeEnabled(this.ControlOption.RangeSelectionMode == RangeSelectionMode.Auto);
                }
            } else {
                // Items of type PressureFunctionalItem_AutoRange are skipped, so they stay in
                // _ControllableFuncItems after their module is removed.
                foreach (var item in pm.Channel.PressureFunctionalItems.Where(o => { return !(o is PressureFunctionalItem_AutoRange); })) {
                    _ControllableFuncItems.Remove(item);
                }
                // If a removed non-inner module owned the selected controlling item, selection
                // falls back to the internal module's first item. This happens only when that
                // module is online; otherwise the selection is left as it is.
                if (!pm.IsInnerModule && this.SelectedControllingFuncItem.Channel.Module.Id == pm.Id) {
                    if (LiquidBoard.IPMH.IsOnline) {
                        this.SetSelectedPressureFunctionItem(LiquidBoard.IPMH.Channel.PressureFunctionalItems[0]);
                    }
                }
            }
        }

        public override bool UnInitialize() {
            return this.Board.UnInitialize();
        }

        /// <summary>
        /// On each live-data update, the selected item's reference process value is fed to
        /// Statistics in kPa when it is a TPressureVar. Any Tare function on that item is also
        /// handed to Statistics.
        /// </summary>
        private void Board_OnLiveDataUpdating(ControlBoard board) {
            var pfItem = this.SelectedControllingFuncItem;
            if (pfItem.VarMgr.Ref.PV is TPressureVar pv) {
                Statistics.Execute(pv.Value_kPa, null);
            }
            if (pfItem.FuncMgr.GetProcessFunction<Tare>() is Tare tare) {
                this.Statistics.SetTare(tare);
            }
        }

        /// <summary>
        /// The detection task loops forever, so starting it as LongRunning gives it a dedicated
        /// thread for the life of the process.
        /// </summary>
        internal void InitializeReciprocationControl() {
            if (ReciprocationControlIsInitFlag) { return; }

            Task.Factory.StartNew(ReciprocationControl_DetectionTaskMethod, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Turns off DRV1 and DRV2 independently, each only when it is in pressure reciprocation
        /// mode and currently on; outputs in other modes are left untouched.
        /// </summary>
        internal void ReciprocationExtValveTurnOff() {
            if (ExtendInterfaceService.Instance?.DRV1 is DOInterface d1
                && d1.RunningMode?.Mode == ExtendInterfaceRunningMode.PressureReciprocationControl
                && d1.IsOn) {
                d1.SetStatus(false);
            }
            if (ExtendInterfaceService.Instance?.DRV2 is DOInterface d2
                    && d2.RunningMode?.Mode == ExtendInterfaceRunningMode.PressureReciprocationControl
                    && d2.IsOn) {
                d2.SetStatus(false);
            }
        }

        /// <summary>
        /// When DRV1 is in reciprocation mode, DRV2 is tried only after DRV1 switched on. Returns
        /// false when DRV1 refuses or neither output is in that mode. If DRV2 is not in that mode,
        /// DRV1's result is returned.
        /// </summary>
        internal bool ReciprocationExtValveTurnOn() {
            bool s = false;
            if (ExtendInterfaceService.Instance?.DRV1 is DOInterface d1
                && d1.RunningMode?.Mode == ExtendInterfaceRunningMode.PressureReciprocationControl) {
                s = d1.SetStatus(true);
                if (s == false) {
                    return s;
                }
            }
            if (ExtendInterfaceService.Instance?.DRV2 is DOInterface d2
                && d2.RunningMode?.Mode == ExtendInterfaceRunningMode.PressureReciprocationControl) {
                // DRV2's result overwrites DRV1's, so a DRV2 refusal makes the call return false
                // even though DRV1 was switched on.
                s = d2.SetStatus(true);
            }
            return s;
        }

        public override bool SetControlOption(ControlOption option) {
            // A board reset is needed only when pressure type, slew rate, auto-vent pressure,
            // volume type or fixed volume differ; floating values are compared with XMath.IsEqual.
            // These comparisons must run before ControlOption is replaced. If the board rejects
            // the parameters, false is returned and the stored option stays unchanged.
            bool needResetBoard = false;
            if (option.PressureType != this.ControlOption.PressureType
                || option.ControlSlewRateOption != this.ControlOption.ControlSlewRateOption
                || !XMath.IsEqual(option.AutoVentPressurekPa, this.ControlOption.AutoVentPressurekPa)
                || option.VolumeType != this.ControlOption.VolumeType
                || !XMath.IsEqual(option.VolumeML_Fixed, this.ControlOption.VolumeML_Fixed)) {
                needResetBoard = true;
            }

            bool success = true;
            if (needResetBoard) {
                if (!this.LiquidBoard.SetControlSettingParameters(new LiquidControlSettingParameters(option))) {
                    success = false;
                }
            }

            if (success) {
                bool reInstallTargetPressure = false;
                double newTargetPressure = 0;
                // Switching pressure type shifts the target by 100 kPa expressed in the current
                // unit. The shift is added when the new type is Gauge and subtracted otherwise; in
                // kPa, a target of 250 becomes 350 when switching to Gauge.
                if (option.PressureType != this.ControlOption.PressureType) {
                    reInstallTargetPressure = true;
                    if (option.PressureType == PressureType.Gauge) {
                        newTargetPressure = this.TargetPressure + PressureUnit.ConvertFromKPa(100f, this.PressureUnit);
                    } else {
                        newTargetPressure = this.TargetPressure - PressureUnit.ConvertFromKPa(100f, this.PressureUnit);
                    }
                }
                // The new option must be stored first, because SetControlFunctionItemStability and
                // the auto-zero call read this.ControlOption.
                this.ControlOption = option;
                SetControlFunctionItemStability();
                this.Board.SetAutoZeroEnable(this.ControlOption.IsAutoZero);
                if (reInstallTargetPressure) {
                    // The shifted target is installed with the running flag taken from the current
                    // status; then the switch action is reset and the type change is reported.
                    this.SetControl(PressureType, newTargetPressure, this.PressureUnit, Status == ControllerRunningStatus.Running);
                    this.Board.SwitchAction.Reset();
                    this.OnPressureTypeChanged(option.PressureType);
                }
                // Auto-range is reapplied to each online module, and the board's range mode is
                // updated even when the range mode itself did not change.
                if (LiquidBoard.IPMH.IsOnline) {
                    LiquidBoard.IPMH.Channel.SetIsAutoRangeEnabled(this.ControlOption.RangeSelectionMode == RangeSelectionMode.Auto);
                }
                if (LiquidBoard.IsExternalModuleOnline) {
                    var pm = LiquidBoard.ExternalModules[0];
                    pm.Channel.SetIsAutoRangeEnabled(this.ControlOption.RangeSelectionMode == RangeSelectionMode.Auto);
                }
                this.Board.RangeSelectionMode = this.ControlOption.RangeSelectionMode;
            }

            return success;
        }

        /// <summary>
        /// The exhaust runs first, then the handler waits up to 30 000 ms for it to finish and
        /// abandons the rest if the wait returns false. Otherwise it vents and runs the accumulator
        /// check, reporting progress from the manager's current value up to 100.
        /// </summary>
        private void OnFrontDoorOpening(FrontDoorManager.FrontDoorRunningContext frontDoorContext) {
            frontDoorContext.SetProgress(5);
            this.SetExhaust();
            frontDoorContext.SetProgress(10);
            if (!frontDoorContext.Manager.WaitVentToFinished(30_000, 30, frontDoorContext.ClosedEvents)) { return; }
            this.SetVent();
            frontDoorContext.SetExecuteStage(FrontDoorExecuteStage.CheckingAccumulator);
            LiquidBoard.CheckingAccumulator(
                    progress => { return frontDoorContext.SetProgress(progress); },
                    frontDoorContext.Manager.Progress,
                    100, frontDoorContext.ClosedEvents, true, false);
        }

        /// <summary>
        /// Runs the accumulator check with a one-shot timer as its stop signal. After
        /// timeoutMilliseconds, the timer sets msStopEvent, which is the only wait handle
        /// CheckingAccumulator receives. Progress is reported between min and max, then 100 once
        /// the check returns, whether it finished or was stopped.
        /// </summary>
        public override void StartPowerOnDiagnosis(Func<int, int> setProgress, int min, int max, int timeoutMilliseconds) {
            ManualResetEvent msStopEvent = new ManualResetEvent(false);
            Timer timeoutTimer = new Timer(CheckPowerOnDiagnosisTimeout, msStopEvent, timeoutMilliseconds, Timeout.Infinite);
            LiquidBoard.CheckingAccumulator(
                newProgress => { return setProgress(newProgress); },
                min, max, new EventWaitHandle[] { msStopEvent }, true, false);
            // The timer is disposed before the event is closed, so no new tick can start against a
            // closed event.
            timeoutTimer.Dispose();
            msStopEvent.Close();
            setProgress(100);
        }

        private void CheckPowerOnDiagnosisTimeout(object stateInfo) {
            ManualResetEvent msStopEvent = stateInfo as ManualResetEvent;
            // The check may have ended and closed the event just before this tick.
            try { msStopEvent?.Set(); } catch (ObjectDisposedException) { }
        }

        #region Reciprocation control

        /// <summary>
        /// Polls forever. Each cycle reads the piston position and idles 300 ms while neither DRV
        /// output is in reciprocation mode; otherwise it checks an upper and a lower piston
        /// condition, and either may start a board reciprocation sequence. Every exception is
        /// logged and the loop resumes after 300 ms, so a failing cycle retries rather than ending
        /// the task.
        /// </summary>
        private Task ReciprocationControl_DetectionTaskMethod() {
            ReciprocationControlIsInitFlag = true;
            const float piston_UpperLimit = 56f;
            const double pistonPositionUnit_ml_mm_1 = 0.000164d;
            double pistonPosition_mm = 0d;
            const double reciprocationControlPositiveBiasData_kPa = 1000d; //设定：正偏置数据，用于往复控制功能判断
            const float piston_LowerLimit_params_1 = 1.05f;
            const double piston_LowerLimit_params_2 = 8d;
            while (true) {
                try {
                    pistonPosition_mm = LiquidBoard.Livedata.PistonPosition;
                    if (ExtendInterfaceService.Instance?.DRV1?.RunningMode?.Mode != ExtendInterfaceRunningMode.PressureReciprocationControl
                        && ExtendInterfaceService.Instance?.DRV2?.RunningMode?.Mode != ExtendInterfaceRunningMode.PressureReciprocationControl) {
                        Thread.Sleep(300);
                        continue;
                    }
                    // The upper pressure limit is the inner-range URV of IPML's selected item.
                    // When that channel is Gauge and the controller uses another pressure type,
                    // 100 kPa is subtracted; for example, a URV of 700 becomes 600.
                    float currentPressureUpperLimit_kPa = (float)LiquidBoard.IPML.Channel.SelectedPressureFunctionalItem.InnerRange.URV_kPa;
                    Xmas12.Core.PressureType currentUpperRangePressureType = LiquidBoard.IPML.Channel.PType;
                    if (this.PressureType != currentUpperRangePressureType && currentUpperRangePressureType == Xmas12.Core.PressureType.Gauge) {
                        currentPressureUpperLimit_kPa -= 100f;
                    }
                    // The live target is read once per cycle and used both as the branch threshold
                    // and as the target passed to the board.
                    float reciprocationControlPresetTargetPressure_kPa = this.LiquidBoard.Livedata.Target;
                    // Upper branch: the controller is running, bit 0 of OpenCloseValves is clear,
                    // pressure is still below target, and the piston is beyond piston_UpperLimit.
                    if (this.Status == ControllerRunningStatus.Running
                        && (LiquidBoard.Livedata.CtrlInformationData.OpenCloseValves & 1) == 0
                        && LiquidBoard.Livedata.Pressure < reciprocationControlPresetTargetPressure_kPa
                        && pistonPosition_mm > piston_UpperLimit) {
                        // Each sequence gets its own GUID-named trace file in a logs folder three
                        // levels above ConfigDefine.CurrentPath, created if absent. Write-through
                        // with shared read/write access puts the text on disk as written and lets
                        // it be read while open.
                        string fileName = Guid.NewGuid().ToString("N");
                        string filePath = Path.Combine(ConfigDefine.CurrentPath, $"../../../logs/{fileName}.txt");
                        if (!Directory.Exists(Path.GetDirectoryName(filePath))) {
                            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                        }
                        using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.WriteThrough)) {
                            // The board receives both valve callbacks and the trace stream; only
                            // when it returns true is the system status set and the outcome
                            // awaited.
                            if (LiquidBoard.ReciprocationControlInUpperLimit(
                                    this.Status,
                                    currentPressureUpperLimit_kPa,
                                    reciprocationControlPresetTargetPressure_kPa,
                                    ReciprocationExtValveTurnOff,
                                    ReciprocationExtValveTurnOn,
                                    fs)) {
                                XEnvironment.SystemStatus = SystemStatus.ReciprocationControlExecuting;
                                // Polls every 500 ms. A status change ends the wait. Progress of
                                // exactly 100 re-sends the target through SetToControl and stops
                                // the board task. Progress above 100 switches to measure. Any
                                // lower progress keeps waiting.
                                while (true) {
                                    //进度100%时结束控制
                                    Thread.Sleep(500);
                                    if (Status != ControllerRunningStatus.Running) {
                                        fs?.Write(Encoding.UTF8.GetBytes("状态变化，退出"));
                                        break;
                                    } else if (Status == ControllerRunningStatus.Running && ControlExecutingProgress == 100) {
                                        fs?.Write(Encoding.UTF8.GetBytes("100%完成"));
                                        this.Board.ControlCommands.SetToControl(reciprocationControlPresetTargetPressure_kPa, 0f);
                                        this.Board.StopCurrentControlTask();
                                        break;
                                    } else if (Status == ControllerRunningStatus.Running && ControlExecutingProgress > 100) {
                                        fs?.Write(Encoding.UTF8.GetBytes("大于100%失败"));
                                        SetMeasure();
                                        break;
                                    }
                                }
                                // The previous system status is restored however the wait ended.
                                XEnvironment.SystemStatus = XEnvironment.LastSystemStatus;
                            }
                        }
                    }

                    // The lower piston limit grows with pressure above the upper limit: (pressure
                    // − upper limit) × 0.000164 × 1.05 + 8. For pressure 2000 and limit 1000, that
                    // gives 0.164 × 1.05 = 0.1722, + 8 ≈ 8.17; at pressure equal to the limit, it
                    // is exactly 8.
                    double piston_LowerLimit = (LiquidBoard.Livedata.Pressure - currentPressureUpperLimit_kPa) * pistonPositionUnit_ml_mm_1 * piston_LowerLimit_params_1 + piston_LowerLimit_params_2;
                    // Lower branch: either the controller is running with pressure more than 1000
                    // above target, or it is venting. In both cases bit 0 of OpenCloseValves must
                    // be clear and the piston below the lower limit.
                    if (((this.Status == ControllerRunningStatus.Running
                            && LiquidBoard.Livedata.Pressure - reciprocationControlPositiveBiasData_kPa > reciprocationControlPresetTargetPressure_kPa)
                        || (this.Status == ControllerRunningStatus.Venting))
                        && (LiquidBoard.Livedata.CtrlInformationData.OpenCloseValves & 1) == 0
                        && pistonPosition_mm < piston_LowerLimit
                        )
                    {
                        // The status at entry is captured so that the wait below ends when the
                        // controller leaves that state, whether it was Running or Venting.
                        var s = this.Status;
                        string fileName = Guid.NewGuid().ToString("N");
                        string filePath = Path.Combine(ConfigDefine.CurrentPath, $"../../../logs/{fileName}.txt");
                        if (!Directory.Exists(Path.GetDirectoryName(filePath))) {
                            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                        }
                        using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.WriteThrough)) {
                            if (LiquidBoard.ReciprocationControlInLowerLimit(
                               s, currentPressureUpperLimit_kPa,
                               reciprocationControlPresetTargetPressure_kPa,
                               piston_UpperLimit,
                               ReciprocationExtValveTurnOff,
                               ReciprocationExtValveTurnOn,
                               fs)) {
                                XEnvironment.SystemStatus = SystemStatus.ReciprocationControlExecuting;
                                while (true) {
                                    Thread.Sleep(500);
                                    if (Status != s) {
                                        //退出
                                        fs?.Write(Encoding.UTF8.GetBytes("状态变化，退出"));
                                        break;
                                    } else if (Status == s && ControlExecutingProgress == 100) {
                                        //完成
                                        fs?.Write(Encoding.UTF8.GetBytes("100%完成"));
                                        // Unlike the upper branch, completion here only stops the
                                        // board task and does not re-send the target.
                                        this.Board.StopCurrentControlTask();
                                        break;
                                    } else if (Status == s && ControlExecutingProgress > 100) {
                                        fs?.Write(Encoding.UTF8.GetBytes("大于100%失败"));
                                        SetMeasure();
                                        break;
                                    }
                                }

                                XEnvironment.SystemStatus = XEnvironment.LastSystemStatus;
                            }
                        }
                    }
                    // Each active cycle ends by calling the turn-on routine, which switches on
                    // every DRV output that is in reciprocation mode.
                    ReciprocationExtValveTurnOn();
                    Thread.Sleep(300);
                } catch (Exception ex) {
                    LogHelper.Error(ex);
                    Thread.Sleep(300);
                }
            }
        }

        #endregion
    }
}
