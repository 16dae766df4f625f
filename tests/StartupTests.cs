/*
 * Checks that startup builds the controller and main form matching the simulated board: a liquid
 * board gives the liquid pair after a finished self-test, repeated switching still ends on a gas
 * controller bound to the simulator's serial number, and an offline board falls back to gas with
 * an empty firmware category.
 */
using IXVOTRA.BLL;
using IXVOTRA.BLL.Controller.Gas;
using IXVOTRA.BLL.Controller.Liquid;
using IXVOTRA.BLL.Gas;
using IXVOTRA.BLL.Liquid;
using IXVOTRA.Common;
using IXVOTRA.Common.Enum;
using Xmas12.Business.Simulators;

namespace IXVOTRA.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartPathBuildsTheControllerAndFormOfEachBoardKind()
        {
            var liquid = TestHost.Controller(true);
            Assert.IsType<LiquidController>(liquid);
            Assert.IsType<LiquidControllerMainForm>(Program.MainForm);
            Assert.Contains("IXVOTRA-HPL", liquid.FirmwareVersion.Category);
            Assert.Equal(100, PowerOnSelfTest.Progress);
            Assert.Equal(SystemStatus.Ok, XEnvironment.SystemStatus);

            // Each call asks for the other kind, so TestHost.Controller uninitializes and rebuilds
            // the controller every time.
            for (int i = 0; i < 3; i++) { TestHost.Controller(false); TestHost.Controller(true); }
            var gas = TestHost.Controller(false);
            Assert.IsType<GasController>(gas);
            Assert.IsType<GasControllerMainForm>(Program.MainForm);
            Assert.Equal(SimulatedBoard.Instance.SerialNumber, gas.Board.SerialNumber);
        }

        [Fact]
        public void WithoutABoardTheGasControllerIsChosen()
        {
            SimulatedBoard.Instance.IsOnline = false;
            // The finally block puts the shared simulator back online so later tests see a
            // connected board.
            try
            {
                var controller = ControllerManager.GetController();
                Assert.IsType<GasController>(controller);
                Assert.Equal(string.Empty, controller.FirmwareVersion.Category);
            }
            finally { SimulatedBoard.Instance.IsOnline = true; }
        }
    }
}
