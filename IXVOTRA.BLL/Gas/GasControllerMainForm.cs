/*
 * A service window for one gas controller that shows its live data in a read-only grid and sends
 * mode and target-pressure commands to it. Checking "Update data" starts a one-time background
 * task that waits a second and then creates a thread-pool timer. Every 330 ms that timer marshals
 * onto the UI thread and copies the board's live data into the grid's bound DataTable. Other
 * buttons switch the controller to vent, measure or control, send a target in kPa, or open the
 * step-test and external-interface dialogs. Disposing the form stops and releases the timer.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IXVOTRA.BLL.Controller.Board;
using IXVOTRA.BLL.Controller.Gas.Board;
using IXVOTRA.BLL.Diagnosis.Logs;
using IXVOTRA.BLL.ExtInterface;
using IXVOTRA.BLL.Test;
using IXVOTRA.Common.CConf;
using Xmas12.Business.PressureModule;
using Xmas12.Core;
using Xmas12.OS.Threading;

namespace IXVOTRA.BLL.Gas
{
    public class GasControllerMainForm : System.Windows.Forms.Form
    {
        #region Fields
        /// <summary>
        /// Each form has its own timer, and disposing the form stops and clears it.
        /// </summary>
        private System.Threading.Timer _UpdatingTimer;
        /// <summary>
        /// Created and started only on the first check of "Update data"; later checks only restart
        /// the timer.
        /// </summary>
        private Task _InitializingTask = null;

        static bool s_IsControllerPowerOn;

        int condition = 0;

        DiagnosisLogger diagLogger = null;
        System.Threading.Timer loggerTimer = null;
        #endregion

        #region Properties
        public Controller.Gas.GasController GasController { get; private set; }

        public bool IsUpdateData { get; private set; }
        #endregion

        #region Init
        /// <summary>
        /// InitializeComponent must run before InitializeGridView because it creates dgvData. The
        /// label then reads "firmware, hardware".
        /// </summary>
        public GasControllerMainForm(Controller.Gas.GasController controller)
        {
            this.GasController = controller;
            this.InitializeComponent();

            this.InitializeGridView();

            this.IsUpdateData = false;

            lblVersions.Text = $"{this.GasController.FirmwareVersion}, {this.GasController.HardwareVersion}";
        }

        private void chbUpdate_CheckedChanged(object sender, EventArgs e)
        {
            // Flips the flag rather than reading Checked, then writes it back. Assigning the value
            // Checked already holds raises no new CheckedChanged, so this does not recurse.
            this.IsUpdateData = !this.IsUpdateData;
            this.chbUpdate.Checked = this.IsUpdateData;

            if (this.IsUpdateData)
            {
                if (_InitializingTask == null)
                {
                    _InitializingTask = new Task(InitializeProc);
                    _InitializingTask.Start();
                }

                // On the first check the timer does not exist yet, so this does nothing, and
                // InitializeProc creates it, running if updating is still on. Later checks restart
                // it with a 1000 ms delay and a 330 ms period.
                _UpdatingTimer?.Change(1000, 330);
            }
            else
            {
                // Timeout.Infinite for both arguments halts callbacks without disposing the timer.
                _UpdatingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void InitializeGridView()
        {
            this.dgvData.RowStateChanged += DgvData_RowStateChanged;

            // Columns are generated from the bound table, so the loop below sees them.
            this.dgvData.DataSource = GasControlDataTable.NewDataTable();

            this.dgvData.BackgroundColor = Color.White;
            this.dgvData.ShowCellToolTips = true;
            this.dgvData.ScrollBars = ScrollBars.Both;

            foreach (DataGridViewColumn column in this.dgvData.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            var columnHeaderStyle = new DataGridViewCellStyle();
            columnHeaderStyle.Font = new Font("Arial Unicode", 14, FontStyle.Bold);
            columnHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            this.dgvData.ColumnHeadersDefaultCellStyle = columnHeaderStyle;
            this.dgvData.ColumnHeadersHeight = 40;

            // Fixed widths are applied only when the table produced at least three columns.
            if (this.dgvData.Columns.Count >= 3)
            {
                this.dgvData.Columns[0].Width = 150;
                this.dgvData.Columns[1].Width = 150;
                this.dgvData.Columns[2].Width = 180;
            }


            this.dgvData.AlternatingRowsDefaultCellStyle.BackColor = Color.LightGray;

            this.dgvData.DefaultCellStyle.Font = new Font("Arial Unicode", 12, FontStyle.Bold);
            this.dgvData.RowTemplate.Height = 30;
        }

        private void DgvData_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            // Numbers rows from one: the row at index 0 shows "1".
            e.Row.HeaderCell.Value = string.Format("{0}", e.Row.Index + 1);
        }

        private void InitializeProc()
        {
            // Runs on a pool thread, so this one-second wait does not block the UI.
            Task.Delay(1000).Wait();
            if (null == _UpdatingTimer && !this.IsDisposed)
            {
                _UpdatingTimer = new System.Threading.Timer(UpdatingTask, null, this.IsUpdateData ? 1000 : Timeout.Infinite, 330);
            }
        }

        /// <summary>
        /// Timer callback on a pool thread. It uses the synchronous Invoke so grid updates happen
        /// on the UI thread. An InvalidOperationException (ObjectDisposedException among them) is
        /// swallowed when the form closes between the IsDisposed check and the Invoke. Once the
        /// grid is disposed, the timer is stopped.
        /// </summary>
        private void UpdatingTask(object state)
        {
            if (!this.dgvData.IsDisposed)
            {
                if (dgvData.InvokeRequired)
                {
                    try
                    {
                        dgvData.Invoke(new System.Action(UpdatingData));
                    }
                    catch(InvalidOperationException) { }
                }
                else
                {
                    UpdatingData();
                }
            }
            else
            {
                _UpdatingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Leaves early when the grid is not bound to a DataTable. Otherwise it refreshes the rows
        /// in place from the board's current live data.
        /// </summary>
        private void UpdatingData()
        {
            var dataTable = this.dgvData.DataSource as DataTable;
            if (null == dataTable)
                return;

            GasControlDataTable.UpdateDataRows(dataTable, GasControlBoard.Instance.Livedata);
        }
        #endregion

        #region Tests
        private void btnDebug_Click(object sender, EventArgs e)
        {
            var ndigit = 0;

            var pressureModule = GasControlBoard.Instance.PositiveSupplyPM;
            // Converts the module's upper range value, scaled by 1e-3, from the channel's unit
            // into the controller's display unit.
            double targetURV = Xmas12.Core.Unit.Convert(pressureModule.Channel.Range.URV * 1e-3, pressureModule.Channel.PUnit, GasController.PressureUnit);
            if (double.IsNaN(targetURV))
                ndigit = 0;

            // Integer digit count of the range: 700 gives log10 ≈ 2.85, truncated to 2, plus 1, so
            // 3.
            ndigit = (int)(Math.Log(Math.Abs(targetURV), 10)) + 1;
            // Falls back to 0 when the controller's Digits setting is smaller than that count.
            if (this.GasController.Digits - ndigit < 0)
                ndigit = 0;

            // Supply pressure converted from kPa to the display unit, then formatted with ndigit
            // decimals.
            var ThePSupplyValue = Xmas12.Core.PressureUnit.ConvertFromKPa(GasControlBoard.Instance.Livedata.PSupply_kPa, GasController.PressureUnit);
            var psp = Xmas12.DotNetEx.XConvert.ToString(ThePSupplyValue, ndigit, true);

            Xmas12.Core.XVersion gasLoaderFirmwareVersion = null;
            GasController.GasBoard.ControlCommands.GetLoaderFirmwareVersion(out gasLoaderFirmwareVersion);
        }

        private void timer_Tick(object state)
        {
            // Writes a diagnosis entry stamped with the current time, code 202 and the Online
            // trigger.
            this.diagLogger?.Log(new DiagnosisLogItem(DateTime.Now,  202,Common.Enum.TriggerType.Online, "Error mesage...", "The Causes is ...", "The Solution is..."));
        }
        #endregion

        #region Control States
        private void btnVent_Click(object sender, EventArgs e)
        {
            this.GasController.SetVent();
        }

        private void btnMeasure_Click(object sender, EventArgs e)
        {
            this.GasController.SetMeasure();
        }

        private void btnControl_Click(object sender, EventArgs e)
        {
            this.GasController.SetControl();
        }

        /// <summary>
        /// Parses with the current culture, and text that fails to parse is ignored. Input "10"
        /// sends SetControl(Positive, 10, kPa) and relabels the button "Target: 10".
        /// </summary>
        private void btnTarget_Click(object sender, EventArgs e)
        {
            var s = this.txtTarget.Text.Trim();
            if(double.TryParse(s, out var v))
            {
                this.GasController.SetControl(PressureType.Positive, v, PressureUnit.kPa);
                this.btnTarget.Text = $"Target: {v}";
            }
        }
        #endregion

        #region Calibration Metrics
        private void btnAutoStepTest_Click(object sender, EventArgs e)
        {
            // ShowDialog blocks until the dialog closes. The using block disposes it because modal
            // forms are not disposed on close.
            using (var form = new AutoStepTestForm(this.GasController))
            {
                form.ShowDialog();
            }
        }

        private void btnSensorZeroPointDetection_150_Click(object sender, EventArgs e)
        {
        }

        private void btnExternalInterfaces_Click(object sender, EventArgs e)
        {
            using (var form = new ExtendInterfaceTestForm(this.GasController))
            {
                // The external interface service stays suspended for exactly as long as the modal
                // test dialog is open.
                ExtendInterfaceService.Instance.Suspend();
                form.ShowDialog();
                ExtendInterfaceService.Instance.Resume();
            }
        }

        private void btnFan_Click(object sender, EventArgs e)
        {
            float p = 0;
            // Reads the controlling module's temperature into a local value.
            GasController.Board.ControllingModule.PMCommands.ReadTemperature(out p);
        }
        #endregion

        #region Designer
        private System.Windows.Forms.Button btnDebug;
        private System.Windows.Forms.DataGridView dgvData;
        private System.Windows.Forms.Button btnVent;
        private System.Windows.Forms.Button btnMeasure;
        private System.Windows.Forms.Button btnControl;
        private System.Windows.Forms.Button btnTarget;
        private System.Windows.Forms.Label lblVersions;
        private System.Windows.Forms.Button btnAutoStepTest;
        private System.Windows.Forms.Button btnSensorZeroPointDetection_150;
        private System.Windows.Forms.Button btnFan;
        private System.Windows.Forms.Button btnExternalInterfaces;
        private System.Windows.Forms.TextBox txtFanRatio;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox txtTarget;
        private System.Windows.Forms.CheckBox chbUpdate;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Stops the timer before disposing it, and nulls the field so a late tick finds no
        /// timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _UpdatingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            _UpdatingTimer?.Dispose();
            _UpdatingTimer = null;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the grid fills a 610-pixel panel docked on the left, and the buttons
        /// sit to its right.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnDebug = new System.Windows.Forms.Button();
            this.dgvData = new System.Windows.Forms.DataGridView();
            this.btnVent = new System.Windows.Forms.Button();
            this.btnMeasure = new System.Windows.Forms.Button();
            this.btnControl = new System.Windows.Forms.Button();
            this.btnTarget = new System.Windows.Forms.Button();
            this.lblVersions = new System.Windows.Forms.Label();
            this.btnAutoStepTest = new System.Windows.Forms.Button();
            this.btnSensorZeroPointDetection_150 = new System.Windows.Forms.Button();
            this.btnFan = new System.Windows.Forms.Button();
            this.btnExternalInterfaces = new System.Windows.Forms.Button();
            this.txtFanRatio = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtTarget = new System.Windows.Forms.TextBox();
            this.chbUpdate = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnDebug
            // 
            this.btnDebug.Location = new System.Drawing.Point(627, 275);
            this.btnDebug.Name = "btnDebug";
            this.btnDebug.Size = new System.Drawing.Size(152, 55);
            this.btnDebug.TabIndex = 1;
            this.btnDebug.Text = "Debug";
            this.btnDebug.UseVisualStyleBackColor = true;
            this.btnDebug.Click += new System.EventHandler(this.btnDebug_Click);
            // 
            // dgvData
            // 
            this.dgvData.AllowUserToAddRows = false;
            this.dgvData.AllowUserToDeleteRows = false;
            this.dgvData.AllowUserToResizeRows = false;
            this.dgvData.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvData.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dgvData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvData.Location = new System.Drawing.Point(0, 0);
            this.dgvData.Name = "dgvData";
            this.dgvData.ReadOnly = true;
            this.dgvData.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.dgvData.RowTemplate.Height = 25;
            this.dgvData.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvData.ShowEditingIcon = false;
            this.dgvData.Size = new System.Drawing.Size(610, 649);
            this.dgvData.TabIndex = 2;
            // 
            // btnVent
            // 
            this.btnVent.Font = new System.Drawing.Font("Microsoft YaHei UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.btnVent.Location = new System.Drawing.Point(627, 77);
            this.btnVent.Name = "btnVent";
            this.btnVent.Size = new System.Drawing.Size(127, 57);
            this.btnVent.TabIndex = 3;
            this.btnVent.Text = "Vent";
            this.btnVent.UseVisualStyleBackColor = true;
            this.btnVent.Click += new System.EventHandler(this.btnVent_Click);
            // 
            // btnMeasure
            // 
            this.btnMeasure.Font = new System.Drawing.Font("Microsoft YaHei UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.btnMeasure.Location = new System.Drawing.Point(774, 77);
            this.btnMeasure.Name = "btnMeasure";
            this.btnMeasure.Size = new System.Drawing.Size(127, 57);
            this.btnMeasure.TabIndex = 3;
            this.btnMeasure.Text = "Measure";
            this.btnMeasure.UseVisualStyleBackColor = true;
            this.btnMeasure.Click += new System.EventHandler(this.btnMeasure_Click);
            // 
            // btnControl
            // 
            this.btnControl.Font = new System.Drawing.Font("Microsoft YaHei UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.btnControl.Location = new System.Drawing.Point(916, 77);
            this.btnControl.Name = "btnControl";
            this.btnControl.Size = new System.Drawing.Size(127, 57);
            this.btnControl.TabIndex = 3;
            this.btnControl.Text = "Control";
            this.btnControl.UseVisualStyleBackColor = true;
            this.btnControl.Click += new System.EventHandler(this.btnControl_Click);
            // 
            // btnTarget
            // 
            this.btnTarget.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.btnTarget.Location = new System.Drawing.Point(627, 172);
            this.btnTarget.Name = "btnTarget";
            this.btnTarget.Size = new System.Drawing.Size(150, 52);
            this.btnTarget.TabIndex = 4;
            this.btnTarget.Text = "Target:";
            this.btnTarget.UseVisualStyleBackColor = true;
            this.btnTarget.Click += new System.EventHandler(this.btnTarget_Click);
            // 
            // lblVersions
            // 
            this.lblVersions.AutoSize = true;
            this.lblVersions.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblVersions.Location = new System.Drawing.Point(627, 9);
            this.lblVersions.Name = "lblVersions";
            this.lblVersions.Size = new System.Drawing.Size(92, 19);
            this.lblVersions.TabIndex = 5;
            this.lblVersions.Text = "firmVersion";
            // 
            // btnAutoStepTest
            // 
            this.btnAutoStepTest.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.btnAutoStepTest.Location = new System.Drawing.Point(811, 275);
            this.btnAutoStepTest.Name = "btnAutoStepTest";
            this.btnAutoStepTest.Size = new System.Drawing.Size(152, 55);
            this.btnAutoStepTest.TabIndex = 1;
            this.btnAutoStepTest.Text = "AutoStep Test";
            this.btnAutoStepTest.UseVisualStyleBackColor = true;
            this.btnAutoStepTest.Click += new System.EventHandler(this.btnAutoStepTest_Click);
            // 
            // btnSensorZeroPointDetection_150
            // 
            this.btnSensorZeroPointDetection_150.Location = new System.Drawing.Point(627, 355);
            this.btnSensorZeroPointDetection_150.Name = "btnSensorZeroPointDetection_150";
            this.btnSensorZeroPointDetection_150.Size = new System.Drawing.Size(152, 55);
            this.btnSensorZeroPointDetection_150.TabIndex = 1;
            this.btnSensorZeroPointDetection_150.Text = "SensorZeroPointDetection_150";
            this.btnSensorZeroPointDetection_150.UseVisualStyleBackColor = true;
            this.btnSensorZeroPointDetection_150.Click += new System.EventHandler(this.btnSensorZeroPointDetection_150_Click);
            // 
            // btnFan
            // 
            this.btnFan.Location = new System.Drawing.Point(811, 355);
            this.btnFan.Name = "btnFan";
            this.btnFan.Size = new System.Drawing.Size(152, 55);
            this.btnFan.TabIndex = 6;
            this.btnFan.Text = "Fan";
            this.btnFan.UseVisualStyleBackColor = true;
            this.btnFan.Click += new System.EventHandler(this.btnFan_Click);
            // 
            // btnExternalInterfaces
            // 
            this.btnExternalInterfaces.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.btnExternalInterfaces.Location = new System.Drawing.Point(987, 275);
            this.btnExternalInterfaces.Name = "btnExternalInterfaces";
            this.btnExternalInterfaces.Size = new System.Drawing.Size(152, 55);
            this.btnExternalInterfaces.TabIndex = 1;
            this.btnExternalInterfaces.Text = "External Interface";
            this.btnExternalInterfaces.UseVisualStyleBackColor = true;
            this.btnExternalInterfaces.Click += new System.EventHandler(this.btnExternalInterfaces_Click);
            // 
            // txtFanRatio
            // 
            this.txtFanRatio.Location = new System.Drawing.Point(987, 371);
            this.txtFanRatio.Name = "txtFanRatio";
            this.txtFanRatio.Size = new System.Drawing.Size(100, 23);
            this.txtFanRatio.TabIndex = 7;
            this.txtFanRatio.Text = "0.3";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.dgvData);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(610, 649);
            this.panel1.TabIndex = 8;
            // 
            // txtTarget
            // 
            this.txtTarget.Location = new System.Drawing.Point(803, 176);
            this.txtTarget.Name = "txtTarget";
            this.txtTarget.Size = new System.Drawing.Size(100, 23);
            this.txtTarget.TabIndex = 9;
            this.txtTarget.Text = "10";
            // 
            // chbUpdate
            // 
            this.chbUpdate.AutoSize = true;
            this.chbUpdate.Font = new System.Drawing.Font("Microsoft YaHei UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.chbUpdate.Location = new System.Drawing.Point(634, 608);
            this.chbUpdate.Name = "chbUpdate";
            this.chbUpdate.Size = new System.Drawing.Size(145, 29);
            this.chbUpdate.TabIndex = 12;
            this.chbUpdate.Text = "Update data";
            this.chbUpdate.UseVisualStyleBackColor = true;
            this.chbUpdate.CheckedChanged += new System.EventHandler(this.chbUpdate_CheckedChanged);
            // 
            // GasControllerMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1158, 649);
            this.Controls.Add(this.chbUpdate);
            this.Controls.Add(this.txtTarget);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.txtFanRatio);
            this.Controls.Add(this.btnFan);
            this.Controls.Add(this.lblVersions);
            this.Controls.Add(this.btnTarget);
            this.Controls.Add(this.btnControl);
            this.Controls.Add(this.btnMeasure);
            this.Controls.Add(this.btnVent);
            this.Controls.Add(this.btnExternalInterfaces);
            this.Controls.Add(this.btnAutoStepTest);
            this.Controls.Add(this.btnSensorZeroPointDetection_150);
            this.Controls.Add(this.btnDebug);
            this.Name = "GasControllerMainForm";
            this.Text = "GasMainForm";
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
