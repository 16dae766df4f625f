/*
 * Holds the firmware and hardware versions of a liquid-cooled control board, via the base class,
 * plus settable accumulator pressure limits in kPa and a check interval in hours. The defaults are
 * 3400–4000 for inflating, 1500–4300 for working, and every 24 hours.
 */
using Xmas12.Core;
using Xmas12.DotNetEx;

namespace IXVOTRA.BLL.Controller.Liquid.Board
{
    /// <summary>
    /// 液冷控制器固件硬件版本特性
    /// </summary>
    public class LiquidControlBoardFeature : BLL.Controller.Board.ControlBoardFeature
    {
        /// <summary>
        /// Chains to the two-version constructor with XVersion.Default for both versions.
        /// </summary>
        public LiquidControlBoardFeature()
            : this(XVersion.Default, XVersion.Default)
        {
        }

        /// <summary>
        /// Only the versions are passed on, so the accumulator limits keep their default values
        /// until they are set.
        /// </summary>
        public LiquidControlBoardFeature(XVersion firmwareVersion, XVersion hardwareVersion)
            : base(firmwareVersion, hardwareVersion)
        {
        }

        #region 蓄能器检查
        /// <summary>
        /// 充气中 下限
        /// </summary>
        public double Accumulator_Inflating_LowLimitkPa { get; set; } = 3400;

        /// <summary>
        /// 充气中 上限
        /// </summary>
        public double Accumulator_Inflating_HighLimitkPa { get; set; } = 4000;

        /// <summary>
        /// 工作中 下限
        /// </summary>
        public double Accumulator_Working_LowLimitkPa { get; set; } = 1500;

        /// <summary>
        /// 工作中 上限
        /// </summary>
        public double Accumulator_Working_HighLimitkPa { get; set; } = 4300;

        /// <summary>
        /// 检查时间间隔，单位小时
        /// </summary>
        public int Accumulator_Checking_TimeIntervalHours { get; set; } = 24;
        #endregion
    }
}
