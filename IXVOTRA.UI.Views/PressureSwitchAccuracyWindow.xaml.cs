/*
 * Setting window that takes its view model from the caller instead of creating one, so the caller
 * keeps a reference to the same state the window edits. Its handler marks touch boundary feedback
 * as handled, so panning past a scroll viewer's edge does not move the window.
 */
using Framework;
using IXVOTRA.UI.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// PressureSwitchAccuracyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PressureSwitchAccuracyWindow : SettingWindow
    {
        public PressureSwitchAccuracyWindow(PressureSwitchAccuracyViewModel viewModel) : base(false)
        {
            InitializeComponent();

            _ViewModel = viewModel;
        }

        /// <summary>
        /// 抑制scrollviewer边缘反弹效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
