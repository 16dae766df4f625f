/*
 * Publishes the controller's state as a stream of LiveData frames: a background loop reads
 * ServiceManager.Controller about every 300 ms, Build turns it into a frame, and SystemPubService
 * sends it. Hydraulic readings are added only for a liquid controller whose board currently holds
 * liquid live data.
 */
using System.Globalization;
using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.Controller.Liquid;
using IXVOTRA.BLL.Controller.Liquid.Board;
using IXVOTRA.Common.Enum;
using IXVOTRA.NngClient.Model;
using IXVOTRA.NngComm.BusinessModel.Controller;
using Xmas12.Core;
using Xmas12.Log;

namespace IXVOTRA.BLL.NngService
{
    /// <summary>Publishes a live frame of ServiceManager.Controller every 300 ms on LivePubControllerLiveData.</summary>
    internal static class ControllerLivePublisher
    {
        /// <summary>Starts the loop on a background thread.</summary>
        internal static void Start()
        {
            // Each call starts another loop, and ServiceManager.InitializeNngService limits the
            // call to once per process. IsBackground lets the process exit while the loop is still
            // running.
            new System.Threading.Thread(Run) { IsBackground = true, Name = "ControllerLiveData" }.Start();
        }

        private static void Run()
        {
            while (true)
            {
                try
                {
                    var controller = ServiceManager.Controller;
                    // Until a controller is set, nothing is sent, but the loop keeps polling, so a
                    // controller set later by InitializeConfig is picked up.
                    if (controller != null) SystemPubService.SendControllerLiveData(Build(controller));
                    System.Threading.Thread.Sleep(300);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                    // Errors are logged, and the loop waits 2 s instead of 300 ms before it
                    // retries.
                    System.Threading.Thread.Sleep(2000);
                }
            }
        }

        /// <summary>The frame: unit, status and progress; for a liquid controller also the accumulator and the circuit readings.</summary>
        internal static LiveData Build(BaseController controller)
        {
            var unit = controller.PressureUnit;
            var data = new LiveData
            {
                UnitID = unit.Id,
                UnitText = unit.Name,
                ControlStatus = controller.Status,
                ControlExecutinngProgress = controller.ControlExecutingProgress
            };
            // If either check fails, the frame keeps an empty RealTimeInfo list and a null
            // LiquidCircuitInfo.
            if (controller is LiquidController && LiquidControlBoard.Instance.Livedata is LiquidBoardLiveData d)
            {
                // Live-data pressures are in kPa; the texts are in the controller's unit and decimals.
                string P(double kPa) => PressureUnit.ConvertFromKPa(kPa, unit).ToString("F" + Math.Max(0, controller.Decimals), CultureInfo.InvariantCulture);
                // N keeps at most two decimals, e.g. 2.5 gives "2.5" and 3 gives "3". P uses the
                // controller's decimals clamped at zero, so 3 gives "F3" and -1 gives "F0". Both
                // use the invariant culture, so the decimal mark is a dot on any machine.
                string N(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
                data.RealTimeInfo.Add(new RealTimeInfoItem { Type = ExtendInfoType.AcPressureFromSensor, ValueText = P(d.AccumulatorPressure), UnitText = unit.Name });
                data.LiquidCircuitInfo = new LiquidCircuitInfo
                {
                    PumpOutText = P(d.PumpSourcePressure),
                    PinText = P(d.PumpSourcePressure),
                    PctlText = P(d.SuperchargeFrontPressure),
                    PistonOutText = P(d.Pressure),
                    PistonPosText = N(d.PistonPosition),
                    PistonRpm = d.PistonRpm,
                    PumpRpm = d.PumpRpm,
                    PumpCurrentText = N(d.PumpCurrent),
                    Viso = d.IsoValveOpen,
                    VinHText = N(d.VinH),
                    VoutHText = N(d.VoutH),
                    VinLText = N(d.VinL),
                    VoutLText = N(d.VoutL),
                    PMHText = P(d.HighPMPressure),
                    PMLText = P(d.LowPMPressure)
                };
            }
            return data;
        }
    }
}
