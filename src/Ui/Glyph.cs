/*
 * Draws one path string from Icons as an unfilled outline in a square Size units wide, scaled from
 * the 24-unit grid the paths use. Data, Stroke and Weight only re-render. Size also re-measures,
 * because MeasureOverride reports a square of Size by Size. The brush is Stroke when set;
 * otherwise the inherited TextElement.Foreground is used, so the glyph follows the text colour of
 * its host.
 */
namespace RdpManager.Ui {
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

/// <summary>
/// Draws one named Icons path scaled to fit, stroked with round joins and caps.
/// Stands alone outside any button template so every control draws the same icon
/// the same way.
/// </summary>
public class Glyph : FrameworkElement
{
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(string), typeof(Glyph),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Default 16. MeasureOverride returns exactly this and ignores the space offered.
    /// </summary>
    public static readonly DependencyProperty SizeProperty =
        DependencyProperty.Register("Size", typeof(double), typeof(Glyph),
            new FrameworkPropertyMetadata(16.0, FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty StrokeProperty =
        DependencyProperty.Register("Stroke", typeof(Brush), typeof(Glyph),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty WeightProperty =
        DependencyProperty.Register("Weight", typeof(double), typeof(Glyph),
            new FrameworkPropertyMetadata(1.7, FrameworkPropertyMetadataOptions.AffectsRender));

    public Glyph() {
        // Clicks pass through to the control hosting the glyph.
        IsHitTestVisible = false;
        VerticalAlignment = VerticalAlignment.Center;
        HorizontalAlignment = HorizontalAlignment.Center;
    }

    public Glyph(string data, double size) : this() {
        Data = data;
        Size = size;
    }

    public Glyph(string data, double size, Brush stroke) : this(data, size) {
        Stroke = stroke;
    }

    public string Data {
        get { return (string)GetValue(DataProperty); }
        set { SetValue(DataProperty, value); }
    }

    public double Size {
        get { return (double)GetValue(SizeProperty); }
        set { SetValue(SizeProperty, value); }
    }

    public Brush Stroke {
        get { return (Brush)GetValue(StrokeProperty); }
        set { SetValue(StrokeProperty, value); }
    }

    /// <summary>Drawn stroke width, the same whatever the Size.</summary>
    public double Weight {
        get { return (double)GetValue(WeightProperty); }
        set { SetValue(WeightProperty, value); }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
        base.OnPropertyChanged(e);
        // Foreground is not registered with AffectsRender on this class, so an inherited colour
        // change has to request a redraw by hand.
        if (e.Property == TextElement.ForegroundProperty) InvalidateVisual();
    }

    protected override Size MeasureOverride(Size availableSize) {
        double size = Size;
        return new Size(size, size);
    }

    protected override void OnRender(DrawingContext dc) {
        Geometry geometry = Icons.Get(Data);
        double size = Size;
        if (geometry == null || size <= 0) return;

        // With neither Stroke nor an inherited foreground there is nothing to draw with, and
        // rendering stops.
        Brush brush = Stroke ?? (Brush)GetValue(TextElement.ForegroundProperty);
        if (brush == null) return;

        // Icon paths are authored for a 24px box; fold the scale into the pen so
        // the stroke ends up the same width however big the glyph is drawn.
        double scale = size / 24.0;
        // Example: the header chevron has Size 14 and Weight 2. Scale is 0.583, so the pen is 3.43
        // icon units wide, and the transform shrinks it back to 2.
        Pen pen = new Pen(brush, Weight / scale) {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };

        dc.PushTransform(new ScaleTransform(scale, scale));
        // A null brush leaves shapes unfilled, so closed paths such as rings draw as outlines.
        dc.DrawGeometry(null, pen, geometry);
        dc.Pop();
    }
}
}
