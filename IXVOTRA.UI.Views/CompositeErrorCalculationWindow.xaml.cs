/*
 * Tool window code-behind that loads its layout and attaches a new
 * CompositeErrorCalculationViewModel; no other logic is defined here.
 */
using Framework;
using IXVOTRA.UI.ViewModels;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// CompositeErrorCalculationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CompositeErrorCalculationWindow : ToolWindow
    {
        public CompositeErrorCalculationWindow()
        {
            InitializeComponent();

            _ViewModel = new CompositeErrorCalculationViewModel();
        }
    }
}
