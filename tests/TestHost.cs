using System.Reflection;
using IXVOTRA.BLL;
using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.Controller.Liquid;
using Xmas12.Business.Simulators;

namespace IXVOTRA.Tests
{
    /// <summary>Starts the program's own controller path once per board kind, on ports of its own.</summary>
    internal static class TestHost
    {
        private static readonly object s_Lock = new object();

        static TestHost()
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("IXVOTRA_TEST_PORT"), out int p) ? p : 5760;
            Environment.SetEnvironmentVariable("IXVOTRA_PORT", port.ToString());
            Environment.SetEnvironmentVariable("XMAS12_EXIT_PORT", (port + 10).ToString());
        }

        /// <summary>The running controller of the given kind, built by Program.InitializeController.</summary>
        public static BaseController Controller(bool liquid)
        {
            lock (s_Lock)
            {
                var board = SimulatedBoard.Instance;
                board.IsOnline = true;
                board.IsLiquid = liquid;
                if (!(Program.Controller is LiquidController == liquid && Program.Controller != null))
                {
                    Program.Controller?.UnInitialize();
                    Program.InitializeController(Program.Controller == null);
                    WaitFor(() => Program.MainForm.IsHandleCreated);
                }
                Program.Controller.SetMeasure();
                return Program.Controller;
            }
        }

        /// <summary>
        /// Runs a button handler of the main form on that form's thread, as a click does, and
        /// returns the window it opens once its handle exists.
        /// </summary>
        public static T OpenFromMainForm<T>(string handler) where T : Form
        {
            Form main = Program.MainForm;
            WaitFor(() => main.IsHandleCreated, 3000);
            var click = main.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            main.BeginInvoke(new Action(() => click.Invoke(main, new object[] { null, EventArgs.Empty })));
            T form = null;
            Assert.True(WaitFor(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault())?.IsHandleCreated == true));
            return form;
        }

        /// <summary>Waits until the condition holds; false after the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
