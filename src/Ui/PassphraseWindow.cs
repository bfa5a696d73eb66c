/*
 * Shows a modal prompt that collects a passphrase and, when asked, a second copy to confirm it.
 * The constructor builds the whole layout in code and keeps references to the password boxes and
 * the error line. The Continue button runs Accept, which either stores the passphrase and closes
 * the dialog with a true result, or calls Fail to show a message, shake the box at fault and put
 * focus back on it. Cancel or Escape closes with a false result and leaves Passphrase null.
 */
using System.Windows;
using System.Windows.Controls;

namespace RdpManager.Ui
{
    public class PassphraseWindow : Window
    {
        /// <summary>
        /// Decides both whether the second box is built and whether Accept compares against it;
        /// _repeat stays null when this is false.
        /// </summary>
        private readonly bool _confirm;
        private PasswordBox _passphrase;
        private PasswordBox _repeat;
        private TextBlock _error;

        /// <summary>
        /// Set only by a successful Accept, so callers should read it only after the dialog returns
        /// true.
        /// </summary>
        public string Passphrase { get; private set; }

        public PassphraseWindow(bool confirm, string title, string hint)
        {
            _confirm = confirm;
            Title = title;
            Theme.PrepareDialog(this, 560);
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var root = new StackPanel { Margin = new Thickness(34, 28, 34, 26) };
            root.Children.Add(Theme.DialogHeader(Icons.Lock, title, hint));

            var form = new StackPanel { Margin = new Thickness(0, 22, 0, 0), MaxWidth = 400 };
            form.Children.Add(Theme.Label("Passphrase"));
            _passphrase = new PasswordBox();
            Theme.StyleInput(_passphrase);
            form.Children.Add(_passphrase);

            if (_confirm)
            {
                var repeatLabel = Theme.Label("Confirm passphrase");
                repeatLabel.Margin = new Thickness(0, 14, 0, 6);
                form.Children.Add(repeatLabel);
                _repeat = new PasswordBox();
                Theme.StyleInput(_repeat);
                form.Children.Add(_repeat);
            }
            root.Children.Add(form);

            // Starts collapsed so it takes no space until the first Fail; once shown it stays
            // visible, with new text, on later failed attempts.
            _error = Theme.Body("");
            _error.Foreground = Theme.DangerText;
            _error.FontWeight = FontWeights.SemiBold;
            _error.Margin = new Thickness(0, 14, 0, 0);
            _error.Visibility = Visibility.Collapsed;
            root.Children.Add(_error);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 22, 0, 0) };
            var cancel = Theme.MakeButton("Cancel", null, ButtonKind.Ghost);
            // IsCancel lets Escape trigger this button; setting DialogResult closes the dialog.
            cancel.IsCancel = true;
            cancel.MinWidth = 120;
            cancel.Margin = new Thickness(0, 0, 10, 0);
            cancel.Click += (s, e) => { DialogResult = false; };
            var accept = Theme.MakeButton("Continue", Icons.Check, ButtonKind.Primary);
            // IsDefault makes Enter in either box run Accept.
            accept.IsDefault = true;
            accept.MinWidth = 150;
            accept.Click += (s, e) => Accept();
            buttons.Children.Add(cancel);
            buttons.Children.Add(accept);
            root.Children.Add(buttons);

            Content = root;
            Loaded += (s, e) => { Theme.Pop(root); _passphrase.Focus(); };
        }

        private void Fail(string message, PasswordBox box)
        {
            _error.Text = message;
            _error.Visibility = Visibility.Visible;
            Theme.FadeIn(_error, 200);
            Theme.Shake(box);
            box.Focus();
        }

        private void Accept()
        {
            var first = _passphrase.Password ?? "";
            // Length counts characters, so "abc12" (5) fails and "abc123" (6) passes; this check
            // runs before the match check, so a short entry is reported first.
            if (first.Length < 6) { Fail("Use at least 6 characters.", _passphrase); return; }
            // Ordinal string comparison, so case and whitespace differences count as a mismatch.
            if (_confirm && first != (_repeat.Password ?? "")) { Fail("The two passphrases do not match.", _repeat); return; }
            Passphrase = first;
            DialogResult = true;
        }
    }
}
