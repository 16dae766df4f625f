/*
 * Builds the keyboard window entirely in code. It has three text boxes, a four-column key grid
 * that edits whichever box has keyboard focus, and OK and Cancel buttons. OK parses all three
 * boxes in the current culture and builds a RangeError only when the numbers lie within range and
 * are in order.
 */
using Framework;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// On-screen number keyboard for one error row: the instrument range (lower ~ upper, when
    /// isRange) in the given unit, within the bounds of range, and its error (relative %FS, or
    /// absolute in the unit). OK with valid numbers sets Result and closes with true; Cancel
    /// closes with false. index is the row's index, -1 for a new row.
    /// </summary>
    public class ErrorRangeKeyboard : WindowBase
    {
        private readonly TextBox _lower, _upper, _error;

        /// <summary>The row entered, once OK was accepted.</summary>
        public RangeError Result { get; private set; }

        public ErrorRangeKeyboard(string title, KeyboardUnitRange range, int unitId, string unitName, bool isRange, int index, bool isAbsError) : base(false)
        {
            Title = title;
            _lower = Box(range.Lower);
            _upper = Box(range.Upper);
            _error = Box(0);
            var rangeRow = Row(_lower, new TextBlock { Text = " ~ ", VerticalAlignment = VerticalAlignment.Center }, _upper, Label(unitName));
            // When the row is hidden, the lower and upper boxes still hold range.Lower and
            // range.Upper and are still checked on OK, so only the error value is really entered.
            rangeRow.Visibility = isRange ? Visibility.Visible : Visibility.Collapsed;

            var keys = new UniformGrid { Columns = 4, Margin = new Thickness(0, 12, 0, 0) };
            // The separator key uses the current culture, which matches how Box formats and Read
            // parses, so a typed decimal parses.
            var sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            foreach (var key in new[] { "7", "8", "9", "\u2190", "4", "5", "6", "-", "1", "2", "3", sep, "0" })
            {
                // Focusable false keeps focus on the text box when a key is clicked, so
                // Keyboard.FocusedElement still names the box being edited.
                var button = new Button { Content = key, MinHeight = 48, Focusable = false };
                button.Click += (s, e) =>
                {
                    // The arrow key deletes the last character and leaves an empty box empty. Any
                    // other key appends its text at the end.
                    if (Keyboard.FocusedElement is TextBox box)
                        box.Text = key != "\u2190" ? box.Text + key : box.Text.Length > 0 ? box.Text.Substring(0, box.Text.Length - 1) : "";
                };
                keys.Children.Add(button);
            }

            var ok = new Button { Content = "OK", MinWidth = 96, IsDefault = true };
            ok.Click += (s, e) =>
            {
                // The single & (no short-circuit) runs all three Read calls, so every out value is
                // assigned even when an earlier box fails to parse.
                bool valid = Read(_lower, out var lower) & Read(_upper, out var upper) & Read(_error, out var error);
                // For example, with a range of 0 to 100, a lower of 10 and an upper of 5 fails
                // lower < upper, and a negative error also fails. On failure all three boxes turn
                // red and the window stays open.
                if (valid && lower >= range.Lower && upper <= range.Upper && lower < upper && error >= 0)
                {
                    Result = new RangeError { Index = index, RangeLowLimit = lower, RangeUpperLimit = upper, UnitId = unitId, UnitName = unitName, IsAbsError = isAbsError, ErrorValue = error };
                    Result.RefreshRangeError();
                    DialogResult = true;
                }
                else
                    foreach (var box in new[] { _lower, _upper, _error })
                        box.BorderBrush = Brushes.Red;
            };
            var cancel = new Button { Content = "Cancel", MinWidth = 96, Margin = new Thickness(8, 0, 0, 0) };
            cancel.Click += (s, e) => DialogResult = false;
            var buttons = Row(ok, cancel);
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(0, 12, 0, 0);

            Content = new StackPanel
            {
                Margin = new Thickness(24),
                Children =
                {
                    new TextBlock { Text = title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 12) },
                    rangeRow,
                    Row(_error, Label(isAbsError ? unitName : "%FS")),
                    keys,
                    buttons
                }
            };
            // Focuses the first visible box so that typing starts there.
            Loaded += (s, e) => (isRange ? _lower : _error).Focus();
        }

        private static TextBox Box(double value) => new TextBox { Text = value.ToString(CultureInfo.CurrentCulture), MinWidth = 120, Margin = new Thickness(0, 4, 0, 4) };

        private static TextBlock Label(string text) => new TextBlock { Text = " " + text, VerticalAlignment = VerticalAlignment.Center };

        private static StackPanel Row(params UIElement[] children)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var child in children)
                row.Children.Add(child);
            return row;
        }

        /// <summary>
        /// Float accepts a sign, a decimal point and an exponent but not group separators, so
        /// "1,000" fails in a culture that uses the comma to group digits.
        /// </summary>
        private static bool Read(TextBox box, out double value) =>
            double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
    }
}
