/*
 * Checks the extension interface service: which interface it registers for a gas or a liquid
 * controller, how registering again replaces it, and how Stop, Suspend and Resume gate the two
 * outputs DRV1 and DRV2. It also checks that reciprocation switches only the outputs set to
 * reciprocation mode, and that the main form's dialog can switch outputs while the service is
 * suspended. The asserts read the simulated board's DigitalOutputs as a bit mask: DRV1 is 1 and
 * DRV2 is 2, so both on is 3. Every test shares one service instance and one board, so each puts
 * modes, outputs and suspension back in finally.
 */
using IXVOTRA.BLL;
using IXVOTRA.BLL.Controller.Liquid;
using IXVOTRA.BLL.ExtInterface;
using IXVOTRA.BLL.Test;
using Xmas12.Business.Simulators;

namespace IXVOTRA.Tests
{
    public class ExtInterfaceTests
    {
        /// <summary>
        /// One shared instance, so each test sees whatever interfaces and states earlier tests left
        /// behind.
        /// </summary>
        private static ExtendInterfaceService Service => ExtendInterfaceService.Instance;

        [Fact]
        public void ProgramRegistersAndStartsOneInterfaceOfTheControllersKind()
        {
            // A gas controller registers a GasLiquidSeparatorInterface; switching to liquid must
            // replace it with a running ZeroReturnerInterface bound to the new controller and stop
            // the separator.
            TestHost.Controller(false);
            var separator = Assert.IsType<GasLiquidSeparatorInterface>(Assert.Single(Service.Interfaces));
            TestHost.WaitFor(() => Program.MainForm.IsHandleCreated, 3000); // the form closes on its own thread only once it has a handle
            var liquid = TestHost.Controller(true);
            var returner = Assert.IsType<ZeroReturnerInterface>(Assert.Single(Service.Interfaces));
            Assert.Same(liquid, returner.Controller);
            Assert.True(returner.IsRunning && Service.IsStarted);
            Assert.False(separator.IsRunning);
        }

        [Fact]
        public void RegisteringAgainReplacesTheInterfaceOfItsKind()
        {
            var liquid = (LiquidController)TestHost.Controller(true);
            var old = Service.Interfaces.Single();
            // Registering a second interface of the same kind replaces the first and stops it;
            // Start is still needed before the new one runs.
            Service.RegisterInterface(new ZeroReturnerInterface(liquid));
            Service.Start(liquid);
            Assert.NotSame(old, Assert.Single(Service.Interfaces));
            Assert.False(old.IsRunning);
        }

        [Fact]
        public void StopEndsTheInterfacesAndSwitchesTheOutputsOff()
        {
            var liquid = TestHost.Controller(true);
            // Both outputs can be switched while the service runs. After Stop they are off, the
            // interface has stopped, and SetStatus is refused.
            Assert.True(Service.DRV1.SetStatus(true) && Service.DRV2.SetStatus(true));
            Service.Stop();
            try { Assert.False(Service.DRV1.IsOn || Service.DRV2.IsOn || Service.Interfaces.Single().IsRunning || Service.DRV1.SetStatus(true)); }
            finally { Service.Start(liquid); }
            Assert.True(Service.Interfaces.Single().IsRunning && Service.DRV1.SetStatus(true));
            Service.DRV1.SetStatus(false);
        }

        [Fact]
        public void SuspendedOutputsRefuseTheProgramUntilResumed()
        {
            TestHost.Controller(true);
            // While suspended, SetStatus returns false and leaves the output off; Resume in
            // finally ends the suspension even on failure.
            Service.Suspend();
            try { Assert.False(Service.DRV2.SetStatus(true)); Assert.False(Service.DRV2.IsOn); }
            finally { Service.Resume(); }
            Assert.True(Service.DRV2.SetStatus(true));
            // A value of 2 means only DRV2's bit is set.
            Assert.Equal(2, SimulatedBoard.Instance.Read().DigitalOutputs);
            Assert.True(Service.DRV2.SetStatus(false));
        }

        [Fact]
        public void ReciprocationSwitchesTheOutputsInItsMode()
        {
            var liquid = (LiquidController)TestHost.Controller(true);
            // With both modes None, there is no output to switch, so turning the valve on returns
            // false.
            Assert.False(liquid.ReciprocationExtValveTurnOn());
            Service.DRV1.RunningMode.Mode = Service.DRV2.RunningMode.Mode = ExtendInterfaceRunningMode.PressureReciprocationControl;
            try
            {
                Assert.True(liquid.ReciprocationExtValveTurnOn());
                // Both outputs are in reciprocation mode, so both bits are set: 1 + 2 = 3.
                Assert.Equal(3, SimulatedBoard.Instance.Read().DigitalOutputs);
                liquid.ReciprocationExtValveTurnOff();
                Assert.Equal(0, SimulatedBoard.Instance.Read().DigitalOutputs);
                Service.DRV1.RunningMode.Mode = ExtendInterfaceRunningMode.None;
                Assert.True(liquid.ReciprocationExtValveTurnOn());
                // Only DRV2 is still in reciprocation mode, so only bit 2 is set.
                Assert.Equal(2, SimulatedBoard.Instance.Read().DigitalOutputs);
                liquid.ReciprocationExtValveTurnOff();
            }
            finally { Service.DRV1.RunningMode.Mode = Service.DRV2.RunningMode.Mode = ExtendInterfaceRunningMode.None; }
        }

        [Fact]
        public void TheMainFormsDialogSwitchesTheOutputsWhileSuspendedAndResumesOnClose()
        {
            TestHost.Controller(true);
            try
            {
                // The dialog is opened through the main form's named click handler, and the
                // service stays suspended while it is open.
                var dlg = TestHost.OpenFromMainForm<ExtendInterfaceTestForm>("btnExternalInterfaces_Click");
                Assert.True(Service.IsSuspended);
                // The dialog's controls belong to its UI thread, so the list box items are read
                // through Invoke.
                var text = (string)dlg.Invoke(new Func<string>(() => string.Join(",", dlg.Controls.OfType<ListBox>().Single().Items.Cast<object>())));
                Assert.Contains("ZeroReturnerInterface: running", text);
                Assert.Contains("DRV2", text);
                var box = dlg.Controls.OfType<CheckBox>().Single(b => b.Text == "DRV1");
                // Checking the DRV1 box turns the output on even though the service is suspended.
                dlg.Invoke(new Action(() => box.Checked = true));
                Assert.True(Service.DRV1.IsOn);
                dlg.Invoke(new Action(() => box.Checked = false));
                Assert.False(Service.DRV1.IsOn);
                // BeginInvoke keeps the test thread from blocking while the dialog closes; the
                // wait then expects it disposed and the service resumed within 10 s.
                dlg.BeginInvoke(new Action(dlg.Close));
                Assert.True(TestHost.WaitFor(() => dlg.IsDisposed && !Service.IsSuspended, 10000));
            }
            finally { Service.Resume(); Service.DRV1.Switch(false); }
        }
    }
}
