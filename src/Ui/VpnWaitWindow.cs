/*
 * Shows a countdown dialog while the VPN connects and the user types an MFA token into the
 * FortiClient window. A DispatcherTimer polls FortiClientVpn.IsTunnelUp against a fixed 180-second
 * deadline. The dialog closes with true when the tunnel is up, or with false on timeout or cancel;
 * TimedOut tells those two apart. The window is made non-activating and FortiClient's window is
 * brought forward, so keystrokes go to the token field and not here.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using RdpManager.Services;

namespace RdpManager.Ui
{
    public class VpnWaitWindow : Window
    {
        
        /// <summary>
        /// 180 seconds is both the total wait and the full width of the progress bar.
        /// </summary>
        private const int WaitSeconds = 180;
        
        /// <summary>
        /// The timer ticks every 400 ms, so the status text refreshes well within each second.
        /// </summary>
        private readonly DispatcherTimer _timer;
        
        /// <summary>
        /// The deadline is fixed in the constructor, so time before the window loads already counts
        /// against the 180 seconds.
        /// </summary>
        private readonly DateTime _deadline;
        
        private TextBlock _status;
        
        private Border _progress;
        
        private Border _track;
        
        /// <summary>
        /// PreviewOnly shows the layout with the countdown frozen. It does no polling, no focus
        /// change and no style change.
        /// </summary>
        internal bool PreviewOnly;
        
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        
        /// <summary>
        /// Both timeout and Cancel close with DialogResult false. Only timeout sets this to true.
        /// </summary>
        public bool TimedOut { get; private set; }
        
        public VpnWaitWindow()
        {
            this.Title = "FortiClient VPN";
            Theme.PrepareDialog(this, 560);
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowActivated false, together with MakeNoActivate, keeps this dialog from taking
            // focus away from the FortiClient window where the token is typed.
            this.ShowActivated = false;
            this._deadline = DateTime.UtcNow.AddSeconds(WaitSeconds);
            this._timer = new DispatcherTimer();
            this._timer.Interval = TimeSpan.FromMilliseconds(400);
            this._timer.Tick += delegate
            {
                this.Tick();
            };
            this.Content = this.Build();
            this.Loaded += delegate
            {
                if (this.PreviewOnly)
                {
                    this.ShowRemaining();
                    return;
                }
                // The style is changed before FortiClient is focused, and Tick runs once at once
                // so the status shows without waiting for the first 400 ms interval.
                this.MakeNoActivate();
                FortiClientVpn.FocusGui();
                this._timer.Start();
                this.Tick();
            };
            this.ContentRendered += delegate
            {
                if (!this.PreviewOnly)
                {
                    // FortiClient is focused a second time once this window's content has
                    // rendered.
                    FortiClientVpn.FocusGui();
                }
            };
            this.Closed += delegate
            {
                // Stopping on Closed covers every way out, including closing the window from its
                // frame.
                this._timer.Stop();
            };
        }
        
        private UIElement Build()
        {
            StackPanel root = new StackPanel();
            root.Margin = new Thickness(34, 28, 34, 26);
            root.Children.Add(Theme.DialogHeader(Icons.Shield, "Enter your MFA token", "FortiClient has the password and is connecting. Type the MFA token there. Remote Desktop starts when the VPN is up."));
            StackPanel statusRow = new StackPanel();
            statusRow.Orientation = Orientation.Horizontal;
            statusRow.HorizontalAlignment = HorizontalAlignment.Center;
            statusRow.Margin = new Thickness(0, 22, 0, 0);
            FrameworkElement spinner = Theme.Spinner(16, Theme.Accent);
            spinner.Margin = new Thickness(0, 0, 9, 0);
            statusRow.Children.Add(spinner);
            this._status = new TextBlock();
            this._status.Foreground = Theme.AccentText;
            this._status.FontSize = 13.5;
            this._status.FontWeight = FontWeights.SemiBold;
            this._status.VerticalAlignment = VerticalAlignment.Center;
            statusRow.Children.Add(this._status);
            root.Children.Add(statusRow);
            this._track = new Border();
            this._track.Height = 6;
            this._track.CornerRadius = new CornerRadius(3);
            this._track.Background = Theme.SurfaceAlt;
            this._track.Margin = new Thickness(0, 12, 0, 0);
            this._track.MaxWidth = 360;
            this._progress = new Border();
            this._progress.CornerRadius = new CornerRadius(3);
            this._progress.Background = Theme.AccentGradient;
            this._progress.HorizontalAlignment = HorizontalAlignment.Left;
            this._track.Child = this._progress;
            // ActualWidth is zero until layout runs, so the bar is sized again whenever the
            // track's width becomes known or changes.
            this._track.SizeChanged += delegate
            {
                this.ShowRemaining();
            };
            root.Children.Add(this._track);
            Button cancel = Theme.MakeButton("Cancel", null, ButtonKind.Ghost);
            cancel.IsCancel = true;
            cancel.MinWidth = 130;
            cancel.HorizontalAlignment = HorizontalAlignment.Center;
            cancel.Margin = new Thickness(0, 22, 0, 0);
            cancel.Click += delegate
            {
                this._timer.Stop();
                this.DialogResult = false;
            };
            root.Children.Add(cancel);
            this.Loaded += delegate
            {
                Theme.Pop(root);
            };
            return root;
        }
        
        /// <summary>
        /// The tunnel check comes before the deadline check, so a tunnel found up on the last tick
        /// still counts as success.
        /// </summary>
        private void Tick()
        {
            if (FortiClientVpn.IsTunnelUp())
            {
                this._timer.Stop();
                this.DialogResult = true;
                return;
            }
            if (DateTime.UtcNow >= this._deadline)
            {
                this.TimedOut = true;
                this._timer.Stop();
                this.DialogResult = false;
                return;
            }
            this.ShowRemaining();
        }
        
        private void ShowRemaining()
        {
            // Example: with 45.7 s left and a 360 px track, the text reads "45s left" because the
            // cast truncates. The bar is 360 × 45.7 / 180 ≈ 91 px wide. Once the deadline passes,
            // both clamp at 0.
            double left = Math.Max(0, (this._deadline - DateTime.UtcNow).TotalSeconds);
            this._status.Text = "Waiting for VPN… " + (int)left + "s left";
            // Before layout the width is 0, so the bar is left unsized rather than set to 0 width.
            if (this._track.ActualWidth > 0)
            {
                this._progress.Width = Math.Max(0, this._track.ActualWidth * left / WaitSeconds);
            }
        }
        
        /// <summary>
        /// Index -20 selects the window's extended style. The new flag is ORed into the current
        /// value, so existing style bits are kept.
        /// </summary>
        private void MakeNoActivate()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            const int WS_EX_NOACTIVATE = 0x08000000;
            int ex = GetWindowLong(helper.Handle, -20);
            SetWindowLong(helper.Handle, -20, ex | WS_EX_NOACTIVATE);
        }
    }
}
