// Stand-in for the outside library's output contract (Xmas12.Business.Output): what a
// pressure source must offer to be driven by a step sequence.
using Xmas12.Core;

namespace Xmas12.Business.Output
{
    /// <summary>A pressure output that can be set to a point and read back.</summary>
    public interface IPressureOutput
    {
        /// <summary>Drives the output to the value in the given unit and type.</summary>
        void SetControl(PressureType pressureType, double target, PressureUnit unit, bool keepRunning = true);

        /// <summary>The present pressure in kPa of the output's own type.</summary>
        double CurrentPressure_kPa { get; }
    }
}
