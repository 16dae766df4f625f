using Xmas12.Business.Simulators;
using Xmas12.Log;

namespace IXVOTRA.Platform
{
    /// <summary>Sets up the machine box and powers the control board (here the simulated one).</summary>
    public static class PlatformManager
    {
        public static void Initialize()
        {
            LogHelper.Info("Platform initialized: {0}", Environment.MachineName);
        }

        public static void PowerOnController() => SimulatedBoard.Instance.PowerOn();

        /// <summary>Powers the board off.</summary>
        public static void UnInitialize()
        {
            SimulatedBoard.Instance.PowerOff();
        }
    }
}
