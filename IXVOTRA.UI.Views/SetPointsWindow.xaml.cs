/*
 * Setting window that passes the caller's set-point list, lower and upper limits and unit text
 * straight into a new SetPointsViewModel, which becomes its view model.
 */
using Framework;
using IXVOTRA.UI.ViewModels;
using System.Collections.Generic;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// SetPointsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetPointsWindow : SettingWindow
    {
        public SetPointsWindow(List<string> setPoints, double lower, double upper, string unitText) : base(false)
        {
            InitializeComponent();

            _ViewModel = new SetPointsViewModel(setPoints, lower, upper, unitText);
        }
    }
}
