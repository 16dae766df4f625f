using IXVOTRA.BLL.Controller.Board;
using IXVOTRA.BLL.Controller.Liquid.Board;
using IXVOTRA.BLL.Diagnosis;
using IXVOTRA.Diagnosis.DB;
using Xmas12.Diagnosis;

namespace IXVOTRA.BLL.Controller.Liquid
{
    /// <summary>Liquid-side diagnosis: tracks the accumulator against the working limits of the feature.</summary>
    public static class LiquidDiagnosis
    {
        /// <summary>Code of the accumulator-out-of-limits entry.</summary>
        public const int AccumulatorOutOfLimits = 3001;

        private static LiquidController s_Controller;

        public static void Initialize(LiquidController controller)
        {
            s_Controller = controller;
            // The controller assigns the board's handler anew on each Initialize, so this is added again after it.
            controller.LiquidBoard.OnLivedataUpdating -= Check;
            controller.LiquidBoard.OnLivedataUpdating += Check;
        }

        private static void Check(ControlBoard board)
        {
            if (!(s_Controller?.Feature is LiquidControlBoardFeature feature)) return;
            double p = s_Controller.LiquidBoard.Livedata.AccumulatorPressure;
            if (p < feature.Accumulator_Working_LowLimitkPa || p > feature.Accumulator_Working_HighLimitkPa)
                LiveDiagnosis.ExceptionMgr.Raise(AccumulatorOutOfLimits, ExceptionLevel.Warning, ExceptionLogLevel.Tracking, p.ToString("0.#"));
            else
                LiveDiagnosis.ExceptionMgr.Clear(AccumulatorOutOfLimits);
        }
    }
}
