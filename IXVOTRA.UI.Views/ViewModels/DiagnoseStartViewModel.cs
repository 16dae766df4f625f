/*
 * Drives one process-diagnostic screen: the string key passed to the constructor selects the
 * localized title and the controller test type. Start (after a confirmation dialog) or the
 * SystemAPI start/stop event puts the controller into diagnostic mode and selects that test.
 * Live-data events then update progress and hydraulic circuit fields, and a reading of 100 or
 * more, while IsValidateProgress is set, produces a success or failure dialog on the UI thread.
 * GoBack and GoHomepage stop the test and detach both event handlers before navigating.
 */
using System;
using System.Windows.Input;
using Configuration;
using Framework;
using IXVOTRA.Common.Enum;
using IXVOTRA.NngClient.API;
using IXVOTRA.UI.MasterStyle;
using System.Windows;
using IXVOTRA.UI.Routing;
using CommunityToolkit.Mvvm.Input;
using IXVOTRA.UI.Models;
using System.Linq;

namespace IXVOTRA.UI.ViewModels
{
    public class DiagnoseStartViewModel : WindowViewModelBase
    {
        #region Constructor...
        /// <summary>
        /// Raw key from the constructor, kept so dialog titles can look it up in the language
        /// resource again.
        /// </summary>
        string _DiagnoseTypeText = string.Empty;
        /// <summary>
        /// Stays Other until InitData maps the key; sent to the controller cast to a byte.
        /// </summary>
        ControllerProcessTestType _DiagnoseType = ControllerProcessTestType.Other;
        /// <summary>
        /// InitData runs before the live-data subscription, so the test type is set before any
        /// event can read it. Both subscriptions made here are removed in GoBack and GoHomepage.
        /// </summary>
        public DiagnoseStartViewModel(string param)
        {
            StartCommand = new RelayCommand(Start);
            StopCommand = new RelayCommand(Stop);
            _DiagnoseTypeText = param;
            InitData(param);
            ControllerAPI.LiveDataReceived += ReceiveLiveData;
            LiveData.ControlExecutinngProgress = 0;
            SystemAPI.ProcessDiagnosticUIStartOrStopEvent += SystemAPI_ProcessDiagnosticUIStartOrStopEvent;
        }
        #endregion

        #region AC Press 555...
        /// <summary>
        /// Clears isShowSuccess, so once this event has fired no result dialog is shown for the
        /// rest of this instance's life. Removing and re-adding the handler keeps ReceiveLiveData
        /// subscribed once rather than twice. The handler then toggles: a running test is stopped;
        /// otherwise the test starts without the confirmation dialog that Start shows.
        /// </summary>
        public void SystemAPI_ProcessDiagnosticUIStartOrStopEvent()
        {
            isShowSuccess = false;
            ControllerAPI.LiveDataReceived -= ReceiveLiveData;
            ControllerAPI.LiveDataReceived += ReceiveLiveData;
            if (IsInProgress)
            {
                StopTest();
            }
            else
            {
                IsValidateProgress = true;
                IsInProgress = true;
                ControllerAPI.EntryProcessDiagnostic();
                ControllerAPI.SetProcessDiagnosticItem((byte)_DiagnoseType);
            }
        }
        #endregion

        #region Init...

        /// <summary>
        /// Some keys map to differently named enum members, for example "PumpTest" selects
        /// BigPumpTest and "LiquidPumpEfficiencyTest" selects BoosterPumpBodyTest.
        /// </summary>
        private void InitData(string diagnoseType)
        {
            LanguageResource lr = LanguageHelper.LanguageResource;
            switch (diagnoseType)
            {
                case "SensorZeroDetection":
                    Title = lr["SensorZeroDetection"];
                    _DiagnoseType = ControllerProcessTestType.SensorZeroDetection;
                    break;
                case "SpeedRegulationTestOfLiquidPumpMotor":
                    Title = lr["SpeedRegulationTestOfLiquidPumpMotor"];
                    _DiagnoseType = ControllerProcessTestType.MotorBackOutTest;
                    break;
                case "BoosterCylinderMotorSpeedTest":
                    Title = lr["BoosterCylinderMotorSpeedTest"];
                    _DiagnoseType = ControllerProcessTestType.BoosterCylinderMotorSpeedTest;
                    break;
                case "AccumulatorChargingPressureTest":
                    Title = lr["AccumulatorChargingPressureTest"];
                    _DiagnoseType = ControllerProcessTestType.AccumulatorChargingPressureTest;
                    break;
                case "LiquidPumpEfficiencyTest":
                    Title = lr["LiquidPumpEfficiencyTest"];
                    _DiagnoseType = ControllerProcessTestType.BoosterPumpBodyTest;
                    break;
                case "InitialInspectionOfComponents":
                    Title = lr["InitialInspectionOfComponents"];
                    _DiagnoseType = ControllerProcessTestType.FirstInspectionOfComponents;
                    break;
                case "CapacitanceDeletionRulerMeasurement":
                    Title = lr["CapacitanceDeletionRulerMeasurement"];
                    _DiagnoseType = ControllerProcessTestType.CapacitanceDeletionRulerMeasurement;
                    break;
                case "PumpTest":
                    Title = lr["PumpTest"];
                    _DiagnoseType = ControllerProcessTestType.BigPumpTest;
                    break;
                case "LowPressureModulePressureLeakAndDrainTest":
                    Title = lr["LowPressureModulePressureLeakAndDrainTest"];
                    _DiagnoseType = ControllerProcessTestType.LowPressureModulePressureLeakAndDrainTest;
                    break;
                case "HighPressureModulePressureLeakAndDrainTest":
                    Title = lr["HighPressureModulePressureLeakAndDrainTest"];
                    _DiagnoseType = ControllerProcessTestType.HighPressureModulePressureLeakAndDrainTest;
                    break;
                case "HydraulicPlateSelfDiagnosis":
                    Title = lr["HydraulicPlateSelfDiagnosis"];
                    _DiagnoseType = ControllerProcessTestType.HydraulicPlateSelfDiagnosis;
                    break;
                case "RunningInOfBoosterCylinderPiston":
                    Title = lr["RunningInOfBoosterCylinderPiston"];
                    _DiagnoseType = ControllerProcessTestType.BigPressureRunningInOfPistonSealingParts;
                    break;
                case "PressureControl":
                    Title = lr["PressureControl"];
                    _DiagnoseType = ControllerProcessTestType.PressureTest;
                    break;
                // An unknown key is still used as the title lookup key, and the controller is sent
                // Other.
                default:
                    Title = lr[diagnoseType];
                    _DiagnoseType = ControllerProcessTestType.Other;
                    break;
            }
        }
        #endregion

        #region Receive Data...

        /// <summary>
        /// Runs on whatever thread raises the event. Only the dialog work is marshalled through the
        /// dispatcher; the LiveData fields are written directly.
        /// </summary>
        private void ReceiveLiveData(IXVOTRA.NngClient.Model.LiveData liveData)
        {

            LiveData.UnitID = liveData.UnitID;
            LiveData.UnitText = liveData.UnitText;
            LiveData.ControlStatus = liveData.ControlStatus;
            // Progress is copied only while the controller reports ProcessDiagnostic, so under any
            // other status the last value is kept.
            if (LiveData.ControlStatus == ControllerRunningStatus.ProcessDiagnostic)
                LiveData.ControlExecutinngProgress = liveData.ControlExecutinngProgress;

            // Gate that lets each run produce one result. It is cleared at the end of the
            // dispatched action, and Invoke blocks this thread until then.
            if (IsValidateProgress)
            {
                if (LiveData.ControlStatus == ControllerRunningStatus.ProcessDiagnostic &&
                    LiveData.ControlExecutinngProgress >= 100)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        LanguageResource lr = LanguageHelper.LanguageResource;
                        string title = lr[_DiagnoseTypeText];
                        string content = "";
                        bool isresult = true;
                        // Progress encodes the outcome: exactly 100 is success, anything above 100
                        // is failure. For example, 100 shows the success tip, while 101 shows the
                        // controller's DiagnosticMessage with isresult false.
                        if (LiveData.ControlExecutinngProgress == 100)
                        {
                            ControllerAPI.GetNngProcessDiagnosticMessages((byte)_DiagnoseType);
                            content = lr["DiagnoseSuccessTip"];
                            // Only the accumulator charging test adds a reading: the sensor AC
                            // pressure from the incoming event, not from the copied LiveData. If
                            // no such entry exists, content stays the plain success tip.
                            if (_DiagnoseType == ControllerProcessTestType.AccumulatorChargingPressureTest)
                            {
                                //charge
                                var acpf = liveData.RealTimeInfo.FirstOrDefault(o => o.Type == ExtendInfoType.AcPressureFromSensor);
                                if (acpf != null)
                                {
                                    content += "\r\n" + lr["RunningInfo_Ac"] + lr["Colon"] + " " + acpf.ValueText + acpf.UnitText;
                                }

                            }
                            isresult = true;
                        }
                        else if (LiveData.ControlExecutinngProgress > 100)
                        {
                            content = ControllerAPI.GetNngProcessDiagnosticMessages((byte)_DiagnoseType).DiagnosticMessage;
                            isresult = false;
                        }
                        // The test is marked finished whether or not a dialog is shown.
                        IsInProgress = false;
                        if (isShowSuccess)
                        {
                            InformationDialog dialog = new InformationDialog(title, content, isresult);
                            dialog.ShowDialog();
                        }
                        IsValidateProgress = false;
                    }));
                }
            }

            // Circuit values are refreshed on every event, independent of progress or the result
            // gate, and skipped when the event carries none.
            if (liveData.LiquidCircuitInfo != null)
            {
                ReceiveLiquidCircuitInfo(liveData.LiquidCircuitInfo);
            }
        }

        /// <summary>
        /// Copies mostly display text; Viso is stored both as a bool and as an "on"/"off" label.
        /// </summary>
        private void ReceiveLiquidCircuitInfo(IXVOTRA.NngComm.BusinessModel.Controller.LiquidCircuitInfo info)
        {
            LiquidCircuitInfo.PistonOut = info.PistonOutText;
            LiquidCircuitInfo.PistonPos = info.PistonPosText;
            LiquidCircuitInfo.PistonRpm = info.PistonRpm;
            LiquidCircuitInfo.PumpOut = info.PumpOutText;
            LiquidCircuitInfo.PumpRpm = info.PumpRpm;
            LiquidCircuitInfo.PumpCurrent = info.PumpCurrentText;
            LiquidCircuitInfo.Viso = info.Viso;
            LiquidCircuitInfo.VisoText = info.Viso ? "on" : "off";
            LiquidCircuitInfo.VinH = info.VinHText;
            LiquidCircuitInfo.VoutH = info.VoutHText;
            LiquidCircuitInfo.VinL = info.VinLText;
            LiquidCircuitInfo.VoutL = info.VoutLText;
            LiquidCircuitInfo.Pctl = info.PctlText;
            LiquidCircuitInfo.PMH = info.PMHText;
            LiquidCircuitInfo.PML = info.PMLText;
            LiquidCircuitInfo.Pin = info.PinText;
        }
        #endregion

        #region Intefaces

        #region Start...

        public ICommand StartCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// SetMeasure is sent before the dialog, so it has already gone out even if the user
        /// declines. Only after confirmation is diagnostic mode entered, the item selected and the
        /// progress gate armed.
        /// </summary>
        private void Start()
        {
            LanguageResource lr = LanguageHelper.LanguageResource;
            ControllerAPI.SetMeasure();

            WarningInfoDialog dialog = new WarningInfoDialog(lr[_DiagnoseTypeText], lr["SelfCalibrationStartTip"], true);
            var confirm = dialog.ShowDialog();
            if (confirm.Value)
            {
                ControllerAPI.EntryProcessDiagnostic();
                ControllerAPI.SetProcessDiagnosticItem((byte)_DiagnoseType);
                IsValidateProgress = true;
                IsInProgress = true;
            }
        }
        #endregion

        #region Stop...
        public ICommand StopCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Same stop path that the SystemAPI toggle and navigation use.
        /// </summary>
        private void Stop()
        {
            StopTest();
        }
        #endregion

        #region Properties...
        private string _Title;
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }
        private bool _IsInProgress;
        /// <summary>
        /// 诊断进行中
        /// </summary>
        public bool IsInProgress
        {
            get { return _IsInProgress; }
            set { SetProperty(ref _IsInProgress, value); }
        }

        private LiveData _LiveData = new LiveData();
        /// <summary>
        /// 总体运行信息
        /// </summary>
        public LiveData LiveData
        {
            get { return _LiveData; }
            set { SetProperty(ref _LiveData, value); }
        }
        private LiquidCircuitInfo _LiquidCircuitInfo = new LiquidCircuitInfo();
        /// <summary>
        /// 液压回路信息
        /// </summary>
        public LiquidCircuitInfo LiquidCircuitInfo
        {
            get { return _LiquidCircuitInfo; }
            set { SetProperty(ref _LiquidCircuitInfo, value); }
        }

        /// <summary>
        /// Starts true; only the SystemAPI handler changes it, to false.
        /// </summary>
        private bool isShowSuccess = true;
        #endregion

        #region Private...
        /// <summary>
        /// Armed by Start and the SystemAPI handler, disarmed once ReceiveLiveData has handled a
        /// result.
        /// </summary>
        private bool IsValidateProgress = false;
        /// <summary>
        /// Sends SetMeasure, then ExitProcessDiagnostic, after clearing IsInProgress.
        /// IsValidateProgress is left as it is.
        /// </summary>
        private void StopTest()
        {
            IsInProgress = false;
            ControllerAPI.SetMeasure();
            ControllerAPI.ExitProcessDiagnostic();
        }
        #endregion

        #region GoBack...
        /// <summary>
        /// While a test runs, leaving requires confirmation; declining keeps the page and the test
        /// running. When idle, handlers are detached and StopTest is still sent before navigating.
        /// </summary>
        public override void GoBack()
        {
            if (IsInProgress)
            {
                LanguageResource lr = LanguageHelper.LanguageResource;
                QuestionDialog dialog = new QuestionDialog(lr["DiagnoseTest"], lr["DiagnoseReturnTip"], "", "");
                var confirm = dialog.ShowDialog();
                if (confirm.Value)
                {
                    StopTest();
                    ControllerAPI.LiveDataReceived -= ReceiveLiveData;
                    SystemAPI.ProcessDiagnosticUIStartOrStopEvent -= SystemAPI_ProcessDiagnosticUIStartOrStopEvent;

                    base.GoBack();

                }
            }
            else
            {
                ControllerAPI.LiveDataReceived -= ReceiveLiveData;
                SystemAPI.ProcessDiagnosticUIStartOrStopEvent -= SystemAPI_ProcessDiagnosticUIStartOrStopEvent;

                StopTest();
                base.GoBack();
            }
        }
        #endregion

        #region Homepage...
        /// <summary>
        /// Same flow as GoBack, ending in base.GoHomepage.
        /// </summary>
        public override void GoHomepage()
        {
            if (IsInProgress)
            {
                LanguageResource lr = LanguageHelper.LanguageResource;
                QuestionDialog dialog = new QuestionDialog(lr["DiagnoseTest"], lr["DiagnoseReturnTip"], "", "");
                var confirm = dialog.ShowDialog();
                if (confirm.Value)
                {
                    StopTest();
                    ControllerAPI.LiveDataReceived -= ReceiveLiveData;
                    SystemAPI.ProcessDiagnosticUIStartOrStopEvent -= SystemAPI_ProcessDiagnosticUIStartOrStopEvent;

                    base.GoHomepage();

                }
            }
            else
            {
                ControllerAPI.LiveDataReceived -= ReceiveLiveData;
                SystemAPI.ProcessDiagnosticUIStartOrStopEvent -= SystemAPI_ProcessDiagnosticUIStartOrStopEvent;

                StopTest();
                base.GoHomepage();
            }
        }
        #endregion
        #endregion
    }
}
