// Stand-in for the pressure controller's control board (a device): a plain simulated board that
// keeps its state and lets the pressure move toward the target. It is chosen and taken off line
// by the file settings/board.json beside the program ({"Kind":"liquid"|"gas","Online":true,
// "SerialNumber":"...","DoorOpen":false}) or by the environment variable IXVOTRA_BOARD (liquid, gas).
using Newtonsoft.Json.Linq;

namespace Xmas12.Business.Simulators
{
    /// <summary>What the simulated board is doing.</summary>
    public enum SimulatedMode { Measure, Vent, Control, Exhaust, Task }

    /// <summary>A snapshot of the simulated board.</summary>
    public class SimulatedState
    {
        public SimulatedMode Mode;
        public string TaskName;
        /// <summary>Progress of the running task or control: 100 done, above 100 failed.</summary>
        public int Progress;
        public double Target_kPa, Pressure_kPa, Piston_mm, Accumulator_kPa, PSupply_kPa, VSupply_kPa, Temperature;
        public bool IsDoorOpen, IsExternalModuleAttached;
        public byte Valves, DigitalOutputs;

        public SimulatedState Clone() => (SimulatedState)MemberwiseClone();
    }

    public class SimulatedBoard
    {
        public static SimulatedBoard Instance { get; } = new SimulatedBoard();

        private readonly object _Lock = new object();
        private readonly SimulatedState _State = new SimulatedState { Accumulator_kPa = 3600, PSupply_kPa = 700, VSupply_kPa = -90, Temperature = 25, Piston_mm = 30 };
        private DateTime _SettingsTime;
        private Timer _Timer;
        private Func<SimulatedState, int> _TaskStep;

        private SimulatedBoard()
        {
            IsLiquid = !string.Equals(Environment.GetEnvironmentVariable("IXVOTRA_BOARD"), "gas", StringComparison.OrdinalIgnoreCase);
            ReadSettings();
        }

        public bool IsLiquid { get; set; }
        public bool IsOnline { get; set; } = true;
        public bool IsPoweredOn { get; private set; }
        public string SerialNumber { get; set; } = "SIM-0001";
        public string BoardVersion => IsLiquid ? "IXVOTRA-HPL V1.2.0" : "IXVOTRA-PCG V1.1.0";
        public string FirmwareVersion => "V2.3.1";
        public string LoaderFirmwareVersion => "V1.0.4";
        public string BoardFirmwareVersion => "2.3.1.15";
        public string SensorBundleVersion => "1.0.7";
        /// <summary>Upper limit of the board's pressure, kPa.</summary>
        public double MaxPressure_kPa => IsLiquid ? 100000 : 2000;

        /// <summary>Rereads settings/board.json when it changed; a missing file changes nothing.</summary>
        private void ReadSettings()
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings", "board.json");
                if (!File.Exists(path) || File.GetLastWriteTimeUtc(path) == _SettingsTime) return;
                _SettingsTime = File.GetLastWriteTimeUtc(path);
                var o = JObject.Parse(File.ReadAllText(path));
                if (o["Kind"] != null && Environment.GetEnvironmentVariable("IXVOTRA_BOARD") == null) IsLiquid = !string.Equals((string)o["Kind"], "gas", StringComparison.OrdinalIgnoreCase);
                if (o["Online"] != null) IsOnline = (bool)o["Online"];
                if (o["SerialNumber"] != null) SerialNumber = (string)o["SerialNumber"];
                if (o["DoorOpen"] != null) { bool open = (bool)o["DoorOpen"]; Write(st => st.IsDoorOpen = open); }
            }
            catch (Exception) { }
        }

        /// <summary>Powers the board; from then on it moves every 100 ms.</summary>
        public void PowerOn()
        {
            lock (_Lock)
            {
                IsPoweredOn = true;
                if (_Timer == null) _Timer = new Timer(_ => Tick(0.1), null, 100, 100);
            }
        }

        public void PowerOff()
        {
            lock (_Lock) { IsPoweredOn = false; _Timer?.Dispose(); _Timer = null; }
        }

        /// <summary>Whether a command reaches the board: powered and on line.</summary>
        public bool Answers { get { ReadSettings(); return IsPoweredOn && IsOnline; } }

        public SimulatedState Read()
        {
            lock (_Lock) { return _State.Clone(); }
        }

        /// <summary>Changes the state under the board's lock.</summary>
        public void Write(Action<SimulatedState> change)
        {
            lock (_Lock) { change(_State); }
        }

        /// <summary>Vent, Measure or Exhaust; ends a running task.</summary>
        public void SetMode(SimulatedMode mode)
        {
            lock (_Lock) { _State.Mode = mode; _TaskStep = null; _State.TaskName = null; _State.Progress = mode == SimulatedMode.Measure ? 0 : 1; }
        }

        /// <summary>Controls to the target (kPa, clamped to the board's range).</summary>
        public void SetTarget(double target_kPa, bool control = true)
        {
            lock (_Lock)
            {
                _State.Target_kPa = Math.Max(-100, Math.Min(MaxPressure_kPa, target_kPa));
                if (control) { _State.Mode = SimulatedMode.Control; _TaskStep = null; _State.TaskName = null; _State.Progress = 0; }
            }
        }

        /// <summary>
        /// Starts a task; step is called each tick with the state and returns the new progress.
        /// With keepMode the board keeps controlling (or venting) while the task runs.
        /// </summary>
        public void StartTask(string name, Func<SimulatedState, int> step, bool keepMode = false)
        {
            lock (_Lock) { if (!keepMode) _State.Mode = SimulatedMode.Task; _State.TaskName = name; _State.Progress = 0; _TaskStep = step; }
        }

        /// <summary>Ends the running task; the board keeps its mode.</summary>
        public void StopTask()
        {
            lock (_Lock) { _TaskStep = null; _State.TaskName = null; }
        }

        /// <summary>Moves the simulated board on by dt seconds.</summary>
        public void Tick(double dt)
        {
            lock (_Lock)
            {
                var s = _State;
                double goal = s.Mode == SimulatedMode.Control ? s.Target_kPa : s.Mode == SimulatedMode.Measure || s.Mode == SimulatedMode.Task ? s.Pressure_kPa : 0;
                double step = (goal - s.Pressure_kPa) * Math.Min(1, 3 * dt);
                s.Pressure_kPa = Math.Abs(goal - s.Pressure_kPa) < 0.01 ? goal : s.Pressure_kPa + step;
                // The piston follows the pressure unless a task moves it.
                if (_TaskStep == null) s.Piston_mm = Math.Max(0, Math.Min(60, s.Piston_mm + step * 1e-3));
                if (_TaskStep != null)
                {
                    if (s.Progress < 100) s.Progress = _TaskStep(s);
                }
                else if (s.Mode == SimulatedMode.Control)
                {
                    double span = Math.Max(1, Math.Abs(s.Target_kPa));
                    s.Progress = Math.Max(s.Progress, (int)Math.Round(100 - Math.Min(100, 100 * Math.Abs(s.Target_kPa - s.Pressure_kPa) / span)));
                }
                else if ((s.Mode == SimulatedMode.Vent || s.Mode == SimulatedMode.Exhaust) && Math.Abs(s.Pressure_kPa) < 0.5) s.Progress = 100;
            }
        }
    }
}
