using IXVOTRA.ConfigCenter;
using Xmas12.Log;

namespace IXVOTRA.BLL.Controller
{
    /// <summary>Stage of the front-door sequence.</summary>
    public enum FrontDoorExecuteStage { Idle, OpenedWaiting, Executing, CheckingAccumulator, Finished, Interrupted }

    /// <summary>
    /// Watches the board's front door. Once it opens (and the manufacturer enables the check) it
    /// waits OpenWaitTimeoutSeconds, or until BreakOpenedWaiting, then runs the controller's
    /// opening task with progress and stage; closing the door signals ClosedEvents, which ends it.
    /// </summary>
    public class FrontDoorManager
    {
        public static FrontDoorManager Instance { get; } = new FrontDoorManager();

        private readonly ManualResetEvent _ClosedEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _BreakWaiting = new ManualResetEvent(false);
        private BaseController _Controller;
        private Thread _Watcher;
        private Task _Sequence = Task.CompletedTask;

        private FrontDoorManager() { }

        /// <summary>The controller's task for an opened door.</summary>
        public Action<FrontDoorRunningContext> OnFrontDoorOpeningTaskMethod { private get; set; }
        public int OpenWaitTimeoutSeconds { get; set; } = 5;
        public int OpenWaitingSeconds { get; private set; }
        public bool IsFrontDoorOpened { get; private set; }
        public FrontDoorExecuteStage ExecuteStage { get; private set; }
        public int Progress { get; private set; }

        /// <summary>Keeps the opening task that the controller set; starts the watcher once.</summary>
        public void Initialize(BaseController controller)
        {
            _Controller = controller;
            if (_Watcher != null) return;
            _Watcher = new Thread(WatchProc) { IsBackground = true, Name = nameof(FrontDoorManager) };
            _Watcher.Start();
        }

        public void BreakOpenedWaiting() => _BreakWaiting.Set();

        private void WatchProc()
        {
            while (true)
            {
                try
                {
                    bool opened = _Controller?.Board.IsFrontDoorOpened ?? false;
                    if (opened != IsFrontDoorOpened)
                    {
                        IsFrontDoorOpened = opened;
                        if (!opened) _ClosedEvent.Set();
                        // The sequence runs beside this loop, which goes on watching for the door to close.
                        else if (_Sequence.IsCompleted && MfrConfigManager.GetCommonBoardFeatureConfig().CheckFrontDoorEnable) _Sequence = Task.Run(RunOpened);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
                Thread.Sleep(100);
            }
        }

        private void RunOpened()
        {
            _ClosedEvent.Reset();
            _BreakWaiting.Reset();
            Progress = 0;
            ExecuteStage = FrontDoorExecuteStage.OpenedWaiting;
            for (OpenWaitingSeconds = 0; OpenWaitingSeconds < OpenWaitTimeoutSeconds; OpenWaitingSeconds++)
            {
                int signalled = WaitHandle.WaitAny(new WaitHandle[] { _ClosedEvent, _BreakWaiting }, 1000);
                if (signalled == 0) { ExecuteStage = FrontDoorExecuteStage.Interrupted; return; }
                if (signalled == 1) break;
            }
            ExecuteStage = FrontDoorExecuteStage.Executing;
            OnFrontDoorOpeningTaskMethod?.Invoke(new FrontDoorRunningContext(this));
            ExecuteStage = _ClosedEvent.WaitOne(0) ? FrontDoorExecuteStage.Interrupted : FrontDoorExecuteStage.Finished;
            if (ExecuteStage == FrontDoorExecuteStage.Finished) Progress = 100;
        }

        /// <summary>
        /// Waits until the board has vented, moving Progress toward progressTarget. False on
        /// timeout or when a closed event fires.
        /// </summary>
        public bool WaitVentToFinished(int timeoutMilliseconds, int progressTarget, WaitHandle[] closedEvents)
        {
            int start = Progress;
            var begin = DateTime.Now;
            while (true)
            {
                if (closedEvents != null && closedEvents.Length > 0) { if (WaitHandle.WaitAny(closedEvents, 100) != WaitHandle.WaitTimeout) return false; }
                else Thread.Sleep(100);
                int boardProgress = Math.Min(100, _Controller.ControlExecutingProgress);
                Progress = start + (progressTarget - start) * boardProgress / 100;
                if (boardProgress == 100) return true;
                if ((DateTime.Now - begin).TotalMilliseconds > timeoutMilliseconds) return false;
            }
        }

        /// <summary>What the opening task gets: progress, stage and the door's closed events.</summary>
        public class FrontDoorRunningContext
        {
            internal FrontDoorRunningContext(FrontDoorManager manager)
            {
                Manager = manager;
                ClosedEvents = new WaitHandle[] { manager._ClosedEvent };
            }

            public FrontDoorManager Manager { get; }
            public WaitHandle[] ClosedEvents { get; }

            public int SetProgress(int progress) => Manager.Progress = progress;

            public void SetExecuteStage(FrontDoorExecuteStage stage) => Manager.ExecuteStage = stage;
        }
    }
}
