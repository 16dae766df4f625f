/*
 * Drives a pressure output through a stepped sequence of points, holding each for the dwell time
 * and repeating for the set number of cycles. Start mirrors the plan's rising points into an
 * up-then-down sequence, and a 100 ms timer calls Tick, which moves on once the time held reaches
 * the wait. Every public command and the timer callback run through Do under one lock, and each
 * state or point change is raised only after the lock is released. Start does nothing until
 * SetOption and SetOutput have both been given values.
 */
using IXVOTRA.Common.Enum;
using Xmas12.Business.Output;
using Xmas12.Core;

namespace IXVOTRA.BLL.App.Steps.Auto
{
    public enum AutoStepRunningState { Stopped, Running, Paused }

    /// <summary>
    /// The step plan. stepValue is the point count (PointCount, UpAndDown), the step in percent
    /// of the span (PercentSpan) or the step in the unit (StepValueKPa).
    /// </summary>
    public class AutoStepOption
    {
        public AutoStepOption(StepMode stepMode, TravelMode travelMode, double dwellTimeSeconds, int cycles, double cyclesIntervalTimeSeconds, double lrv, double urv, PressureUnit unit, PressureType pType, double stepValue)
        {
            StepMode = stepMode; TravelMode = travelMode; DwellTimeSeconds = dwellTimeSeconds; Cycles = cycles;
            CyclesIntervalTimeSeconds = cyclesIntervalTimeSeconds; Lrv = lrv; Urv = urv; Unit = unit; PressureType = pType; StepValue = stepValue;
        }

        public StepMode StepMode { get; }
        public TravelMode TravelMode { get; }
        public double DwellTimeSeconds { get; }
        public int Cycles { get; }
        public double CyclesIntervalTimeSeconds { get; }
        public double Lrv { get; }
        public double Urv { get; }
        public PressureUnit Unit { get; }
        public PressureType PressureType { get; }
        public double StepValue { get; }

        /// <summary>The rising points from Lrv to Urv.</summary>
        public virtual List<double> GetPoints()
        {
            // Step size by mode, for a span of 100 from Lrv 0: PointCount 5 gives 100/4 = 25 and
            // the points 0, 25, 50, 75, 100, and PercentSpan 30 gives 0, 30, 60, 90, 100. A point
            // count of 0 or 1 becomes a divisor of 1, which gives just Lrv and Urv.
            double span = Urv - Lrv;
            double step = StepMode == StepMode.PercentSpan ? span * StepValue / 100
                : StepMode == StepMode.StepValueKPa ? StepValue
                : span / Math.Max(1, (int)StepValue - 1);
            var points = new List<double>();
            // With a zero or negative step or span the loop below could not finish, so only Lrv is
            // returned.
            if (step <= 0 || span <= 0) { points.Add(Lrv); return points; }
            // The tolerance stops a point that lands a rounding error below Urv from being added
            // next to Urv itself. The last point is exactly Urv even when the step does not divide
            // the span.
            for (double p = Lrv; p < Urv - step * 1e-6; p += step) points.Add(p);
            points.Add(Urv);
            return points;
        }
    }

    /// <summary>A plan of given points.</summary>
    public class CustomAutoStepOption : AutoStepOption
    {
        private readonly List<double> _Points;

        public CustomAutoStepOption(TravelMode travelMode, double dwellTimeSeconds, int cycles, double cyclesIntervalTimeSeconds, double lrv, double urv, PressureUnit unit, PressureType pType, List<double> points)
            : base(StepMode.Custom, travelMode, dwellTimeSeconds, cycles, cyclesIntervalTimeSeconds, lrv, urv, unit, pType, 0)
        {
            // The points are sorted ascending into a new list, and Lrv and Urv do not filter them.
            _Points = points.OrderBy(o => o).ToList();
        }

        public override List<double> GetPoints() => _Points.ToList();
    }

    /// <summary>The point being held.</summary>
    public class AutoStepPoint
    {
        public bool IsUpProcess { get; set; }
        public double Value { get; set; }
        /// <summary>
        /// This is the index within the current leg: with 5 rising points, sequence index 6 is
        /// index 1 of 4 on the falling leg.
        /// </summary>
        public int ProcessPointIndex { get; set; }
        public int ProcessPointsCount { get; set; }
    }

    public class AutoStepRunningInfo
    {
        public AutoStepPoint Current { get; set; }
        public int CycleIndex { get; set; }
        public int Cycles { get; set; }
    }

    /// <summary>
    /// Runs a pressure-step sequence on its output: each point up, then down, held for the dwell
    /// time, for the given cycles with the interval between them.
    /// </summary>
    public class AutoStepManager
    {
        public static AutoStepManager Instance { get; } = new AutoStepManager();

        private readonly object _Lock = new object();
        private AutoStepOption _Option;
        private IPressureOutput _Output;
        private List<double> _Sequence = new List<double>();
        private int _Index, _UpCount;
        /// <summary>
        /// _PointStarted and _Held together give the time spent at the current point, and _Held
        /// carries the part before a pause.
        /// </summary>
        private DateTime _PointStarted;
        private TimeSpan _Held;
        private int _Cycle;
        private System.Threading.Timer _Timer;
        private readonly List<Action> _Pending = new List<Action>();

        private AutoStepManager() { }

        public event Action<AutoStepManager, AutoStepRunningInfo> OnRunningInfoChanged;
        public event Action<AutoStepManager, AutoStepRunningState> OnAutoStepRunningStateChanged;

        public AutoStepRunningState RunningState { get; private set; }
        public AutoStepOption Option => _Option;

        /// <summary>A null option leaves the manager stopped and unable to start.</summary>
        public AutoStepManager SetOption(AutoStepOption option)
        {
            // Any run in progress stops before the plan is replaced.
            Do(() => { StopCore(); _Option = option; });
            return this;
        }

        public AutoStepManager SetOutput(IPressureOutput output)
        {
            _Output = output;
            return this;
        }

        public void Start() => Do(() =>
            {
                // Start is ignored unless an option and an output are set and nothing is running,
                // so a paused run must be stopped first.
                if (_Option == null || _Output == null || RunningState != AutoStepRunningState.Stopped) return;
                var up = _Option.GetPoints();
                if (up.Count == 0) return;
                _UpCount = up.Count;
                // The rising points are followed by the same points falling, without repeating the
                // top: 0, 25, 50, 75, 100 becomes 0, 25, 50, 75, 100, 75, 50, 25, 0.
                _Sequence = up.Concat(Enumerable.Reverse(up).Skip(1)).ToList();
                _Cycle = 0;
                SetState(AutoStepRunningState.Running);
                MoveTo(0);
                // The timer first fires after 100 ms and then every 100 ms, so the dwell is met
                // only to within about that.
                _Timer = new System.Threading.Timer(_ => Tick(), null, 100, 100);
            });

        public void Stop() => Do(StopCore);

        private void StopCore()
        {
            // A tick already under way may still run, but Tick returns once the state is Stopped.
            _Timer?.Dispose();
            _Timer = null;
            if (RunningState != AutoStepRunningState.Stopped) SetState(AutoStepRunningState.Stopped);
        }

        /// <summary>Holds the present point; the dwell time stops counting.</summary>
        public void Pause() => Do(() =>
            {
                if (RunningState != AutoStepRunningState.Running) return;
                // The time held so far is banked so that the pause does not count toward the
                // dwell.
                _Held += DateTime.Now - _PointStarted;
                SetState(AutoStepRunningState.Paused);
            });

        public void Continue() => Do(() =>
            {
                if (RunningState != AutoStepRunningState.Paused) return;
                // The clock restarts while _Held is kept: with a 30 s dwell and 12 s held before
                // the pause, 18 s more are needed.
                _PointStarted = DateTime.Now;
                SetState(AutoStepRunningState.Running);
            });

        /// <summary>
        /// This also works while paused: the new point starts a fresh dwell and the run stays
        /// paused. At the last point of the last cycle it stops the run.
        /// </summary>
        public void MoveToTheNextPoint() => Do(() => { if (RunningState != AutoStepRunningState.Stopped) Advance(); });

        /// <summary>
        /// This goes back only within the current cycle, and at index 0 nothing happens.
        /// </summary>
        public void MoveToThePrevPoint() => Do(() => { if (RunningState != AutoStepRunningState.Stopped && _Index > 0) MoveTo(_Index - 1); });

        /// <summary>Handler of the controller's pressure-type change: the points no longer fit, so the run stops.</summary>
        public void PressureTypeChanged(PressureType pressureType)
        {
            if (_Option != null && _Option.PressureType != pressureType) Stop();
        }

        private void Tick() => Do(() =>
            {
                if (RunningState != AutoStepRunningState.Running) return;
                // The first point of each cycle after the first also waits the interval: a 30 s
                // dwell and a 60 s interval give 90 s there.
                double wait = _Index == 0 && _Cycle > 0 ? _Option.CyclesIntervalTimeSeconds + _Option.DwellTimeSeconds : _Option.DwellTimeSeconds;
                if ((_Held + (DateTime.Now - _PointStarted)).TotalSeconds >= wait) Advance();
            });

        /// <summary>Runs body under the lock, then raises the events it queued, outside the lock.</summary>
        private void Do(Action body)
        {
            Action[] pending;
            lock (_Lock)
            {
                body();
                // The handlers run after the lock is released, so no lock is held while they work.
                pending = _Pending.ToArray();
                _Pending.Clear();
            }
            foreach (var raise in pending) raise();
        }

        private void Advance()
        {
            if (_Index + 1 < _Sequence.Count) { MoveTo(_Index + 1); return; }
            // A cycle count of 0 or less runs once. After the last point of the last cycle the run
            // stops, and StopCore sends no new target.
            if (_Cycle + 1 < Math.Max(1, _Option.Cycles)) { _Cycle++; MoveTo(0); return; }
            StopCore();
        }

        private void MoveTo(int index)
        {
            _Index = index;
            _Held = TimeSpan.Zero;
            _PointStarted = DateTime.Now;
            double value = _Sequence[index];
            _Output.SetControl(_Option.PressureType, value, _Option.Unit);
            // Indices below _UpCount are the rising leg. The falling leg has one point fewer
            // because the top is not repeated.
            bool up = index < _UpCount;
            var info = new AutoStepRunningInfo
            {
                Current = new AutoStepPoint { IsUpProcess = up, Value = value, ProcessPointIndex = up ? index : index - _UpCount, ProcessPointsCount = up ? _UpCount : _UpCount - 1 },
                CycleIndex = _Cycle,
                Cycles = Math.Max(1, _Option.Cycles),
            };
            _Pending.Add(() => OnRunningInfoChanged?.Invoke(this, info));
        }

        private void SetState(AutoStepRunningState state)
        {
            RunningState = state;
            _Pending.Add(() => OnAutoStepRunningStateChanged?.Invoke(this, state));
        }
    }
}
