/*
 * A Windows Forms panel for a liquid controller. It shows firmware and hardware versions and a
 * grid of live board readings, and has buttons that send vent, measure and control commands or
 * open test dialogs. The grid is bound to a table from LiquidControlDataTable. Refreshing is
 * driven by a System.Threading.Timer, which is created lazily on a background task the first time
 * the Update checkbox is turned on. Each tick marshals onto the UI thread with Invoke and copies
 * LiquidControlBoard.Instance.Livedata into the bound table. Dispose halts and releases that
 * timer.
 */
using System;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using IXVOTRA.BLL.Product;
using IXVOTRA.BLL.Controller.Liquid;
using IXVOTRA.BLL.Controller.Liquid.Board;
using IXVOTRA.BLL.Diagnosis.Logs;
using System.Threading.Tasks;
using IXVOTRA.BLL.Controller.Board;
using IXVOTRA.BLL.Test;
using IXVOTRA.BLL.Diagnosis;

namespace IXVOTRA.BLL.Liquid
{
    public partial class LiquidControllerMainForm : Form
    {
        /// <summary>
        /// The version label and the grid setup need the controls made by InitializeComponent, so
        /// it must run first.
        /// </summary>
        public LiquidControllerMainForm(LiquidController controller)
        {
            this.LiquidController = controller;

            this.InitializeComponent();

            this.InitializeGridView();

            // Starting at false means the first checkbox change turns updating on.
            this.IsUpdateData = false;
            this.lblVersions.Text = $"{LiquidController.FirmwareVersion}, {LiquidController.HardwareVersion}";

        }
        /// <summary>
        /// Each form has its own timer. It is created only once, and disposing the form stops it
        /// and clears it.
        /// </summary>
        private System.Threading.Timer _UpdatingTimer;

        public LiquidController LiquidController { get; private set; }
        public bool IsUpdateData { get; private set; }

        #region Attributes...
        private Button btnDebug;
        private DataGridView dgvData;

        private Button btnVent;
        private Button btnMeasure;
        private Button btnControl;
        private Button btnTarget;
        private Label lblVersions;
        private Button btnAutoStepTest;
        private Button btnFrontDoorInfo;
        private Button btnFan;

        #endregion
        #region Methods...

        /// <summary>
        /// Turning updates on for the first time creates the timer on a background task. Later
        /// toggles only restart or halt it. Change(Timeout.Infinite, Timeout.Infinite) halts the timer
        /// without disposing it.
        /// </summary>
        private void chbUpdate_CheckedChanged(object sender, EventArgs e)
        {
            // The state is toggled instead of read from Checked. Writing the same value back to
            // Checked raises no new CheckedChanged event, so the flag and the box stay in step.
            this.IsUpdateData = !this.IsUpdateData;
            this.chbUpdate.Checked = this.IsUpdateData;
            if (this.IsUpdateData)
            {
                if (_InitializingTask == null)
                {
                    // _InitializingTask is never reset, so the timer is created by at most one
                    // task.
                    _InitializingTask = new Task(InitializeProc);
                    _InitializingTask.Start();
                }
                // While the task is still in its one-second wait, the timer is null and this call
                // does nothing; InitializeProc reads IsUpdateData itself. Once the timer exists,
                // ticks come at 1000 ms, then 1330 and 1660 ms and so on.
                _UpdatingTimer?.Change(interval, updateInterval);
            }
            else
            {
                _UpdatingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void InitializeGridView()
        {
            this.dgvData.RowStateChanged += DgvData_RowStateChanged;
            // The grid generates its columns from the table when DataSource is set, so the width
            // settings below come after this line.
            this.dgvData.DataSource = LiquidControlDataTable.NewDataTable();

            this.dgvData.BackgroundColor = Color.White;
            this.dgvData.ShowCellToolTips = true;

            this.dgvData.ScrollBars = ScrollBars.Both;

            DataGridViewCellStyle columnHeaderStyle = new DataGridViewCellStyle();
            columnHeaderStyle.Font = new Font("Arial Unicode", 14, FontStyle.Bold);
            columnHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.dgvData.ColumnHeadersDefaultCellStyle = columnHeaderStyle;
            this.dgvData.ColumnHeadersHeight = 40;

            // The count check keeps the indexes below in range. The widths sum to 440 pixels of
            // the grid's 580.
            if (this.dgvData.Columns.Count >= 3)
            {
                this.dgvData.Columns[0].Width = 150;
                this.dgvData.Columns[1].Width = 150;
                this.dgvData.Columns[2].Width = 140;
            }

            this.dgvData.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.Color.LightGray;

            this.dgvData.DefaultCellStyle.Font = new Font("Arial Unicode", 12, FontStyle.Bold);
            this.dgvData.RowTemplate.Height = 30;
        }

        private void DgvData_RowStateChanged(object? sender, DataGridViewRowStateChangedEventArgs e)
        {
            // Numbers each row from 1 in its header, so index 0 shows "1".
            e.Row.HeaderCell.Value = string.Format("{0}", e.Row.Index + 1);
        }

        /// <summary>
        /// After a one-second wait, creates the timer only if none exists and the form is still
        /// open. Its first tick comes after 1000 ms and then every 300 ms; it starts halted when
        /// updates were turned off during the wait.
        /// </summary>
        private void InitializeProc()
        {
            // Blocks a thread-pool thread for one second before checking for the timer.
            Task.Delay(1000).Wait();

            if (_UpdatingTimer == null && !this.IsDisposed)
            {
                _UpdatingTimer = new System.Threading.Timer(UpdatingTask, null, this.IsUpdateData ? interval : Timeout.Infinite, 300);
            }
        }

        private Task _InitializingTask = null;
        private const int interval = 1000;
        private const int updateInterval = 330;

        /// <summary>
        /// Runs on a thread-pool thread for each timer tick, not on the UI thread.
        /// </summary>
        private void UpdatingTask(object? state)
        {
            #region -----Method 2 - 判断对象释放状态，进行对象访问-----
            // Once the grid is disposed, the timer is only halted here; releasing it is left to
            // Dispose.
            if (!this.dgvData.IsDisposed)
            {
                // InvokeRequired is true on the timer thread, so UpdatingData runs on the UI
                // thread, which owns the grid and its bound table.
                if (this.dgvData.InvokeRequired) //等待异步
                {
                    try
                    {
                        // Invoke blocks until the UI thread has run the update.
                        // InvalidOperationException, ObjectDisposedException among them, is
                        // ignored for the case where the form closes between the IsDisposed
                        // check and this call.
                        this.dgvData.Invoke(UpdatingData);
                    }
                    catch (InvalidOperationException) { }
                }
                else //直接更新
                {
                    UpdatingData();
                }
            }
            else
            {
                _UpdatingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
            #endregion
        }

        private void UpdatingData()
        {
            // If DataSource is not a DataTable, the cast gives null and the tick does nothing.
            DataTable dt = this.dgvData.DataSource as DataTable;
            if (dt == null) return;

            LiquidControlDataTable.UpdateDataRows(dt, LiquidControlBoard.Instance.Livedata);
        }


        private int condition = 0;
        private DiagnosisLogger diagLogger = null;
        private System.Threading.Timer loggerTimer = null;
        private void btnDebug_Click(object sender, EventArgs e)
        {
        }

        private void timer_Tick(object state)
        {
            // While diagLogger is null, the ?. skips the call entirely. Otherwise, each call logs
            // a fixed MachineState item stamped with the current time.
            diagLogger?.Log(new DiagnosisLogItem(DateTime.Now, 202, Common.Enum.TriggerType.MachineState, "Error mesage...", "The Causes is ...", "The Solution is...",null));
        }
        #endregion

        #region P/V control

        private void btnVent_Click(object sender, EventArgs e)
        {
            // Commands are sent straight from the UI thread, so a slow controller call blocks the
            // form.
            LiquidController.SetVent();
        }

        private void btnMeasure_Click(object sender, EventArgs e)
        {
            this.LiquidController.SetMeasure();
        }

        private void btnControl_Click(object sender, EventArgs e)
        {
            this.LiquidController.SetControl();
        }
        private void btnTarget_Click(object sender, EventArgs e)
        {
            // Parsing uses the current culture. Text that does not parse leaves both the
            // controller and the button caption unchanged. For example, "12.5" sends a gauge
            // target of 12.5 kPa and relabels the button "Target: 12.5".
            if (double.TryParse(this.txtTarget.Text.Trim(), out double target))
            {
                this.LiquidController.SetControl(Xmas12.Core.PressureType.Gauge,target , Xmas12.Core.PressureUnit.kPa);
                this.btnTarget.Text = $"Target: {target}";
            }
        }

        private void btnAutoStepTest_Click(object sender, EventArgs e)
        {
            // The dialog is modal, and the using block disposes it after it closes.
            using (AutoStepTestForm dlg = new AutoStepTestForm(this.LiquidController))
            {
                dlg.ShowDialog();
            }
        }

        private void btnExternalInterfaces_Click(object sender, EventArgs e)
        {
            using (ExtendInterfaceTestForm dlg = new ExtendInterfaceTestForm(this.LiquidController))
            {
                // The extend-interface service is suspended only while the modal dialog is open,
                // and resumed once it closes.
                ExtInterface.ExtendInterfaceService.Instance.Suspend();
                dlg.ShowDialog();
                ExtInterface.ExtendInterfaceService.Instance.Resume();
            }
        }

        private void btnFan_Click(object sender, EventArgs e)
        {
            // Polling starts only when the board reports that the suction task started.
            if(this.LiquidController.LiquidBoard.StartAuxiliaryLiquidSuctionTask())
            {
                Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    // The loop polls with no delay. Each Invoke waits for the UI thread, which
                    // paces the loop. It ends when the board leaves the executing state, or when
                    // progress reaches 100 or goes above it.
                    while (true)
                    {
                        int progress = this.LiquidController.LiquidBoard.ControlExecutingProgress;
                        if (this.LiquidController.LiquidBoard.Status != ControlBoard.ControlBoardStatus.LiquidSuctionCtrl_Executing ||
                              progress > 100)
                        {
                            break;
                        }
                        this.txtFanRatio.Invoke(() =>
                        {
                            this.txtFanRatio.Text = progress.ToString();
                        });
                        if (progress == 100)
                        {
                            break;
                        }
                    }
                    // After the loop, the progress is read once more, so the text box shows the
                    // final value.
                    this.txtFanRatio.Invoke(() =>
                    {
                        this.txtFanRatio.Text = this.LiquidController.LiquidBoard.ControlExecutingProgress.ToString();
                    });
                });
            }
        }

        private void btnFrontDoorInfo_Click(object sender, EventArgs e)
        {

            // Shown modeless, so the main form stays usable while the door form is open.
            FrontDoorForm frm = new FrontDoorForm();
            frm.Show();
        }
        #endregion

        /// <summary>
        /// Stops and clears the timer before disposal, so no further tick reaches a disposed
        /// grid.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _UpdatingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            _UpdatingTimer?.Dispose();
            _UpdatingTimer = null;
            // The components container is created by designer code and is released only on an
            // explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private TextBox txtFanRatio;
        private TextBox txtTarget;
        private Button btnExternalInterfaces;
        private CheckBox chbUpdate;

    }
}
