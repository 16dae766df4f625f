using Configuration;
using Framework;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXVOTRA.UI.MasterStyle
{
    /// <summary>
    /// A message box of the touch UI: title, text and buttons. Every button sets DialogResult,
    /// which closes the dialog, so ShowDialog() gives true or false.
    /// </summary>
    public abstract class MessageDialogBase : WindowBase
    {
        protected MessageDialogBase(string title, string content, Brush titleBrush, params (string Text, bool Result)[] buttons) : base(false)
        {
            Title = title;
            var buttonRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var (text, result) in buttons)
            {
                var button = new Button { Content = text, MinWidth = 96, Margin = new Thickness(8, 16, 0, 0), IsDefault = result };
                button.Click += (s, e) => DialogResult = result;
                buttonRow.Children.Add(button);
            }
            Content = new StackPanel
            {
                Margin = new Thickness(24),
                MinWidth = 360,
                Children =
                {
                    new TextBlock { Text = title, FontWeight = FontWeights.Bold, Foreground = titleBrush, Margin = new Thickness(0, 0, 0, 12) },
                    new TextBlock { Text = content, TextWrapping = TextWrapping.Wrap, MaxWidth = 560 },
                    buttonRow
                }
            };
            if (UserConfig.Instance.IsEnablePromptTone)
                MaterialDesignThemesBase.SoundHelper.PlayShowDialog();
        }

        /// <summary>The current language's text for the key, or the fallback when it has none.</summary>
        protected static string Text(string key, string fallback)
        {
            var text = LanguageHelper.LanguageResource?[key];
            return string.IsNullOrEmpty(text) ? fallback : text;
        }
    }

    /// <summary>The result of an operation (success or failure) with one OK button.</summary>
    public class InformationDialog : MessageDialogBase
    {
        public InformationDialog(string title, string content, bool isSuccess)
            : base(title, content, isSuccess ? Brushes.Green : Brushes.Red, (Text("OK", "OK"), true))
        {
        }
    }

    /// <summary>A warning to confirm (true), with a Cancel button (false) when showCancel.</summary>
    public class WarningInfoDialog : MessageDialogBase
    {
        public WarningInfoDialog(string title, string content, bool showCancel)
            : base(title, content, Brushes.DarkOrange, new[] { (Text("OK", "OK"), true), (Text("Cancel", "Cancel"), false) }.Take(showCancel ? 2 : 1).ToArray())
        {
        }
    }

    /// <summary>A yes/no question; empty button texts give the language's OK and Cancel.</summary>
    public class QuestionDialog : MessageDialogBase
    {
        public QuestionDialog(string title, string content, string okText, string cancelText)
            : base(title, content, Brushes.Black,
                   (string.IsNullOrEmpty(okText) ? Text("OK", "OK") : okText, true),
                   (string.IsNullOrEmpty(cancelText) ? Text("Cancel", "Cancel") : cancelText, false))
        {
        }
    }
}
