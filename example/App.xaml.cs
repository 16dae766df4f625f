using Configuration;
using IXVOTRA.UI.Views;
using System;
using System.IO;
using System.Windows;

namespace IXVOTRA.UI.Example
{
    /// <summary>
    /// Loads the shipped English dictionaries, then shows the sensor zero detection screen as the
    /// main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            foreach (string file in new[] { @"resources\languages\en-US.xaml", @"resources\fonts\Font.En.xaml", @"resources\fonts\FontSize.En.xaml" })
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)) });
            LanguageHelper.GetCurrentLanguageResource();

            MainWindow = new DiagnoseStartWindow("SensorZeroDetection");
            MainWindow.Show();
        }
    }
}
