/*
 * Gates app start behind a lock dialog. It first asks WindowsHello for a Windows PIN. If that is
 * not verified, it falls back to an app PIN held by AppLock. If no app PIN is saved yet, the same
 * panel asks the user to create and confirm one. One content host swaps from a spinner panel to
 * the PIN panel. The window closes by setting DialogResult: true when unlocked, false when
 * cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using RdpManager.Services;

namespace RdpManager.Ui
{
    // The lock screen: Windows PIN first, with an app PIN as the fallback.
    public class UnlockWindow : Window
    {
        
        /// <summary>
        /// _host holds the spinner panel first, then the PIN panel once the Hello attempt ends.
        /// </summary>
        private ContentControl _host;
        
        // Forces the lock card's state instead of the live branch; null means the normal state.
        internal bool? PreviewSetup = null;
        
        /// <summary>
        /// The Hello request waits until Loaded, because the window has no native handle to pass
        /// before that.
        /// </summary>
        public UnlockWindow()
        {
            this.Title = "Unlock " + AppInfo.Name;
            Theme.PrepareDialog(this, 520);
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // A lock screen hidden behind the window that launched the app would be no lock at all.
            this.ShowInTaskbar = true;
            this._host = new ContentControl();
            this._host.Focusable = false;
            this._host.Content = StatusPanel("Unlocking with Windows PIN…");
            this.Content = this._host;
            this.Loaded += this.OnLoaded;
        }
        
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // In preview mode the Hello prompt is skipped entirely and the PIN panel is shown in
            // the forced state.
            if (this.PreviewSetup.HasValue)
            {
                this._host.Content = PinPanel(this.PreviewSetup.Value, null);
                return;
            }
            IntPtr handle = new WindowInteropHelper(this).Handle;
            HelloResult result = WindowsHello.Request(handle);
            if (result == HelloResult.Verified)
            {
                // Setting DialogResult closes a window shown with ShowDialog, so nothing below
                // runs after a successful Hello check.
                DialogResult = true;
                return;
            }
            bool setup = !AppLock.HasPin();
            string note = null;
            // The note depends on the Hello result and on whether a PIN exists. Canceled with no
            // saved PIN gives the "set an app PIN" note. Unavailable or Failed with a saved PIN
            // leaves the note null, so PinPanel shows its default "Enter your PIN" line.
            if (result == HelloResult.Canceled)
            {
                note = setup ? "Windows PIN was cancelled. Set an app PIN, or close and try again." : "Windows PIN was cancelled. Enter your app PIN, or close and try again.";
            }
            else if (setup)
            {
                note = "Windows PIN is not available on this PC. Choose a 4–15 digit PIN to open " + AppInfo.Name + ".";
            }
            this._host.Content = PinPanel(setup, note);
        }
        
        private static UIElement StatusPanel(string text)
        {
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(34, 30, 34, 30);
            panel.Children.Add(Theme.LogoTile(72));
            TextBlock title = Theme.Title("Unlock " + AppInfo.Name, 19);
            title.Margin = new Thickness(0, 16, 0, 0);
            panel.Children.Add(title);
            StackPanel row = new StackPanel();
            row.Orientation = Orientation.Horizontal;
            row.HorizontalAlignment = HorizontalAlignment.Center;
            row.Margin = new Thickness(0, 12, 0, 0);
            FrameworkElement spinner = Theme.Spinner(16, Theme.Accent);
            spinner.Margin = new Thickness(0, 0, 9, 0);
            row.Children.Add(spinner);
            TextBlock caption = Theme.Body(text);
            caption.VerticalAlignment = VerticalAlignment.Center;
            row.Children.Add(caption);
            panel.Children.Add(row);
            return panel;
        }
        
        /// <summary>
        /// The PIN panel has two modes. In setup mode it has a second confirm box and saves the
        /// PIN. Otherwise the OK button checks the entry against the stored PIN.
        /// </summary>
        private UIElement PinPanel(bool setup, string note)
        {
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(34, 28, 34, 26);
            panel.Children.Add(Theme.DialogHeader(Icons.Lock, setup ? "Create a PIN" : "Enter PIN", string.IsNullOrEmpty(note) ? (setup ? "Choose a 4–15 digit PIN to open " + AppInfo.Name + "." : "Enter your " + AppInfo.Name + " PIN.") : note));
            StackPanel fields = new StackPanel();
            fields.Margin = new Thickness(0, 22, 0, 0);
            fields.MaxWidth = 300;
            fields.Children.Add(Theme.Label("PIN"));
            PasswordBox pin = new PasswordBox();
            Theme.StyleInput(pin);
            pin.HorizontalContentAlignment = HorizontalAlignment.Center;
            // MaxLength caps typing at 15 characters. Whether the entry is 4 to 15 digits is left
            // to AppLock.IsValidPin.
            pin.MaxLength = 15;
            fields.Children.Add(pin);
            // repeat stays null outside setup mode. The OK handler reads it only inside the setup
            // branch.
            PasswordBox repeat = null;
            if (setup)
            {
                TextBlock label = Theme.Label("Confirm PIN");
                label.Margin = new Thickness(0, 14, 0, 6);
                fields.Children.Add(label);
                repeat = new PasswordBox();
                Theme.StyleInput(repeat);
                repeat.HorizontalContentAlignment = HorizontalAlignment.Center;
                repeat.MaxLength = 15;
                fields.Children.Add(repeat);
            }
            panel.Children.Add(fields);
            TextBlock error = Theme.Body("");
            error.Foreground = Theme.DangerText;
            error.FontWeight = FontWeights.SemiBold;
            error.Margin = new Thickness(0, 14, 0, 0);
            error.Visibility = Visibility.Collapsed;
            panel.Children.Add(error);
            StackPanel actions = new StackPanel();
            actions.Orientation = Orientation.Horizontal;
            actions.HorizontalAlignment = HorizontalAlignment.Center;
            actions.Margin = new Thickness(0, 22, 0, 0);
            Button cancel = Theme.MakeButton("Cancel", null, ButtonKind.Ghost);
            // IsCancel lets Esc act as Cancel, and IsDefault below lets Enter act as OK.
            cancel.IsCancel = true;
            cancel.MinWidth = 120;
            cancel.Margin = new Thickness(0, 0, 10, 0);
            cancel.Click += delegate
            {
                this.DialogResult = false;
            };
            Button ok = Theme.MakeButton(setup ? "Save PIN" : "Unlock", setup ? Icons.Check : Icons.Unlock, ButtonKind.Primary);
            ok.IsDefault = true;
            ok.MinWidth = 150;
            // The checks run in order: format first, then a match with the confirm box, then save.
            // A malformed PIN is never compared or stored. In unlock mode only a well-formed entry
            // reaches VerifyPin.
            ok.Click += delegate
            {
                string first = pin.Password ?? "";
                if (!AppLock.IsValidPin(first))
                {
                    Reject(error, "Use 4 to 15 digits.", pin);
                    return;
                }
                if (setup)
                {
                    string second = repeat.Password ?? "";
                    if (first != second)
                    {
                        Reject(error, "The two PINs do not match.", repeat);
                        return;
                    }
                    AppLock.SavePin(first);
                    this.DialogResult = true;
                    return;
                }
                if (!AppLock.VerifyPin(first))
                {
                    // A wrong PIN is cleared so the next try starts empty. A format error keeps
                    // the text so it can be edited.
                    pin.Password = "";
                    Reject(error, "Wrong PIN.", pin);
                    return;
                }
                this.DialogResult = true;
            };
            actions.Children.Add(cancel);
            actions.Children.Add(ok);
            panel.Children.Add(actions);
            // Focus is set on Loaded because the box cannot take keyboard focus before it is part
            // of the shown window.
            pin.Loaded += delegate
            {
                pin.Focus();
            };
            Theme.Rise(panel, 0);
            return panel;
        }
        
        /// <summary>
        /// Reject shows the message, animates the offending box and puts the caret back in it for
        /// the next attempt.
        /// </summary>
        private static void Reject(TextBlock error, string message, PasswordBox box)
        {
            error.Text = message;
            error.Visibility = Visibility.Visible;
            Theme.FadeIn(error, 200);
            Theme.Shake(box);
            box.Focus();
        }
    }
}
