using IXVOTRA.ConfigCenter;
using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.Controller.Gas;
using IXVOTRA.BLL.Controller.Liquid;
using Xmas12.Business.Simulators;

namespace IXVOTRA.BLL.ExtInterface
{
    /// <summary>What an external interface is used for.</summary>
    public enum ExtendInterfaceRunningMode { None, PressureReciprocationControl }

    /// <summary>The running mode of an interface.</summary>
    public class ExtInterfaceRunningMode
    {
        public ExtendInterfaceRunningMode Mode { get; set; }
    }

    /// <summary>An external I/O interface of the machine.</summary>
    public abstract class ExtInterfaceBase
    {
        protected ExtInterfaceBase(BaseController controller = null) { Controller = controller; }

        public virtual string Name => GetType().Name;
        /// <summary>The controller the interface was made for (none for the outputs).</summary>
        public BaseController Controller { get; }
        public ExtInterfaceRunningMode RunningMode { get; } = new ExtInterfaceRunningMode();
        public bool IsRunning { get; private set; }

        public virtual void Start(BaseController controller) => IsRunning = true;

        public virtual void Stop() => IsRunning = false;
    }

    /// <summary>A digital output of the board (DRV1 is bit 0, DRV2 bit 1).</summary>
    public class DOInterface : ExtInterfaceBase
    {
        private readonly int _Bit;

        public DOInterface(string name, int bit) { Name = name; _Bit = bit; }

        public override string Name { get; }

        public bool IsOn => (SimulatedBoard.Instance.Read().DigitalOutputs & (1 << _Bit)) != 0;

        /// <summary>Switches the output; refused while the service is stopped or suspended or the board does not answer.</summary>
        public bool SetStatus(bool on) => ExtendInterfaceService.Instance.IsStarted && !ExtendInterfaceService.Instance.IsSuspended && Switch(on);

        /// <summary>Switches the output whatever the service does (the test dialog).</summary>
        public bool Switch(bool on)
        {
            if (!SimulatedBoard.Instance.Answers) return false;
            SimulatedBoard.Instance.Write(s => s.DigitalOutputs = (byte)(on ? s.DigitalOutputs | (1 << _Bit) : s.DigitalOutputs & ~(1 << _Bit)));
            return true;
        }
    }

    /// <summary>The zero returner of a liquid machine.</summary>
    public class ZeroReturnerInterface : ExtInterfaceBase
    {
        public ZeroReturnerInterface(LiquidController controller) : base(controller) { }
    }

    /// <summary>The gas-liquid separator of a gas machine.</summary>
    public class GasLiquidSeparatorInterface : ExtInterfaceBase
    {
        public GasLiquidSeparatorInterface(GasController controller) : base(controller) { }
    }

    /// <summary>Holds and runs the external interfaces and the two digital outputs.</summary>
    public class ExtendInterfaceService
    {
        public static ExtendInterfaceService Instance { get; } = new ExtendInterfaceService();

        private readonly List<ExtInterfaceBase> _Interfaces = new List<ExtInterfaceBase>();

        private ExtendInterfaceService() { }

        public DOInterface DRV1 { get; } = new DOInterface("DRV1", 0);
        public DOInterface DRV2 { get; } = new DOInterface("DRV2", 1);
        public bool IsSuspended { get; private set; }
        public bool IsStarted { get; private set; }

        public IList<ExtInterfaceBase> Interfaces { get { lock (_Interfaces) return _Interfaces.ToList(); } }

        /// <summary>One interface per kind, all of one controller: a new one replaces the one of its kind and those of an earlier controller.</summary>
        public void RegisterInterface(ExtInterfaceBase extInterface)
        {
            lock (_Interfaces)
            {
                foreach (var old in _Interfaces.Where(o => o.GetType() == extInterface.GetType() || o.Controller != extInterface.Controller).ToList())
                {
                    old.Stop();
                    _Interfaces.Remove(old);
                }
                _Interfaces.Add(extInterface);
            }
        }

        /// <summary>Starts the interfaces; the outputs take their modes from the user settings.</summary>
        public void Start(BaseController controller)
        {
            var modes = UserConfigManager.GetExtInterfaceConfig();
            DRV1.RunningMode.Mode = modes.DRV1Mode;
            DRV2.RunningMode.Mode = modes.DRV2Mode;
            foreach (var i in Interfaces) i.Start(controller);
            IsStarted = true;
        }

        /// <summary>Stops the interfaces and switches the outputs off.</summary>
        public void Stop()
        {
            foreach (var i in Interfaces) i.Stop();
            DRV1.Switch(false);
            DRV2.Switch(false);
            IsStarted = false;
        }

        public void Suspend() => IsSuspended = true;

        public void Resume() => IsSuspended = false;
    }
}
