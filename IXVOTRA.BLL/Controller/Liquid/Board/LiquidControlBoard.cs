/*
 * Hydraulic board on the shared simulated device. It creates three online inner modules and one
 * external module, whose online state follows the device's attachment flag on each live-data
 * update. A change raises config loading and the controllable-module event. Each update also
 * copies pressures into present values and builds a fresh LiquidBoardLiveData snapshot.
 * Accumulator check, reciprocation and auxiliary suction each start a named device task that moves
 * the simulated state and progress; the accumulator check blocks and polls, while the others
 * return at once.
 */
using IXVOTRA.BLL.Controller.Board;
using IXVOTRA.Common.Enum;
using IXVOTRA.DataCenter;
using Xmas12.Business.PressureModule;
using Xmas12.Business.Simulators;
using Xmas12.Core;

namespace IXVOTRA.BLL.Controller.Liquid.Board
{
    /// <summary>
    /// The hydraulic board: IPMH/IPML and external modules, piston and accumulator,
    /// reciprocation and auxiliary suction.
    /// </summary>
    public class LiquidControlBoard : ControlBoard
    {
        public static LiquidControlBoard Instance { get; } = new LiquidControlBoard();

        private LiquidControlBoard() { }

        public LiquidBoardLiveData Livedata { get; private set; } = new LiquidBoardLiveData();
        public TelveriaPressureModule IPMH { get; private set; }
        public TelveriaPressureModule IPML { get; private set; }
        public TelveriaPressureModule ATMRefModule { get; private set; }
        /// <summary>
        /// Rebuilt by CreateModules. UpdateLivedata and IsControllable rely on index 0 existing
        /// once creation has run.
        /// </summary>
        public IList<TelveriaPressureModule> ExternalModules { get; } = new List<TelveriaPressureModule>();
        public bool IsExternalModuleOnline => ExternalModules.Any(o => o.IsOnline);
        public LiquidControlSettingParameters ControlSettingParameters { get; private set; }
        public double AccumulatorPressure_kPa { get; private set; }
        /// <summary>
        /// Together with AccumulatorPressure_kPa, the last recorded check, which
        /// CheckingAccumulator uses to skip a recent one.
        /// </summary>
        public DateTime AccumulatorUpdated { get; private set; }

        /// <summary>
        /// Gives the liquid feature, whose accumulator limits CheckingAccumulator reads.
        /// </summary>
        public override ControlBoardFeature CreateFeature(XVersion firmwareVersion, XVersion hardwareVersion) =>
            new LiquidControlBoardFeature(firmwareVersion, hardwareVersion);

        protected override void CreateModules()
        {
            // Cleared here because Initialize clears Modules but not this list; without it a
            // re-initialize would add a second ExA.
            ExternalModules.Clear();
            Modules.Add(IPMH = new TelveriaPressureModule(1, "IPMH", true, PressureType.Gauge, (0, 100000), (0, 10000)) { IsOnline = true });
            Modules.Add(IPML = new TelveriaPressureModule(2, "IPML", true, PressureType.Gauge, (0, 1000)) { IsOnline = true });
            Modules.Add(ATMRefModule = new TelveriaPressureModule(3, "ATM", true, PressureType.Absolute, (80, 120)) { IsOnline = true });
            // ExA starts offline. The live-data read in Initialize, or any later daemon pass,
            // brings it online if the device reports it attached.
            var exA = new TelveriaPressureModule(4, "ExA", false, PressureType.Gauge, (0, 200000));
            ExternalModules.Add(exA);
            Modules.Add(exA);
        }

        /// <summary>Only IPMH and the first external module are controllable.</summary>
        protected override bool IsControllable(TelveriaPressureModule pm) => pm == IPMH || (ExternalModules.Count > 0 && pm == ExternalModules[0]);

        protected override void UpdateLivedata(SimulatedState s)
        {
            // Precondition: CreateModules has run, so index 0 exists.
            var exA = ExternalModules[0];
            // Acting only on a change raises the events once per attach or detach. Config loads
            // only on attach, and the controllable event carries true or false.
            if (exA.IsOnline != s.IsExternalModuleAttached)
            {
                exA.IsOnline = s.IsExternalModuleAttached;
                if (exA.IsOnline) PressureModuleConfigLoadingHandle?.Invoke(exA, this);
                RaiseControllableModulesChanged(exA, exA.IsOnline);
            }
            SetPV(IPMH, s.Pressure_kPa);
            // IPML is capped at its range top: 5000 kPa shows as 1000.
            SetPV(IPML, Math.Min(1000, s.Pressure_kPa));
            SetPV(ATMRefModule, 101.325);
            SetPV(exA, s.Pressure_kPa);
            foreach (var pm in Modules) pm.PMCommands.Temperature = (float)s.Temperature;
            bool controlling = s.Mode == SimulatedMode.Control;
            // Read once, so the index below and the selection agree within one snapshot.
            var module = ControllingModule;
            // A new snapshot each pass. CurrentCtrlModuleIndex gives IPMH 0, IPML 1 and ExA 2.
            // ModulesStatus puts external module i at bit 2+i, so IPMH, IPML and ExA online give
            // 1|2|4 = 7; ATM has no bit. The pump, piston and drive values are non-zero only in
            // Control mode.
            Livedata = new LiquidBoardLiveData
            {
                CtrlStatus = StatusOf(s),
                CtrlExecutingProgress = s.Progress,
                CurrentCtrlModuleIndex = module == IPMH ? 0 : module == IPML ? 1 : ExternalModules.IndexOf(module as TelveriaPressureModule) + 2,
                ModulesStatus = (IPMH.IsOnline ? 1 : 0) | (IPML.IsOnline ? 2 : 0) | ExternalModules.Select((m, i) => m.IsOnline ? 4 << i : 0).Sum(),
                CurrentCtrlModulePressureRaw = (float)s.Pressure_kPa,
                CtrllingPressureType = PressureType.Gauge,
                Pressure = (float)s.Pressure_kPa,
                Target = (float)s.Target_kPa,
                PumpSourcePressure = (float)(controlling ? s.Pressure_kPa * 0.1 : 0),
                SuperchargeFrontPressure = (float)(controlling ? s.Pressure_kPa * 0.05 : 0),
                PistonPosition = (float)s.Piston_mm,
                ExtAPressure = exA.IsOnline ? (float)s.Pressure_kPa : 0,
                Atmosphere = 101.325f,
                ATMReferenceType = 1,
                SwitchByte = s.Valves,
                SwitchActionValue = SwitchAction.Value,
                ExternalVentValveOpenedRatio = s.Mode == SimulatedMode.Vent ? 1 : 0,
                IsFrontDoorOpened = s.IsDoorOpen,
                CtrlInformationData = new CtrlInformationData { OpenCloseValves = s.Valves },
                AccumulatorPressure = (float)s.Accumulator_kPa,
                PumpRpm = controlling ? 1500 : 0,
                PistonRpm = controlling ? 60 : 0,
                PumpCurrent = controlling ? 1.2f : 0,
                VinH = controlling ? 24 : 0,
                VoutH = controlling ? 23.5f : 0,
                HighPMPressure = (float)s.Pressure_kPa,
                LowPMPressure = (float)Math.Min(1000, s.Pressure_kPa),
                IsoValveOpen = (s.Valves & 2) != 0,
            };
        }

        public void UpdateAccumulatorInfo(double pressure_kPa, DateTime updated)
        {
            AccumulatorPressure_kPa = pressure_kPa;
            AccumulatorUpdated = updated;
        }

        /// <summary>False when the board does not answer.</summary>
        public bool SetControlSettingParameters(LiquidControlSettingParameters parameters)
        {
            // The parameters are kept only when the device answers; otherwise they are dropped.
            if (!Device.Answers) return false;
            ControlSettingParameters = parameters;
            return true;
        }

        /// <summary>
        /// Checks the accumulator: charges it into the inflating limits of the feature, reporting
        /// progress mapped onto [min, max]. A check younger than the feature's interval whose
        /// pressure lies within the working limits is skipped unless forced. Blocks until done or
        /// a stop event fires; true when the accumulator ends within the limits.
        /// </summary>
        public bool CheckingAccumulator(Func<int, int> setProgress, int min, int max, WaitHandle[] stopEvents, bool saveResult, bool force)
        {
            // Without a liquid feature, a default one supplies the limits.
            var feature = Feature as LiquidControlBoardFeature ?? new LiquidControlBoardFeature();
            // Skipping needs all of: not forced, last update within the interval, and pressure
            // inside the working limits. Then progress jumps to max and true returns without
            // touching the device.
            if (!force && DateTime.Now - AccumulatorUpdated < TimeSpan.FromHours(feature.Accumulator_Checking_TimeIntervalHours)
                && AccumulatorPressure_kPa >= feature.Accumulator_Working_LowLimitkPa && AccumulatorPressure_kPa <= feature.Accumulator_Working_HighLimitkPa)
            {
                setProgress(max);
                return true;
            }
            if (!Device.Answers) return false;
            // Charges toward the middle of the inflating band.
            double goal = (feature.Accumulator_Inflating_LowLimitkPa + feature.Accumulator_Inflating_HighLimitkPa) / 2;
            Device.StartTask("AccumulatorCheck", s =>
            {
                // Each step moves the accumulator at most 100 kPa toward goal and adds 4 to
                // progress, capped at 100.
                s.Accumulator_kPa += Math.Max(-100, Math.Min(100, goal - s.Accumulator_kPa));
                return Math.Min(100, s.Progress + 4);
            });
            int progress = 0;
            // Polls about every 100 ms: WaitAny serves as the delay when stop events exist, and
            // Sleep otherwise.
            while (progress < 100)
            {
                if (stopEvents != null && stopEvents.Length > 0 && WaitHandle.WaitAny(stopEvents, 100) != WaitHandle.WaitTimeout)
                {
                    // A stop event ends the device task and returns false without saving.
                    StopCurrentControlTask();
                    return false;
                }
                if (stopEvents == null || stopEvents.Length == 0) Thread.Sleep(100);
                // Reported progress maps onto [min, max]: min 20, max 60 and progress 50 give 20 +
                // 40*50/100 = 40.
                progress = ControlExecutingProgress;
                setProgress(min + (max - min) * Math.Min(100, progress) / 100);
            }
            // State is read before switching to Measure, so the result is the charged pressure.
            var state = Device.Read();
            Device.SetMode(SimulatedMode.Measure);
            if (saveResult)
            {
                // Stored and persisted only when asked, so an unsaved check does not restart the
                // skip interval.
                UpdateAccumulatorInfo(state.Accumulator_kPa, DateTime.Now);
                DataManager.SaveAccumulatorData(state.Accumulator_kPa, AccumulatorUpdated);
            }
            // True needs progress exactly 100 and a final pressure inside the inflating band.
            return progress == 100 && state.Accumulator_kPa >= feature.Accumulator_Inflating_LowLimitkPa && state.Accumulator_kPa <= feature.Accumulator_Inflating_HighLimitkPa;
        }

        /// <summary>
        /// The piston is near its upper end while the pressure is still below target: the valves
        /// close, the piston draws back to the middle while the board holds the pressure, then the
        /// valves open again. Progress reaches 100 when the piston is back.
        /// </summary>
        public bool ReciprocationControlInUpperLimit(ControllerRunningStatus status, float upperLimit_kPa, float target_kPa, Action valvesOff, Func<bool> valvesOn, FileStream log)
        {
            // The piston is sent to 30 mm.
            return Reciprocate(status, 30, $"upper: limit {upperLimit_kPa}, target {target_kPa}", valvesOff, valvesOn, log);
        }

        /// <summary>The piston is near its lower end: it is pushed back up to the middle in the same way.</summary>
        public bool ReciprocationControlInLowerLimit(ControllerRunningStatus status, float upperLimit_kPa, float target_kPa, float pistonUpperLimit_mm, Action valvesOff, Func<bool> valvesOn, FileStream log)
        {
            // The piston target is half the given upper limit: 80 mm gives 40 mm.
            return Reciprocate(status, pistonUpperLimit_mm / 2, $"lower: limit {upperLimit_kPa}, target {target_kPa}", valvesOff, valvesOn, log);
        }

        private bool Reciprocate(ControllerRunningStatus status, double piston_mm, string text, Action valvesOff, Func<bool> valvesOn, FileStream log)
        {
            // A silent device means nothing happens, valves included.
            if (!Device.Answers) return false;
            // Valves close before the task starts, so the piston moves with them closed.
            valvesOff?.Invoke();
            // Writes one UTF-8 line per call with a round-trip time stamp, status and text; a null
            // log is skipped.
            byte[] line = System.Text.Encoding.UTF8.GetBytes($"{DateTime.Now:O} {status} {text}\r\n");
            log?.Write(line, 0, line.Length);
            Device.StartTask("Reciprocation", s =>
            {
                // Moves at most 5 mm per step. Progress grows 10 a step but stays at most 99 until
                // the piston is within 0.01 mm; then valvesOn runs and 100 is returned. From 10 mm
                // to 30 mm takes four steps.
                s.Piston_mm += Math.Max(-5, Math.Min(5, piston_mm - s.Piston_mm));
                if (Math.Abs(s.Piston_mm - piston_mm) > 0.01) return Math.Min(99, s.Progress + 10);
                valvesOn?.Invoke();
                return 100;
            }, true);
            // Returns once the task is started, not when the piston is back; callers watch
            // progress.
            return true;
        }

        /// <summary>Draws liquid in with the auxiliary pump; false when the board does not answer.</summary>
        public bool StartAuxiliaryLiquidSuctionTask()
        {
            if (!Device.Answers) return false;
            // Progress rises 5 per step up to 100.
            Device.StartTask("LiquidSuction", s => Math.Min(100, s.Progress + 5));
            return true;
        }
    }

    /// <summary>A snapshot of the liquid board's live data (pressures in kPa, piston in mm).</summary>
    public class LiquidBoardLiveData
    {
        public ControlBoard.ControlBoardStatus CtrlStatus;
        public int CtrlExecutingProgress;
        /// <summary>0 IPMH, 1 IPML, 2 ExA, 3 ExB.</summary>
        public int CurrentCtrlModuleIndex;
        /// <summary>Bit 0 IPMH, 1 IPML, 2 ExA, 3 ExB.</summary>
        public int ModulesStatus;
        public float CurrentCtrlModulePressureRaw;
        public PressureType CtrllingPressureType;
        public float Pressure, Target, PumpSourcePressure, SuperchargeFrontPressure, PistonPosition, ExtAPressure, ExtBPressure, Atmosphere;
        /// <summary>0 None, 1 OnChip, 2 InnerHighBarometer, 3 ExA, 4 ExB.</summary>
        public int ATMReferenceType;
        public int SwitchByte, SwitchActionValue;
        public float ExternalVentValveOpenedRatio;
        public bool IsFrontDoorOpened;
        /// <summary>
        /// Created up front, so a default snapshot already has an object here.
        /// </summary>
        public CtrlInformationData CtrlInformationData = new CtrlInformationData();
        public float AccumulatorPressure, PumpRpm, PistonRpm, PumpCurrent, VinH, VoutH, VinL, VoutL, HighPMPressure, LowPMPressure;
        public bool IsoValveOpen;
    }

    /// <summary>Control information of the board; bit 0 of OpenCloseValves is the isolation valve.</summary>
    public class CtrlInformationData
    {
        public int OpenCloseValves;
    }

    /// <summary>Board control parameters derived from a ControlOption.</summary>
    public class LiquidControlSettingParameters
    {
        public LiquidControlSettingParameters(ControlOption option)
        {
            PressureType = option.PressureType;
            SlewRate = option.ControlSlewRateOption;
            AutoVentPressure_kPa = option.AutoVentPressurekPa;
            // VolumeML holds the fixed volume only when VolumeType is Fixed; any other type gives
            // 0.
            VolumeML = option.VolumeType == VolumeType.Fixed ? option.VolumeML_Fixed : 0;
        }

        public PressureType PressureType { get; }
        public ControlSlewRate SlewRate { get; }
        public double AutoVentPressure_kPa { get; }
        /// <summary>The fixed volume, or 0 for automatic.</summary>
        public double VolumeML { get; }
    }
}
