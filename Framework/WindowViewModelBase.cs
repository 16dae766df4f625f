using CommunityToolkit.Mvvm.ComponentModel;
using IXVOTRA.UI.Routing;
using System.Windows;

namespace Framework
{
    /// <summary>Base of a screen's view model: change notification (SetProperty) and the way back or home.</summary>
    public class WindowViewModelBase : ObservableObject
    {
        /// <summary>The window that shows this view model (set by WindowBase._ViewModel).</summary>
        public Window View { get; protected internal set; }

        /// <summary>Leaves this screen for the one it was opened from.</summary>
        public virtual void GoBack()
        {
            Router.GoBack(View);
        }

        /// <summary>Leaves this screen and every other one for the home page.</summary>
        public virtual void GoHomepage()
        {
            Router.GoHomepage();
        }
    }
}
