/*
 * Draws a rounded square avatar for a connection: a gradient badge with the name's first letter,
 * replaced by a downloaded web image when IconUrl yields one. A change to either dependency
 * property, and the Loaded event, runs Refresh, which always resets to the letter badge first and
 * then shows a cached image or starts an HTTP or HTTPS download. Download results are handled on
 * the control's dispatcher, where a token check drops stale results and decoded bitmaps are frozen
 * and stored in a static cache shared by all instances. SizeChanged rescales the corner radius and
 * letter size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brushes = System.Windows.Media.Brushes;

namespace RdpManager.Ui
{
    /// <summary>A connection's avatar mark: the downloaded icon, with the lettered gradient avatar as a fallback.</summary>
    public class ConnectionIcon : Grid
    {
        /// <summary>
        /// Both properties share OnChanged, so setting either one reruns the whole Refresh.
        /// </summary>
        public static readonly DependencyProperty IconUrlProperty = DependencyProperty.Register("IconUrl", typeof(string), typeof(ConnectionIcon),
            new PropertyMetadata(null, OnChanged));
        public static readonly DependencyProperty ConnectionNameProperty = DependencyProperty.Register("ConnectionName", typeof(string), typeof(ConnectionIcon),
            new PropertyMetadata(null, OnChanged));

        // Process-wide cache of downloaded sources, keyed by URL.
        private static readonly Dictionary<string, ImageSource> Cache = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        private readonly Border _fallback;
        private readonly TextBlock _letter;
        private readonly Image _image;
        /// <summary>
        /// Counts refreshes; each download keeps the value it began with and is ignored unless
        /// that is still the latest when it finishes.
        /// </summary>
        private int _loadToken;

        public ConnectionIcon()
        {
            Width = 36;
            Height = 36;
            ClipToBounds = true;

            _fallback = new Border();
            _letter = new TextBlock();
            _letter.Foreground = Brushes.White;
            _letter.FontFamily = Theme.Font;
            _letter.FontWeight = FontWeights.SemiBold;
            _letter.FontSize = 14;
            _letter.HorizontalAlignment = HorizontalAlignment.Center;
            _letter.VerticalAlignment = VerticalAlignment.Center;
            _fallback.Child = _letter;

            _image = new Image();
            _image.Stretch = Stretch.UniformToFill;
            _image.Visibility = Visibility.Collapsed;
            RenderOptions.SetBitmapScalingMode(_image, BitmapScalingMode.HighQuality);

            Children.Add(_fallback);
            // The image is added last so it draws over the badge.
            Children.Add(_image);
            SizeChanged += delegate { UpdateClip(); };
            Loaded += delegate { Refresh(); };
        }

        public string IconUrl
        {
            get { return (string)GetValue(IconUrlProperty); }
            set { SetValue(IconUrlProperty, value); }
        }

        public string ConnectionName
        {
            get { return (string)GetValue(ConnectionNameProperty); }
            set { SetValue(ConnectionNameProperty, value); }
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConnectionIcon)d).Refresh();
        }

        /// <summary>Rounds the corners proportionally to the control's size.</summary>
        private void UpdateClip()
        {
            // Before the first layout pass ActualWidth is 0, so the fixed 36-pixel Width stands
            // in.
            double w = ActualWidth > 0 ? ActualWidth : Width;
            double h = ActualHeight > 0 ? ActualHeight : Height;
            if (w <= 0 || h <= 0) return;
            // Radius is 30% of the shorter side and the letter 40% of it, at least 11; for 36 by
            // 36 that is a radius of round(10.8) = 11 and a font size of 14.4, which replaces the
            // 14 set in the constructor.
            double r = Math.Round(Math.Min(w, h) * 0.3);
            Clip = new RectangleGeometry(new Rect(0, 0, w, h), r, r);
            _letter.FontSize = Math.Max(11, Math.Min(w, h) * 0.4);
        }

        private void Refresh()
        {
            string name = ConnectionName;
            // Null or blank names show "?"; otherwise leading spaces are trimmed first, so "
            // web01" shows "W".
            _letter.Text = string.IsNullOrWhiteSpace(name) ? "?" : name.Trim().Substring(0, 1).ToUpperInvariant();
            // The colour comes from the name as given, untrimmed and possibly null.
            _fallback.Background = AvatarBrush(Theme.AvatarColor(name));
            _fallback.Visibility = Visibility.Visible;
            _image.Visibility = Visibility.Collapsed;
            // Clearing the source here means a skipped or failed download leaves the badge, not an
            // earlier picture.
            _image.Source = null;
            // Every refresh moves the token forward, so no earlier download can show over it.
            int token = ++_loadToken;

            string url = IconUrl == null ? "" : IconUrl.Trim();
            if (url.Length == 0) return;

            ImageSource cached;
            // Only successful decodes are ever stored, so failed URLs are fetched again on the
            // next Refresh; a cache hit shows without the fade.
            if (Cache.TryGetValue(url, out cached) && cached != null)
            {
                ShowImage(cached, false);
                return;
            }

            // Only plain web URLs are ever fetched; anything else simply keeps the lettered avatar.
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) return;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return;

            var client = new WebClient();
            client.Headers[HttpRequestHeader.UserAgent] = "DragonRemoteDesktop/1.0";
            client.DownloadDataCompleted += delegate(object sender, DownloadDataCompletedEventArgs e)
            {
                ((WebClient)sender).Dispose();
                // Cancelled, failed or empty downloads leave the badge in place.
                if (e.Cancelled || e.Error != null || e.Result == null) return;
                // UI and cache work is posted to the control's dispatcher, so the cache dictionary
                // is only touched on that thread.
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    // A later refresh supersedes in-flight downloads.
                    if (token != _loadToken) return;
                    try
                    {
                        var bitmap = new BitmapImage();
                        using (var stream = new MemoryStream(e.Result))
                        {
                            bitmap.BeginInit();
                            bitmap.StreamSource = stream;
                            // OnLoad decodes everything during EndInit, which is why the stream
                            // can be disposed right after.
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            // With only the width set, decoding at 128 pixels keeps the aspect
                            // ratio and limits memory per icon.
                            bitmap.DecodePixelWidth = 128;
                            bitmap.EndInit();
                        }
                        // Freezing lets one bitmap be shared by every instance that reads it from
                        // the cache.
                        bitmap.Freeze();
                        Cache[url] = bitmap;
                        ShowImage(bitmap, true);
                    }
                    catch
                    {
                        // Corrupt or non-image payload — the lettered avatar stays.
                    }
                }));
            };
            try
            {
                client.DownloadDataAsync(uri);
            }
            catch
            {
                // If the download cannot start, the client is disposed here.
                client.Dispose();
            }
        }

        /// <summary>A subtle lift from the avatar color.</summary>
        private static Brush AvatarBrush(Color color)
        {
            // Moves each channel 34% of the way to white, truncating; a channel of 100 becomes 100
            // + 155 × 0.34 = 152.7, stored as 152.
            var start = Color.FromRgb(
                (byte)(color.R + (255 - color.R) * 0.34),
                (byte)(color.G + (255 - color.G) * 0.34),
                (byte)(color.B + (255 - color.B) * 0.34));
            // Runs from the lighter tint at the top-left to the original colour at the
            // bottom-right.
            var brush = new LinearGradientBrush(start, color, new Point(0, 0), new Point(1, 1));
            brush.Freeze();
            return brush;
        }

        private void ShowImage(ImageSource source, bool fade)
        {
            _image.Source = source;
            _image.Visibility = Visibility.Visible;
            _fallback.Visibility = Visibility.Collapsed;
            // Only freshly downloaded images fade in over 260 ms; cached ones appear at once.
            if (fade) Theme.FadeIn(_image, 260);
        }
    }
}
