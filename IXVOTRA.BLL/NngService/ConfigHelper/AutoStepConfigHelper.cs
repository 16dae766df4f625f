/*
 * Loads the stored automatic-step settings, converts them from kPa into the controller's current
 * pressure unit and precision, and hands the result to the AutoStepManager singleton.
 * LoadAutoStepConfig is the entry point: it reads the config, asks the controller for the setpoint
 * range of the selected controlling function, and passes both to ConvertAutoStepOption. That
 * method adjusts the range for gauge mode, clamps it to the setpoint limits, and builds an option
 * object that matches the step mode. Afterwards the manager is wired to the controller's
 * pressure-type change event.
 */
using IXVOTRA.BLL.App.Steps.Auto;
using IXVOTRA.BLL.Controller.Calculator;
using IXVOTRA.BLL.Controller.Main;
using IXVOTRA.BLL.NngService;
using IXVOTRA.Common.Constants;
using IXVOTRA.Common.Enum;
using IXVOTRA.ConfigCenter;
using IXVOTRA.ConfigCenter.Config;
using IXVOTRA.NngComm.BusinessModel.Controller;
using System;
using System.Linq;
using Xmas12.Business.Output;
using Xmas12.Business.Simulators;
using Xmas12.Core;
using Xmas12.DotNetEx;

namespace IXVOTRA.BLL.NngService.ConfigHelper
{
    public class AutoStepConfigHelper
    {
        #region Methods
        /// <summary>
        /// Load
        /// </summary>
        internal static void LoadAutoStepConfig()
        {
            var pConfigInfo = UserConfigManager.GetAutoStepConfig();

            // The setpoint range is computed for the currently selected controlling function item,
            // so the option's limits follow whichever function is selected at load time.
            var option = ConvertAutoStepOption(pConfigInfo, ServiceManager.Controller.CalculateSetpointRangeForFunctionItem(ServiceManager.Controller.SelectedControllingFuncItem));

            //Save config to singleton AutoStepManager instance. 
            AutoStepManager.Instance
                .SetOption(option)
                .SetOutput(ServiceManager.Controller);

            // Removing the handler before adding it keeps a single subscription when this load
            // runs more than once.
            ServiceManager.Controller.PressureTypeChanged -= AutoStepManager.Instance.PressureTypeChanged;
            ServiceManager.Controller.PressureTypeChanged += AutoStepManager.Instance.PressureTypeChanged;
        }

        /// <summary>
        /// Returns null when config.StepMode matches none of the four handled cases.
        /// </summary>
        internal static AutoStepOption ConvertAutoStepOption(AutoStepConfig config, SetpointRangeCalculator.SetpointRangeInfo setpointRangeInfo)
        {
            AutoStepOption option = null;

            var unit = ServiceManager.Controller.PressureUnit;
            var decimals = ServiceManager.Controller.Decimals;

            var pType = ServiceManager.Controller.ControlOption.PressureType;
            //only Gauge
            if (pType == PressureType.Gauge)
            {
                // This writes back into the passed config object, so in gauge mode both stored
                // limits are shifted up by 100 before conversion.
                config.RangeLower_kPa = config.RangeLower_kPa + 100;
                config.RangeUpper_kPa = config.RangeUpper_kPa + 100;
            }

            // Example: a lower limit of 0 kPa in gauge mode becomes 100, and with kPa output and 2
            // decimals, lrv is 100.00.
            double lrv = Math.Round(PressureUnit.ConvertFromKPa(config.RangeLower_kPa, unit), decimals);

            double urv = Math.Round(PressureUnit.ConvertFromKPa(config.RangeUpper_kPa, unit), decimals);

            // A lower limit at or below the unlimited range's lower bound is replaced by the
            // limited Lrv, so the option never starts below the allowed setpoint range.
            if (XMath.IsLessEqual(lrv, setpointRangeInfo.LrvWithoutSetpointLimit))
            {
                lrv = setpointRangeInfo.Lrv;
            }

            // Only an upper limit strictly above the unlimited upper bound is replaced, so a value
            // equal to that bound is kept as is.
            if (XMath.IsGreater(urv, setpointRangeInfo.UrvWithoutSetpointLimit))
            {
                urv = setpointRangeInfo.Urv;
            }

            switch (config.StepMode)
            {
                case StepMode.Custom:
                    var convertedPoints = config.CustomPoints_kPa.Select(o =>
                    {
                        // Each custom point gets the same gauge offset of 100 as the range limits,
                        // so the points and limits stay on the same basis.
                        if (pType == PressureType.Gauge)
                            o += 100;
                        return Math.Round(PressureUnit.ConvertFromKPa(o, unit), decimals);
                    }).ToList();
                    // Points outside the clamped [lrv, urv] range are dropped after conversion, so
                    // the custom list can end up empty.
                    option = new CustomAutoStepOption(config.TravelMode, config.DwellTimeSeconds, config.Cycles, config.CyclesIntervalTimeSeconds, lrv, urv, unit, pType, convertedPoints.Where(o => o >= lrv && o <= urv).ToList());
                    break;
                case StepMode.PointCount:
                    option = new AutoStepOption(config.StepMode, config.TravelMode, config.DwellTimeSeconds, config.Cycles, config.CyclesIntervalTimeSeconds, lrv, urv, unit, pType, config.PointCount);
                    break;
                case StepMode.PercentSpan:
                    option = new AutoStepOption(config.StepMode, config.TravelMode, config.DwellTimeSeconds, config.Cycles, config.CyclesIntervalTimeSeconds, lrv, urv, unit, pType, config.PercentValue);
                    break;
                case StepMode.StepValueKPa:
                    // Only the step-value mode converts its step size from kPa. Point count and
                    // percent values carry no unit and are passed through unchanged.
                    option = new AutoStepOption(config.StepMode, config.TravelMode, config.DwellTimeSeconds, config.Cycles, config.CyclesIntervalTimeSeconds, lrv, urv, unit, pType, Math.Round(PressureUnit.ConvertFromKPa(config.StepValue_kPa, unit), decimals));
                    break;
            }

            return option;
        }
        #endregion
    }
}
