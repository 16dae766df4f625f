/*
 * User control that shows one error item (names, range and error texts) with a list of RangeError
 * rows, and turns mouse-up taps into commands that the host binds through dependency properties. A
 * tap on the outer grid runs MouseUpCommand with CommandParameter, but only while IsAddStatus is
 * true, and plays a key tone if the user setting allows it. A tap on a row's grid passes that
 * row's RangeError, taken from the grid's Tag, to SelectErrorChangedCommand. Both handlers call
 * CanExecute first and do nothing when no command is bound.
 */
using Configuration;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// ErrorItemInfoUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorItemInfoUserControl : UserControl
    {
        /// <summary>
        /// These dependency properties let each instance receive commands and display values by
        /// binding. The null, empty-string and false defaults apply until a binding or setter
        /// supplies a value.
        /// </summary>
        public static readonly DependencyProperty MouseUpCommandProperty = DependencyProperty.Register("MouseUpCommand", typeof(ICommand), typeof(ErrorItemInfoUserControl),
                                                                           new PropertyMetadata(null));

        /// <summary>
        /// CommandParameter is passed unchanged to both CanExecute and Execute of MouseUpCommand,
        /// so an unbound parameter arrives as an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(string), typeof(ErrorItemInfoUserControl),
                                                                             new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SelectErrorChangedCommandProperty = DependencyProperty.Register("SelectErrorChangedCommand", typeof(ICommand), typeof(ErrorItemInfoUserControl),
                                                                                      new PropertyMetadata(null));

        public static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register("ItemName", typeof(string), typeof(ErrorItemInfoUserControl),
                                                                     new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SubNameProperty = DependencyProperty.Register("SubName", typeof(string), typeof(ErrorItemInfoUserControl),
                                                                    new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RangeTextProperty = DependencyProperty.Register("RangeText", typeof(string), typeof(ErrorItemInfoUserControl),
                                                                      new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register("ErrorText", typeof(string), typeof(ErrorItemInfoUserControl),
                                                                      new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsAddStatusProperty = DependencyProperty.Register("IsAddStatus", typeof(bool), typeof(ErrorItemInfoUserControl),
                                                                        new PropertyMetadata(false));

        /// <summary>
        /// The default collection is created once in the metadata, so every instance that never
        /// sets RangeErrorList shares that same empty collection.
        /// </summary>
        public static readonly DependencyProperty RangeErrorListProperty = DependencyProperty.Register("RangeErrorList", typeof(ObservableCollection<RangeError>), typeof(ErrorItemInfoUserControl),
                                                                           new PropertyMetadata(new ObservableCollection<RangeError>()));

        /// <summary>
        /// Likewise, a single default RangeError instance is shared by every control that has no
        /// SelectRangeError of its own.
        /// </summary>
        public static readonly DependencyProperty SelectRangeErrorProperty = DependencyProperty.Register("SelectRangeError", typeof(RangeError), typeof(ErrorItemInfoUserControl),
                                                                             new PropertyMetadata(new RangeError()));

        public ICommand MouseUpCommand
        {
            get { return (ICommand)GetValue(MouseUpCommandProperty); }
            set { SetValue(MouseUpCommandProperty, value); }
        }

        public string CommandParameter
        {
            get { return (string)GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand SelectErrorChangedCommand
        {
            get { return (ICommand)GetValue(SelectErrorChangedCommandProperty); }
            set { SetValue(SelectErrorChangedCommandProperty, value); }
        }

        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }

        public string SubName
        {
            get { return (string)GetValue(SubNameProperty); }
            set { SetValue(SubNameProperty, value); }
        }

        public string RangeText
        {
            get { return (string)GetValue(RangeTextProperty); }
            set { SetValue(RangeTextProperty, value); }
        }

        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        public bool IsAddStatus
        {
            get { return (bool)GetValue(IsAddStatusProperty); }
            set { SetValue(IsAddStatusProperty, value); }
        }

        public ObservableCollection<RangeError> RangeErrorList
        {
            get { return (ObservableCollection<RangeError>)GetValue(RangeErrorListProperty); }
            set { SetValue(RangeErrorListProperty, value); }
        }

        public RangeError SelectRangeError
        {
            get { return (RangeError)GetValue(SelectRangeErrorProperty); }
            set { SetValue(SelectRangeErrorProperty, value); }
        }

        public ErrorItemInfoUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// As a Preview event this runs while the event tunnels down, before any child element of
        /// the grid handles the mouse-up.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A missing command ends the handler before CommandParameter is read, and a bound
            // command is ignored while IsAddStatus is false.
            if (MouseUpCommand == null  || !IsAddStatus)
                return;

            if (MouseUpCommand.CanExecute(CommandParameter))
            {
                // The tone plays only when CanExecute allows the command and the user setting is
                // on, and it sounds before Execute runs.
                if (UserConfig.Instance.IsEnableButtonTone)
                    MaterialDesignThemesBase.SoundHelper.PlayKeyTone();
                MouseUpCommand.Execute(CommandParameter);
            }
        }

        private void gdRangeError_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sender must be a Grid whose Tag holds a RangeError. With a non-Grid sender the
            // as cast gives null and reading Tag throws NullReferenceException. A Tag of another
            // type throws InvalidCastException. A null Tag is passed on as null.
            RangeError rangeError = (RangeError)(sender as Grid).Tag;
            // No key tone is played for a row selection, unlike the tap on the whole control. A
            // tap does nothing without a command.
            if (SelectErrorChangedCommand?.CanExecute(rangeError) == true)
            {
                // The command receives the row's own RangeError instance, so any change it makes
                // to that object is seen by the row bound to it.
                SelectErrorChangedCommand.Execute(rangeError);
            }
        }
    }
}
