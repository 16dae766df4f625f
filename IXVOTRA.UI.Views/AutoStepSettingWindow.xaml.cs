/*
 * Setting window whose code-behind loads its layout and attaches a new AutoStepSettingViewModel.
 * Its one handler marks scroll boundary feedback as handled, so touch panning past a scroll
 * viewer's edge does not shift the window.
 */
using Framework;
using IXVOTRA.UI.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// AutoStepSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AutoStepSettingWindow : SettingWindow
    {
        public AutoStepSettingWindow() : base(false)
        {
            InitializeComponent();

            _ViewModel = new AutoStepSettingViewModel();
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
