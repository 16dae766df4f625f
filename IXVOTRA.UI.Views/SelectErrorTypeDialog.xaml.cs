/*
 * Dialog for choosing relative or absolute error when adding a range entry. It binds to itself,
 * plays a prompt tone if enabled, shows a localized title and starts IsAbsError from the
 * constructor argument, after which bindings may change it. OK opens an ErrorRangeKeyboard preset
 * to 0–100 kPa with the current IsAbsError, waits for it to close, and then closes this dialog
 * with DialogResult true.
 */
using Configuration;
using Framework;
using System.Windows;
using Xmas12.Core;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// 选择误差类型窗体
    /// </summary>
    public partial class SelectErrorTypeDialog : WindowBase
    {
        public static readonly DependencyProperty IsAbsErrorProperty = DependencyProperty.Register("IsAbsError", typeof(bool), typeof(SelectErrorTypeDialog),
                                                                       new PropertyMetadata(false));


        public bool IsAbsError
        {
            get { return (bool)GetValue(IsAbsErrorProperty); }
            set { SetValue(IsAbsErrorProperty, value); }
        }

        public int _UnitId { get; set; } = -1;
        public string _UnitText { get; set; } = string.Empty;
        public double _RangeLower { get; set; } = 0;
        public double _RangeUpper { get; set; } = 0;

        public SelectErrorTypeDialog(bool isAbsError = false) : base(false)
        {
            InitializeComponent();

            // With the dialog as its own DataContext, XAML bindings to IsAbsError read and write
            // this window's dependency property.
            this.DataContext = this;

            if (UserConfig.Instance.IsEnablePromptTone)
                MaterialDesignThemesBase.SoundHelper.PlayShowDialog();

            LanguageResource languageResource = LanguageHelper.LanguageResource;
            txbTitle.Text = languageResource["NewlyAdded"];
            IsAbsError = isAbsError;
        }


        private void CloseWindow(bool result)
        {
            // WPF allows DialogResult to be set only on a window shown with ShowDialog; otherwise
            // it throws InvalidOperationException.
            DialogResult = result;
            base.WindowClosed(this, null);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            LanguageResource languageResource = LanguageHelper.LanguageResource;

            KeyboardUnitRange keyboardUnitRange = new KeyboardUnitRange();
            keyboardUnitRange.Lower = 0;
            keyboardUnitRange.Upper = 100;

            int nUnitId = PressureUnit.kPa.Id;
            string strUnitName = PressureUnit.kPa.Name;
            ErrorRangeKeyboard keyboardWindow = new ErrorRangeKeyboard(languageResource["InstrumentRange"], keyboardUnitRange, nUnitId, strUnitName, true, -1, IsAbsError);
            keyboardWindow.ShowDialog();
            // This runs whatever the keyboard window's outcome, because the result of its
            // ShowDialog is not checked.
            CloseWindow(true);
        }
    }
}
