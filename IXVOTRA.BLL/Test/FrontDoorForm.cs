using IXVOTRA.BLL.Controller;
using IXVOTRA.ConfigCenter;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IXVOTRA.BLL.Test
{
    public partial class FrontDoorForm : Form
    {
        // 取消任务对象
        private CancellationTokenSource tokenSource = new CancellationTokenSource();

        public FrontDoorForm()
        {
            InitializeComponent();
        }

        private void FrontDoorForm_Load(object sender, EventArgs e)
        {
            // LongRunning gives the polling loop its own thread, so the half-second Thread.Sleep
            // does not tie up a thread-pool worker.
            Task task = new Task(ExecuteTask, tokenSource.Token, TaskCreationOptions.LongRunning);
            task.Start();
        }

        /// <summary>
        /// 任务实现
        /// </summary>
        private void ExecuteTask()
        {
            while (true)
            {
                if (tokenSource.IsCancellationRequested)
                {
                    break;
                }

                // Text boxes may only be touched from the UI thread that created them, so each
                // refresh is marshalled over and waits until it has run. A form closed meanwhile
                // ends the loop.
                try
                {
                    this.Invoke(new Action(() =>
                    {
                        this.txtOpenWaitingSecond.Text = FrontDoorManager.Instance.OpenWaitingSeconds.ToString();
                        this.txtIsOpen.Text = FrontDoorManager.Instance.IsFrontDoorOpened.ToString();
                        this.txtStage.Text = FrontDoorManager.Instance.ExecuteStage.ToString();
                        this.txtProgress.Text = FrontDoorManager.Instance.Progress.ToString();
                        this.txtIsCheckOpen.Text = MfrConfigManager.GetCommonBoardFeatureConfig().CheckFrontDoorEnable.ToString();
                    }));
                }
                catch (InvalidOperationException) { break; }

                // This 500 ms pause gives the twice-a-second refresh.
                Thread.Sleep(500);
            }

            // The loop disposes and clears the source itself after cancellation or once the form
            // is gone, which is why the close handler calls Cancel through a null-conditional.
            tokenSource.Dispose();
            tokenSource = null;
        }

        private void FrontDoorForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // 取消任务
            tokenSource?.Cancel();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            FrontDoorManager.Instance.BreakOpenedWaiting();
        }
    }
}
