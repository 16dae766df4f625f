using CommunityToolkit.Mvvm.ComponentModel;
using Framework;
using IXVOTRA.UI.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVOTRA.UI.ViewModels
{
    /// <summary>The applications page; it acts on its window directly.</summary>
    public class ApplicationViewModel : WindowViewModelBase
    {
        public ApplicationViewModel(ApplicationWindow window)
        {
            View = window;
        }
    }

    public class AutoStepSelectRangeViewModel : WindowViewModelBase
    {
    }

    public class AutoStepSettingViewModel : WindowViewModelBase
    {
    }

    public class CompositeErrorCalculationViewModel : WindowViewModelBase
    {
    }

    public class ControlCenterViewModel : WindowViewModelBase
    {
    }

    public class PressureSwitchAccuracyViewModel : WindowViewModelBase
    {
    }

    /// <summary>Set points to edit, each allowed within Lower..Upper in the unit UnitText.</summary>
    public class SetPointsViewModel : WindowViewModelBase
    {
        public SetPointsViewModel(List<string> setPoints, double lower, double upper, string unitText)
        {
            SetPoints = new ObservableCollection<string>(setPoints ?? new List<string>());
            Lower = lower;
            Upper = upper;
            UnitText = unitText;
        }

        public ObservableCollection<string> SetPoints { get; }
        public double Lower { get; }
        public double Upper { get; }
        public string UnitText { get; }
    }

    /// <summary>A pressure module with its ranges to choose from.</summary>
    public class ModuleMenuItem
    {
        public ObservableCollection<RangeMenuItem> RangeList { get; set; } = new ObservableCollection<RangeMenuItem>();
    }

    /// <summary>A range entry: its text, the tag its command sends, and whether it is chosen.</summary>
    public partial class RangeMenuItem : ObservableObject
    {
        [ObservableProperty] private string commandParameter;
        [ObservableProperty] private string range;
        [ObservableProperty] private bool isChecked;
    }

    /// <summary>The range chosen for an auto-step run (a value, so a window's field of it is always there).</summary>
    public struct StepRangeInfo
    {
        public int RangeIndex { get; set; }
        public string RangeText { get; set; }
    }
}
