/*
 * Builds a modal alert or confirmation window in code: an icon badge coloured by DialogKind, a
 * heading, the message and a centred row of one or two buttons. Show and Confirm are the only ways
 * in; each constructs a Dialog, lets Attach decide whether the owner can parent it, and blocks in
 * ShowDialog. Only the confirm button sets _confirmed, so Confirm returns false for the cancel
 * button, Escape or closing the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RdpManager.Ui
{
    /// <summary>Styled themed dialog used for app alerts and confirmations.</summary>
    public class Dialog : Window
    {
        private bool _confirmed;

        internal Dialog(string title, string message, DialogKind kind, string confirmText, string cancelText, bool danger)
        {
            Title = title;
            Theme.PrepareDialog(this, 500);
            // Attach replaces this with CenterScreen when the owner is missing or hidden.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            string iconPath;
            Brush halo;
            Brush stroke;
            switch (kind)
            {
                case DialogKind.Success:
                    iconPath = Icons.Success;
                    halo = Theme.ConnectSoft;
                    stroke = Theme.ConnectText;
                    break;
                case DialogKind.Warning:
                    iconPath = Icons.Alert;
                    halo = Theme.WarnSoft;
                    stroke = Theme.Warn;
                    break;
                case DialogKind.Error:
                    iconPath = Icons.Error;
                    halo = Theme.DangerSoft;
                    stroke = Theme.DangerText;
                    break;
                // For Question, danger switches both the glyph and the colours to the danger set;
                // the other kinds ignore danger.
                case DialogKind.Question:
                    iconPath = danger ? Icons.Trash : Icons.Info;
                    halo = danger ? Theme.DangerSoft : Theme.AccentSoft;
                    stroke = danger ? Theme.DangerText : Theme.AccentText;
                    break;
                // Any kind not listed above falls back to the accent colours and glyph.
                default:
                    iconPath = Icons.Info;
                    halo = Theme.AccentSoft;
                    stroke = Theme.AccentText;
                    break;
            }

            var root = new StackPanel { Margin = new Thickness(30, 28, 30, 26) };

            var badge = new Border { Width = 58, Height = 58, CornerRadius = new CornerRadius(29), Background = halo, HorizontalAlignment = HorizontalAlignment.Center };
            var glyph = new Glyph(iconPath, 27, stroke);
            glyph.Weight = 2;
            badge.Child = glyph;
            root.Children.Add(badge);

            var heading = Theme.Title(title, 18);
            heading.Margin = new Thickness(0, 16, 0, 0);
            root.Children.Add(heading);

            var body = Theme.Body(message);
            body.Margin = new Thickness(0, 8, 0, 0);
            root.Children.Add(body);

            var actions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 24, 0, 0) };
            Button confirm;
            // A null cancelText selects single-button mode; Confirm always passes "Cancel" and
            // Show passes null.
            if (cancelText != null)
            {
                Button cancel = Theme.MakeButton(cancelText, null, ButtonKind.Ghost);
                // IsCancel lets Escape close through this button, leaving _confirmed false.
                cancel.IsCancel = true;
                cancel.MinWidth = 120;
                cancel.Margin = new Thickness(0, 0, 10, 0);
                cancel.Click += delegate { Close(); };
                actions.Children.Add(cancel);
                // With danger the confirm button reuses the danger badge's glyph and the Danger
                // style; otherwise it gets its own glyph and the Primary style.
                confirm = Theme.MakeButton(confirmText,
                    danger ? Icons.Trash : Icons.Check,
                    danger ? ButtonKind.Danger : ButtonKind.Primary);
            }
            else
            {
                confirm = Theme.MakeButton(confirmText, null, ButtonKind.Primary);
                // As the only button it is also the cancel button, so Escape and Enter both press
                // it and set _confirmed, which Show never reads.
                confirm.IsCancel = true;
            }
            confirm.IsDefault = true;
            confirm.MinWidth = 120;
            confirm.Click += delegate { _confirmed = true; Close(); };
            actions.Children.Add(confirm);
            root.Children.Add(actions);

            Content = root;
            Loaded += delegate
            {
                Theme.Pop(root);
                // Focus goes to the confirm button once loaded, so Enter and keyboard navigation
                // start there.
                confirm.Focus();
            };
        }

        /// <summary>Shows a message with a single OK button.</summary>
        public static void Show(Window owner, string title, string message, DialogKind kind)
        {
            var dialog = new Dialog(title, message, kind, "OK", null, false);
            Attach(dialog, owner);
            dialog.ShowDialog();
        }

        /// <summary>Shows a confirmation; returns true when confirmed.</summary>
        public static bool Confirm(Window owner, string title, string message, string confirmText, bool danger)
        {
            var dialog = new Dialog(title, message, DialogKind.Question, confirmText, "Cancel", danger);
            Attach(dialog, owner);
            dialog.ShowDialog();
            // Read after ShowDialog returns, when the window is already closed.
            return dialog._confirmed;
        }

        private static void Attach(Dialog dialog, Window owner)
        {
            // An owner that is hidden must not own the dialog, or the whole thing is invisible.
            if (owner != null && owner.IsVisible)
            {
                dialog.Owner = owner;
            }
            else
            {
                // Without a visible owner the dialog centres on screen and gets its own taskbar
                // entry so it can still be found.
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dialog.ShowInTaskbar = true;
            }
        }
    }
}
