/*
 * Code-behind for a tool window: the constructor loads the XAML layout, then passes the window
 * itself to a new ApplicationViewModel, which becomes its view model.
 */
using Framework;
using IXVOTRA.UI.ViewModels;
using System.Windows;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// ApplicationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ApplicationWindow : ToolWindow
    {
        public ApplicationWindow()
        {
            InitializeComponent();

            _ViewModel = new ApplicationViewModel(this);
        }
    }
}
