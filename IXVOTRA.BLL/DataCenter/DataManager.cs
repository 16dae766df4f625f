using IXVOTRA.Common.Constants;
using IXVOTRA.ConfigCenter;
using Xmas12.Log;

namespace IXVOTRA.DataCenter
{
    /// <summary>The last stored accumulator reading.</summary>
    public class AccumulatorData
    {
        public double Pressure_kPa { get; set; }
        public DateTime UpdateDateTime { get; set; } = DateTime.MinValue;
    }

    /// <summary>Data kept across runs, in settings/accumulator.json.</summary>
    public static class DataManager
    {
        /// <summary>No stored reading gives pressure 0 at DateTime.MinValue.</summary>
        public static AccumulatorData ReadAccumulatorData() => SettingsFile.Read<AccumulatorData>(SettingsFileNames.Accumulator);

        /// <summary>False when it cannot be written (the error is logged).</summary>
        public static bool SaveAccumulatorData(double pressure_kPa, DateTime updated)
        {
            try
            {
                SettingsFile.Write(SettingsFileNames.Accumulator, new AccumulatorData { Pressure_kPa = pressure_kPa, UpdateDateTime = updated });
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }
    }
}
