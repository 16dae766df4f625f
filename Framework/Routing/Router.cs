using System.Linq;
using System.Windows;

namespace IXVOTRA.UI.Routing
{
    /// <summary>
    /// Moves between the UI's screens. The home page is the application's main window; every
    /// other screen is a window opened over the one before it.
    /// </summary>
    public static class Router
    {
        /// <summary>Closes the screen's window, which uncovers the screen it was opened from. The home page stays.</summary>
        public static void GoBack(Window page)
        {
            if (page != null && page != Application.Current?.MainWindow)
                page.Close();
        }

        /// <summary>Closes every window but the main one, the newest first.</summary>
        public static void GoHomepage()
        {
            var app = Application.Current;
            if (app == null)
                return;
            foreach (var window in app.Windows.OfType<Window>().Reverse().ToList())
                if (window != app.MainWindow)
                    window.Close();
        }
    }
}
