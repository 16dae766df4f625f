using Framework;
using IXVOTRA.UI.ViewModels;
using System.Windows;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// The screen of one diagnostic test: its title, progress and state, with Start, Stop, Back
    /// and Home.
    /// </summary>
    public partial class DiagnoseStartWindow : WindowBase
    {
        /// <param name="diagnoseType">A test key of DiagnoseStartViewModel, e.g. "SensorZeroDetection".</param>
        public DiagnoseStartWindow(string diagnoseType) : base(true)
        {
            InitializeComponent();

            _ViewModel = new DiagnoseStartViewModel(diagnoseType);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            _ViewModel.GoBack();
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            _ViewModel.GoHomepage();
        }
    }
}
