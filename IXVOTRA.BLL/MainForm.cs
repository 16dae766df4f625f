/*
 * Fallback main window that shows live control data in a read-only grid. The constructor sets up
 * the grid and starts a task that waits 1 s and then creates a thread-pool timer. The timer first
 * fires 1 s later and then every 330 ms. Each tick marshals onto the grid's UI thread and
 * refreshes the bound table from the liquid board's live data. The debug button powers on the
 * controller.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using IXVOTRA.BLL.Controller.Liquid.Board;
using IXVOTRA.BLL.Liquid;
using IXVOTRA.Platform;

namespace IXVOTRA.BLL
{
    public partial class MainForm : Form
    {

        private Task _InitializingTask = null;
        /// <summary>
        /// Each form has its own timer, which disposing the form stops and clears.
        /// </summary>
        private System.Threading.Timer _UpdatingTimer;

        public MainForm()
        {
            InitializeComponent();
            InitializeGridView();

            _InitializingTask = new Task(InitializeProc);
            _InitializingTask.Start();
        }

        private void InitializeGridView()
        {
            this.dgvData.RowStateChanged += DgvData_RowStateChanged;
            this.dgvData.DataSource = LiquidControlDataTable.NewDataTable();
            this.dgvData.BackgroundColor = System.Drawing.Color.White;
            this.dgvData.ShowCellToolTips = true;
            this.dgvData.ScrollBars = ScrollBars.Both;
            var headerCellStyle = new DataGridViewCellStyle();
            headerCellStyle.Font = new System.Drawing.Font("Arial Unicode", 14F, System.Drawing.FontStyle.Bold);
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.dgvData.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.dgvData.ColumnHeadersHeight = 40;
            // Fixed widths apply only when the bound table produced at least three columns; with
            // fewer, the columns keep their automatic widths.
            if (this.dgvData.Columns.Count >= 3)
            {
                this.dgvData.Columns[0].Width = 150;
                this.dgvData.Columns[1].Width = 150;
                this.dgvData.Columns[2].Width = 140;
            }

            this.dgvData.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.Color.LightGray;
            this.dgvData.DefaultCellStyle.Font = new System.Drawing.Font("Arial Unicode", 12F, System.Drawing.FontStyle.Bold);
            this.dgvData.RowTemplate.Height = 30;
        }

        private void DgvData_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            // Row headers count from 1, so the row at index 0 shows "1".
            e.Row.HeaderCell.Value = string.Format("{0}", e.Row.Index + 1);
        }

        private void InitializeProc()
        {
            Task.Delay(1000).Wait();

            // Skips creating the timer if the form was disposed during the 1 s delay or a timer
            // already exists.
            if (_UpdatingTimer == null && !this.IsDisposed)
            {
                _UpdatingTimer = new System.Threading.Timer(UpdatingTask, null, 1000, 330);
            }
        }

        private void UpdatingTask(object state)
        {
            // Invoke throws when the form closes between the handle check and the call.
            try { UpdatingData(); } catch (InvalidOperationException) { }
        }

        private void UpdatingData()
        {
            // Timer ticks arrive on pool threads, so the method re-enters itself through Invoke
            // and touches the table only on the grid's thread.
            if (dgvData.InvokeRequired)
            {
                dgvData.Invoke(new Action(UpdatingData));
                return;
            }

            System.Data.DataTable dataSource = dgvData.DataSource as System.Data.DataTable;
            // A grid with no DataTable bound is left unchanged.
            if (dataSource == null) return;

            LiquidControlDataTable.UpdateDataRows(dataSource, LiquidControlBoard.Instance.Livedata);
        }

        private void btnDebug_Click(object sender, EventArgs e)
        {
            PlatformManager.PowerOnController();
        }
    }
}
