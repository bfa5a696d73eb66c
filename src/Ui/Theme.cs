/*
 * Lists button styles and the light or dark skin. The lock and VPN dialogs use only the Primary
 * and Ghost buttons, for OK and Cancel actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RdpManager.Ui
{
    public enum ButtonKind
    {
        
        Primary = 0,
        
        Connect = 1,
        
        ConnectSoft = 2,
        
        Danger = 3,
        
        DangerSoft = 4,
        
        Ghost = 5,
        
        Flat = 6,
    }
    
    public enum Skin
    {
        
        Light = 0,
        
        Dark = 1,
    }
    
    /// <summary>
    /// The palette, text styles, inputs, buttons, dialog chrome and animations shared by every
    /// dialog and control, all built in code. The skin is read once from UiState.Skin, the first
    /// time Theme is used; a missing or unknown value gives the light skin.
    /// </summary>
    public static class Theme {
        // Field initialisers run in order, so the skin is known before any colour is picked.
        static readonly bool Dark = ReadSkin() == Skin.Dark;

        static readonly Color TextColor = Pick(0x1A1D23, 0xECEEF2);
        static readonly Color SurfaceColor = Pick(0xFFFFFF, 0x1E2129);
        static readonly Color SurfaceAltColor = Pick(0xF1F3F7, 0x2A2E38);
        static readonly Color InputColor = Pick(0xFFFFFF, 0x171A21);
        static readonly Color LineColor = Pick(0xD5DAE3, 0x3A404C);
        static readonly Color AccentColor = Pick(0x2563EB, 0x4C8DFF);
        static readonly Color AccentSoftColor = Pick(0xE6EEFD, 0x22314F);
        static readonly Color ConnectColor = Pick(0x16A34A, 0x22A55A);
        static readonly Color ConnectSoftColor = Pick(0xE3F6EA, 0x1D3A2A);
        static readonly Color DangerColor = Pick(0xDC2626, 0xE5484D);
        static readonly Color DangerSoftColor = Pick(0xFDE8E8, 0x3F2226);

        static readonly Brush Surface = Solid(SurfaceColor);
        static readonly Brush Input = Solid(InputColor);
        static readonly Brush Line = Solid(LineColor);

        public static readonly Brush Text = Solid(TextColor);
        public static readonly Brush TextMuted = Solid(Pick(0x5F6675, 0xA0A7B4));
        public static readonly Brush SurfaceAlt = Solid(SurfaceAltColor);
        public static readonly Brush Accent = Solid(AccentColor);
        public static readonly Brush AccentSoft = Solid(AccentSoftColor);
        public static readonly Brush AccentText = Solid(Pick(0x1D4ED8, 0x8DB6FF));
        public static readonly Brush AccentGradient = Gradient(AccentColor, Pick(0x6366F1, 0x7C6CFF));
        public static readonly Brush ConnectSoft = Solid(ConnectSoftColor);
        public static readonly Brush ConnectText = Solid(Pick(0x15803D, 0x6BD69A));
        public static readonly Brush DangerSoft = Solid(DangerSoftColor);
        public static readonly Brush DangerText = Solid(Pick(0xB91C1C, 0xFF8F93));
        public static readonly Brush Warn = Solid(Pick(0xD97706, 0xF5A524));
        public static readonly Brush WarnSoft = Solid(Pick(0xFEF3C7, 0x3D3220));

        /// <summary>Falls back to Segoe UI where the variable font is not installed.</summary>
        public static readonly FontFamily Font = new FontFamily("Segoe UI Variable Text, Segoe UI");

        public static readonly IEasingFunction Ease = Frozen(new CubicEase { EasingMode = EasingMode.EaseOut });

        /// <summary>Avatar colours; AvatarColor picks one by name.</summary>
        static readonly Color[] AvatarPalette = {
            Rgb(0x2563EB), Rgb(0x7C3AED), Rgb(0xDB2777), Rgb(0xDC2626), Rgb(0xEA580C),
            Rgb(0xCA8A04), Rgb(0x16A34A), Rgb(0x0D9488), Rgb(0x0891B2), Rgb(0x4F46E5)
        };

        static Skin ReadSkin() {
            Skin skin;
            return Enum.TryParse(UiState.Skin, true, out skin) && Enum.IsDefined(typeof(Skin), skin) ? skin : Skin.Light;
        }

        static Color Rgb(int rgb) {
            return Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }

        static Color Pick(int light, int dark) {
            return Rgb(Dark ? dark : light);
        }

        /// <summary>Moves a colour the given share of the way to another, channel by channel.</summary>
        static Color Mix(Color from, Color to, double amount) {
            return Color.FromRgb(
                (byte)(from.R + (to.R - from.R) * amount),
                (byte)(from.G + (to.G - from.G) * amount),
                (byte)(from.B + (to.B - from.B) * amount));
        }

        static Brush Solid(Color color) {
            return Frozen(new SolidColorBrush(color));
        }

        static Brush Gradient(Color from, Color to) {
            return Frozen(new LinearGradientBrush(from, to, new Point(0, 0), new Point(1, 1)));
        }

        static T Frozen<T>(T freezable) where T : Freezable {
            freezable.Freeze();
            return freezable;
        }

        /// <summary>
        /// Fixed width, height sized to content, no taskbar entry; Dialog.Attach and UnlockWindow
        /// turn the taskbar entry on where they need it.
        /// </summary>
        public static void PrepareDialog(Window window, double width) {
            window.Width = width;
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowInTaskbar = false;
            window.Background = Surface;
            window.FontFamily = Font;
            window.Foreground = Text;
        }

        public static TextBlock Title(string text, double size) {
            return new TextBlock {
                Text = text, FontSize = size, FontWeight = FontWeights.SemiBold, Foreground = Text,
                TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center
            };
        }

        public static TextBlock Body(string text) {
            return new TextBlock {
                Text = text, FontSize = 13.5, Foreground = TextMuted, LineHeight = 20,
                TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap
            };
        }

        /// <summary>The bottom margin of 6 keeps the label close to the input below it.</summary>
        public static TextBlock Label(string text) {
            return new TextBlock {
                Text = text, FontSize = 12.5, FontWeight = FontWeights.SemiBold, Foreground = TextMuted,
                Margin = new Thickness(0, 0, 0, 6)
            };
        }

        /// <summary>The icon in a round soft-accent badge, then the title and the hint.</summary>
        public static UIElement DialogHeader(string iconPath, string title, string hint) {
            StackPanel header = new StackPanel();
            Border badge = new Border {
                Width = 56, Height = 56, CornerRadius = new CornerRadius(28), Background = AccentSoft,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = new Glyph(iconPath, 26, AccentText) { Weight = 2.0 }
            };
            header.Children.Add(badge);
            TextBlock heading = Title(title, 18);
            heading.Margin = new Thickness(0, 14, 0, 0);
            header.Children.Add(heading);
            TextBlock body = Body(hint);
            body.Margin = new Thickness(0, 6, 0, 0);
            header.Children.Add(body);
            return header;
        }

        /// <summary>The app's tile: a white monitor on an accent-gradient rounded square.</summary>
        public static UIElement LogoTile(double size) {
            return new Border {
                Width = size, Height = size, CornerRadius = new CornerRadius(size * 0.28),
                Background = AccentGradient, HorizontalAlignment = HorizontalAlignment.Center,
                Child = new Glyph(Icons.Monitor, size * 0.5, Brushes.White) { Weight = 2.0 }
            };
        }

        public static void StyleInput(Control input) {
            input.Height = 38;
            input.Padding = new Thickness(10, 0, 10, 0);
            input.VerticalContentAlignment = VerticalAlignment.Center;
            input.BorderThickness = new Thickness(1);
            input.BorderBrush = Line;
            input.Background = Input;
            input.Foreground = Text;
            input.FontFamily = Font;
            input.FontSize = 14;
            // Without this the caret stays black, which the dark skin would hide.
            PasswordBox password = input as PasswordBox;
            if (password != null) password.CaretBrush = Text;
        }

        /// <summary>
        /// A rounded button with an optional Glyph before the text. The glyph has no Stroke of its
        /// own, so it follows the button's Foreground. Hover and press move the ground colour
        /// toward the text colour: darker in the light skin, lighter in the dark one.
        /// </summary>
        public static Button MakeButton(string text, string iconPath, ButtonKind kind) {
            Color tint;
            Brush fore = Brushes.White;
            switch (kind) {
                case ButtonKind.Connect: tint = ConnectColor; break;
                case ButtonKind.ConnectSoft: tint = ConnectSoftColor; fore = ConnectText; break;
                case ButtonKind.Danger: tint = DangerColor; break;
                case ButtonKind.DangerSoft: tint = DangerSoftColor; fore = DangerText; break;
                case ButtonKind.Ghost:
                case ButtonKind.Flat: tint = SurfaceAltColor; fore = Text; break;
                default: tint = AccentColor; break;
            }
            // Ghost and Flat sit on a transparent ground and show the tint only on hover.
            bool clear = kind == ButtonKind.Ghost || kind == ButtonKind.Flat;

            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            if (iconPath != null) {
                content.Children.Add(new Glyph(iconPath, 16) { Weight = 2.0, Margin = new Thickness(0, 0, 8, 0) });
            }
            content.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });

            return new Button {
                Content = content, Height = 38, Padding = new Thickness(18, 0, 18, 0),
                FontFamily = Font, FontSize = 13.5, FontWeight = FontWeights.SemiBold,
                Foreground = fore, Cursor = Cursors.Hand,
                Background = clear ? Brushes.Transparent : Solid(tint),
                BorderBrush = kind == ButtonKind.Ghost ? Line : Brushes.Transparent,
                BorderThickness = new Thickness(kind == ButtonKind.Ghost ? 1 : 0),
                Template = Chrome(typeof(Button), null,
                    Solid(clear ? tint : Mix(tint, TextColor, 0.12)),
                    Solid(Mix(tint, TextColor, clear ? 0.08 : 0.24)))
            };
        }

        /// <summary>The Icons.Spinner arc, turning once every 900 ms for as long as it lives.</summary>
        public static FrameworkElement Spinner(double size, Brush brush) {
            RotateTransform turn = new RotateTransform(0);
            Glyph glyph = new Glyph(Icons.Spinner, size, brush) {
                Weight = 2.0, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = turn
            };
            DoubleAnimation spin = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromMilliseconds(900)));
            spin.RepeatBehavior = RepeatBehavior.Forever;
            turn.BeginAnimation(RotateTransform.AngleProperty, spin);
            return glyph;
        }

        /// <summary>
        /// GroupExpander's header: a rounded pill on a transparent ground, so the ToggleButton's
        /// own default background never shows, with a hover background.
        /// </summary>
        public static ControlTemplate GroupHeaderTemplate() {
            return Chrome(typeof(ToggleButton), Brushes.Transparent, SurfaceAlt, SurfaceAlt);
        }

        /// <summary>
        /// A rounded border around a content presenter. A null ground takes the button's own
        /// Background, BorderBrush, BorderThickness and Padding and centres the content; otherwise
        /// the pill has that ground and a fixed padding, and its content stretches.
        /// </summary>
        static ControlTemplate Chrome(Type type, Brush ground, Brush hover, Brush pressed) {
            ControlTemplate template = new ControlTemplate(type);
            FrameworkElementFactory chrome = new FrameworkElementFactory(typeof(Border));
            chrome.Name = "Chrome";
            chrome.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            if (ground == null) {
                chrome.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
                chrome.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
                chrome.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
                chrome.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
                presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            } else {
                chrome.SetValue(Border.BackgroundProperty, ground);
                chrome.SetValue(Border.PaddingProperty, new Thickness(6, 5, 8, 5));
            }
            presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            chrome.AppendChild(presenter);
            template.VisualTree = chrome;

            // Pressed is added last, so it wins over hover while both hold.
            Trigger over = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            over.Setters.Add(new Setter(Border.BackgroundProperty, hover, "Chrome"));
            template.Triggers.Add(over);
            Trigger down = new Trigger { Property = ButtonBase.IsPressedProperty, Value = true };
            down.Setters.Add(new Setter(Border.BackgroundProperty, pressed, "Chrome"));
            template.Triggers.Add(down);
            return template;
        }

        /// <summary>
        /// The same name always gives the same colour: the hash is computed here over the
        /// characters, since string.GetHashCode may differ between runs.
        /// </summary>
        public static Color AvatarColor(string name) {
            if (string.IsNullOrEmpty(name)) return AvatarPalette[0];
            int hash = 0;
            foreach (char c in name) hash = unchecked(hash * 31 + c);
            return AvatarPalette[(hash & 0x7FFFFFFF) % AvatarPalette.Length];
        }

        static DoubleAnimation Tween(double from, double to, int milliseconds) {
            return new DoubleAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(milliseconds))) { EasingFunction = Ease };
        }

        /// <summary>A short scale-and-fade entrance.</summary>
        public static void Pop(UIElement element) {
            ScaleTransform scale = new ScaleTransform(0.96, 0.96);
            element.RenderTransformOrigin = new Point(0.5, 0.5);
            element.RenderTransform = scale;
            DoubleAnimation grow = Tween(0.96, 1, 220);
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, grow);
            element.BeginAnimation(UIElement.OpacityProperty, Tween(0, 1, 220));
        }

        /// <summary>
        /// Fades in while sliding up 8 pixels, starting after delay milliseconds. Key frames hold
        /// the start values through the delay, where a plain BeginTime would show the element.
        /// </summary>
        public static void Rise(UIElement element, int delay) {
            TranslateTransform shift = new TranslateTransform(0, 8);
            element.RenderTransform = shift;
            shift.BeginAnimation(TranslateTransform.YProperty, Delayed(8, 0, 240, delay));
            element.BeginAnimation(UIElement.OpacityProperty, Delayed(0, 1, 240, delay));
        }

        static DoubleAnimationUsingKeyFrames Delayed(double from, double to, int milliseconds, int delay) {
            DoubleAnimationUsingKeyFrames frames = new DoubleAnimationUsingKeyFrames();
            frames.KeyFrames.Add(new DiscreteDoubleKeyFrame(from, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            frames.KeyFrames.Add(new DiscreteDoubleKeyFrame(from, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(delay))));
            frames.KeyFrames.Add(new EasingDoubleKeyFrame(to, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(delay + milliseconds)), Ease));
            return frames;
        }

        public static void FadeIn(UIElement element, int milliseconds) {
            element.BeginAnimation(UIElement.OpacityProperty, Tween(0, 1, milliseconds));
        }

        /// <summary>A brief horizontal shake for a rejected entry, settling back at 0.</summary>
        public static void Shake(UIElement element) {
            TranslateTransform shift = new TranslateTransform();
            element.RenderTransform = shift;
            DoubleAnimationUsingKeyFrames frames = new DoubleAnimationUsingKeyFrames();
            double[] offsets = { -8, 7, -5, 3, -1, 0 };
            for (int i = 0; i < offsets.Length; i++) {
                frames.KeyFrames.Add(new LinearDoubleKeyFrame(offsets[i], KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(55 * (i + 1)))));
            }
            shift.BeginAnimation(TranslateTransform.XProperty, frames);
        }
    }
}
