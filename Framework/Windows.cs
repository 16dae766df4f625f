using System;
using System.Linq;
using System.Windows;

namespace Framework
{
    /// <summary>
    /// Base of the UI's windows (code-only, so that XAML can use it as a root). A full-screen
    /// window covers the screen without a frame; any other is sized to its content and centred
    /// over the active window of the UI.
    /// </summary>
    public class WindowBase : Window
    {
        private WindowViewModelBase _viewModel;
        private bool _isClosed;

        public WindowBase(bool isFullScreen)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            if (isFullScreen)
                WindowState = WindowState.Maximized;
            else
            {
                SizeToContent = SizeToContent.WidthAndHeight;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                var app = Application.Current;
                var owner = app != null && app.Dispatcher.CheckAccess() ? app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != this) : null;
                if (owner != null)
                {
                    Owner = owner;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            Closed += (s, e) => { _isClosed = true; WindowClosed(s, e); };
        }

        /// <summary>The window's view model: setting it makes it the data context and tells it its window.</summary>
        protected WindowViewModelBase _ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                if (value != null)
                    value.View = this;
                DataContext = value;
            }
        }

        /// <summary>
        /// Ends the window: closes it if it is still open, and once closed lets its bindings go.
        /// It also runs on the window's Closed event, so calling it again is harmless.
        /// </summary>
        protected void WindowClosed(object sender, EventArgs e)
        {
            if (!_isClosed)
            {
                Close();
                return;
            }
            DataContext = null;
        }
    }

    /// <summary>A settings page; its view model is set in the derived constructor.</summary>
    public class SettingWindow : WindowBase
    {
        public SettingWindow(bool isFullScreen) : base(isFullScreen)
        {
        }
    }

    /// <summary>A full-screen tool page.</summary>
    public class ToolWindow : WindowBase
    {
        public ToolWindow() : base(true)
        {
        }
    }

    /// <summary>A full-screen page that shows the pressure ranges.</summary>
    public class RangeWindowBase : WindowBase
    {
        public RangeWindowBase() : base(true)
        {
        }
    }

    /// <summary>The lower and upper bounds that an on-screen keyboard accepts.</summary>
    public class KeyboardUnitRange
    {
        public double Lower { get; set; }
        public double Upper { get; set; }
    }
}
