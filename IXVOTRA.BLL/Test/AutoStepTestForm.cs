/*
 * Test window that drives the shared auto-step manager against the given controller. The
 * constructor sets one fixed run and subscribes to the manager's running-info and state events,
 * and OnClosing unsubscribes from them. Manager events may arrive off the UI thread, so both
 * handlers re-enter through Invoke before touching controls. The Start button toggles between
 * starting and stopping, Pause toggles between pausing and continuing, and the point buttons move
 * the run one point forward or back.
 */
using System.ComponentModel;
using IXVOTRA.BLL.App.Steps.Auto;
using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.NngService;
using IXVOTRA.Common.Enum;
using Xmas12.Business.Output;
using Xmas12.Core;

namespace IXVOTRA.BLL.Test
{
    public partial class AutoStepTestForm : Form
    {
        public AutoStepTestForm(BaseController controller)
        {
            InitializeComponent();

            // Pause stays hidden until the manager reports Running.
            btnPause.Visible = false; btnStart.Text = "Start";

            int cycles = 0;
            int dwellTimeSeconds = 10;

            // Dwell 10 s at each point, cycles 0 (run once), no interval; 0 to 8000 kPa gauge in 5
            // points, stepping up and down.
            AutoStepOption option = new AutoStepOption(StepMode.UpAndDown, TravelMode.Linear, dwellTimeSeconds, cycles, 0, 0, 8000, PressureUnit.kPa, PressureType.Gauge, 5);
            AutoStepManager.Instance.SetOption(option).SetOutput(controller);
            // Removing before adding keeps this form's handlers on the shared manager subscribed
            // once.
            AutoStepManager.Instance.OnRunningInfoChanged -= Instance_OnRunningInfoChanged;
            AutoStepManager.Instance.OnRunningInfoChanged += Instance_OnRunningInfoChanged;

            AutoStepManager.Instance.OnAutoStepRunningStateChanged -= Instance_OnAutoStepRunningStateChanged;
            AutoStepManager.Instance.OnAutoStepRunningStateChanged += Instance_OnAutoStepRunningStateChanged;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            AutoStepManager.Instance.OnRunningInfoChanged -= Instance_OnRunningInfoChanged;
            AutoStepManager.Instance.OnAutoStepRunningStateChanged -= Instance_OnAutoStepRunningStateChanged;
        }

        private void Instance_OnAutoStepRunningStateChanged(AutoStepManager sender, AutoStepRunningState state)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the raising thread until the buttons are updated on the UI thread.
                Invoke(new Action<AutoStepRunningState>(UpdateRunningState), state);
                return;
            }

            UpdateRunningState(state);
        }

        /// <summary>
        /// Paused only relabels the pause button; Start still reads "Stop", so a paused run can be
        /// stopped.
        /// </summary>
        private void UpdateRunningState(AutoStepRunningState state)
        {
            switch (state)
            {
                case AutoStepRunningState.Running:
                    btnStart.Text = "Stop";
                    btnPause.Text = "Pause"; btnPause.Visible = true;
                    break;
                case AutoStepRunningState.Stopped:
                    btnStart.Text = "Start";
                    btnPause.Visible = false;
                    break;
                case AutoStepRunningState.Paused:
                    btnPause.Text = "Continue";
                    break;
            }
        }

        private void Instance_OnRunningInfoChanged(AutoStepManager sender, AutoStepRunningInfo runningInfo)
        {
            if (lblInfo.InvokeRequired)
            {
                lblInfo.Invoke(new Action<AutoStepRunningInfo>(UpdateInfo), runningInfo);
                return;
            }

            UpdateInfo(runningInfo);
        }

        private void UpdateInfo(AutoStepRunningInfo info)
        {
            string mode = info.Current.IsUpProcess ? "UP" : "DOWN";
            // Indexes are zero-based and shown plus one; for example, ProcessPointIndex 2 of
            // ProcessPointsCount 5 in CycleIndex 0 of Cycles 1 reads "index =3/5, Circle=1/1".
            lblInfo.Text = $"Point={info.Current.Value}; Process = {mode}; index ={info.Current.ProcessPointIndex + 1}/{info.Current.ProcessPointsCount}, Circle={info.CycleIndex + 1}/{info.Cycles}";
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Any state other than Stopped, including Paused, makes this button stop the run.
            if (AutoStepManager.Instance.RunningState == AutoStepRunningState.Stopped)
            {
                AutoStepManager.Instance.Start();
            }
            else
            {
                AutoStepManager.Instance.Stop();
            }
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            // Any state other than Paused calls Pause, so a running run pauses and a paused one
            // continues.
            if (AutoStepManager.Instance.RunningState == AutoStepRunningState.Paused)
                AutoStepManager.Instance.Continue();
            else
                AutoStepManager.Instance.Pause();
        }

        private void btnNextPoint_Click(object sender, EventArgs e)
        {
            AutoStepManager.Instance.MoveToTheNextPoint();
        }

        private void btnPrevPoint_Click(object sender, EventArgs e)
        {
            AutoStepManager.Instance.MoveToThePrevPoint();
        }
    }
}
