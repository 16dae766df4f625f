using IXVOTRA.BLL.Product;
using IXVOTRA.Common.CConf;
using IXVOTRA.Common.Enum;

namespace IXVOTRA.ConfigCenter.Config
{
    /// <summary>The user settings (settings/user.json); a section left out keeps its defaults.</summary>
    public class UserConfig
    {
        public CustomPressureUnitConfig CustomPressureUnit { get; set; } = new();
        public AutoStepConfig AutoStep { get; set; } = new();
        public GPIBConfig GPIB { get; set; } = new();
        public PersonalizationConfig Personalization { get; set; } = new();
        public WLANConfig WLAN { get; set; } = new();
        /// <summary>Stored filter settings, one entry per pressure module.</summary>
        public List<ModuleFilterConfig> ModuleFilters { get; set; } = new();
        public ExtInterfaceConfig ExtInterface { get; set; } = new();
    }

    /// <summary>What the digital outputs DRV1 and DRV2 are used for.</summary>
    public class ExtInterfaceConfig
    {
        public IXVOTRA.BLL.ExtInterface.ExtendInterfaceRunningMode DRV1Mode { get; set; }
        public IXVOTRA.BLL.ExtInterface.ExtendInterfaceRunningMode DRV2Mode { get; set; }
    }

    /// <summary>The user's own pressure units.</summary>
    public class CustomPressureUnitConfig
    {
        public List<CustomUnitConfig> CustomUnits { get; set; } = new();
    }

    /// <summary>One custom unit: Factor / RefFactor units of it make one RefUnit (a built-in unit name, e.g. "kPa").</summary>
    public class CustomUnitConfig
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string RefUnit { get; set; } = "kPa";
        public double Factor { get; set; } = 1;
        public double RefFactor { get; set; } = 1;
    }

    /// <summary>The stored auto-step plan; ranges and steps in kPa.</summary>
    public class AutoStepConfig
    {
        public double RangeLower_kPa { get; set; }
        public double RangeUpper_kPa { get; set; } = 1000;
        public StepMode StepMode { get; set; } = StepMode.PointCount;
        public TravelMode TravelMode { get; set; } = TravelMode.Linear;
        public int DwellTimeSeconds { get; set; } = 30;
        public int Cycles { get; set; } = 1;
        public int CyclesIntervalTimeSeconds { get; set; }
        /// <summary>The points of StepMode.Custom.</summary>
        public List<double> CustomPoints_kPa { get; set; } = new();
        public int PointCount { get; set; } = 5;
        public double PercentValue { get; set; } = 25;
        public double StepValue_kPa { get; set; } = 100;
    }

    public class GPIBConfig
    {
        public int Address { get; set; } = 1;
    }

    /// <summary>Display formats and sounds.</summary>
    public class PersonalizationConfig
    {
        public string DateFormat { get; set; } = "yyyy-MM-dd";
        public string TimeFormat { get; set; } = "HH:mm:ss";
        /// <summary>0 to 100.</summary>
        public int VolumeValue { get; set; } = 50;
        public bool EnableTouchTone { get; set; } = true;
        public bool EnablePromptTone { get; set; } = true;
        public bool EnableAlarmTone { get; set; } = true;
        public bool EnablePressureSwitchTone { get; set; } = true;
    }

    /// <summary>Whether the WLAN radio is to be on.</summary>
    public class WLANConfig
    {
        public bool Enable { get; set; }
    }

    /// <summary>The filter of every function item of one pressure module.</summary>
    public class ModuleFilterConfig
    {
        public int ModuleId { get; set; }
        public bool FilterEnable { get; set; }
        public double FilterMaxDelta_kPa { get; set; }
    }

    /// <summary>The manufacturer settings (settings/product.json).</summary>
    public class ProductConfig
    {
        public ProductInfo Product { get; set; } = new();
        public CommonBoardFeatureConfig CommonBoardFeature { get; set; } = new();
    }
}

namespace IXVOTRA.Common.CConf
{
    /// <summary>Manufacturer switches for board features common to all models.</summary>
    public class CommonBoardFeatureConfig
    {
        /// <summary>Whether the front door is watched.</summary>
        public bool CheckFrontDoorEnable { get; set; } = true;
    }
}

namespace IXVOTRA.BLL.Product
{
    /// <summary>What the product is.</summary>
    public class ProductInfo
    {
        public string ModelName { get; set; } = "IXVOTRA";
        public string Category { get; set; } = "Pressure Controller";
    }
}

namespace IXVOTRA.Common.Constants
{
    /// <summary>The settings folder beside the exe and its files.</summary>
    public static class SettingsFileNames
    {
        public const string Folder = "settings";
        public const string LastFolder = "last";
        public const string User = "user.json";
        public const string Product = "product.json";
        public const string Accumulator = "accumulator.json";
    }
}
