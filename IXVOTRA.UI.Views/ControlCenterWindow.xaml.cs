/*
 * Window derived from RangeWindowBase that loads its layout and attaches a new
 * ControlCenterViewModel. Its handler marks touch boundary feedback as handled, so panning past a
 * scroll viewer's edge does not move the window.
 */
using Framework;
using IXVOTRA.UI.ViewModels; 
using System.Windows;
using System.Windows.Input;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// ControlCenterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ControlCenterWindow : RangeWindowBase
    {
        public ControlCenterWindow()
        {
            InitializeComponent();

            _ViewModel = new ControlCenterViewModel();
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
