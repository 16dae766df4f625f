using CommunityToolkit.Mvvm.ComponentModel;
using IXVOTRA.Common.Enum;

namespace IXVOTRA.UI.Models
{
    /// <summary>The controller's live state as the screens show it.</summary>
    public partial class LiveData : ObservableObject
    {
        [ObservableProperty] private int unitID;
        [ObservableProperty] private string unitText;
        [ObservableProperty] private ControllerRunningStatus controlStatus;
        /// <summary>Progress of a running procedure: 100 done, above 100 failed.</summary>
        [ObservableProperty] private int controlExecutinngProgress;
    }

    /// <summary>The hydraulic circuit readings as the screens show them (texts with their units).</summary>
    public partial class LiquidCircuitInfo : ObservableObject
    {
        [ObservableProperty] private string pistonOut;
        [ObservableProperty] private string pistonPos;
        [ObservableProperty] private double pistonRpm;
        [ObservableProperty] private string pumpOut;
        [ObservableProperty] private double pumpRpm;
        [ObservableProperty] private string pumpCurrent;
        [ObservableProperty] private bool viso;
        [ObservableProperty] private string visoText;
        [ObservableProperty] private string vinH;
        [ObservableProperty] private string voutH;
        [ObservableProperty] private string vinL;
        [ObservableProperty] private string voutL;
        [ObservableProperty] private string pctl;
        [ObservableProperty] private string pMH;
        [ObservableProperty] private string pML;
        [ObservableProperty] private string pin;
    }
}
