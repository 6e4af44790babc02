/*
 * Plots interleaved left/right sample pairs as a Lissajous figure rotated 45° over a polar grid.
 * Each point is joined to the one before it and dimmed according to its position in the array. Dot
 * brushes and trail pens are built once per age bucket in static arrays, so Render only picks an
 * index for each sample. The true-peak readout is drawn last, over the figure, and no state is
 * kept between frames.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace StudioMaster.App.Controls;

/// <summary>
/// Lissajous vectorscope rendered with a phosphor look.
/// Each dot's position in the buffer sets its age bucket — older samples draw fainter.
/// </summary>
public sealed class VectorscopeControl : Control
{
    public static readonly StyledProperty<float[]?> SamplesProperty =
        AvaloniaProperty.Register<VectorscopeControl, float[]?>(nameof(Samples));

    public static readonly StyledProperty<int> SamplePointCountProperty =
        AvaloniaProperty.Register<VectorscopeControl, int>(nameof(SamplePointCount), 0);

    /// <summary>
    /// Render never reads this value. Changing it only invalidates the visual, which redraws the
    /// scope when the sample data changes without Samples receiving a new value.
    /// </summary>
    public static readonly StyledProperty<int> FrameTickProperty =
        AvaloniaProperty.Register<VectorscopeControl, int>(nameof(FrameTick), 0);

    public static readonly StyledProperty<double> LiveTruePeakDbProperty =
        AvaloniaProperty.Register<VectorscopeControl, double>(nameof(LiveTruePeakDb), -120d);

    private const int AgeBuckets = 16;

    // Theme — muted slate chrome + sky-cyan Lissajous trail
    private static readonly IBrush BgBrush = new SolidColorBrush(Color.Parse("#070B12"));
    private static readonly Pen FramePen   = new(new SolidColorBrush(Color.Parse("#1F2B40")), 1);
    private static readonly Pen GridPen    = new(new SolidColorBrush(Color.Parse("#1A2639")), 1);
    private static readonly Pen AxisPen    = new(new SolidColorBrush(Color.Parse("#283954")), 1);
    private static readonly IBrush LabelBrush = new SolidColorBrush(Color.Parse("#64748B"));
    private static readonly IBrush PeakOkBrush = new SolidColorBrush(Color.Parse("#34D399"));
    private static readonly IBrush PeakHotBrush = new SolidColorBrush(Color.Parse("#FB7185"));

    private static readonly Typeface MonoFont = new("Consolas, Segoe UI, sans-serif",
                                                    weight: FontWeight.SemiBold);

    private static readonly IBrush[] PhosphorDotBrushes = BuildDotBrushes();
    private static readonly Pen[] PhosphorTrailPens = BuildTrailPens();

    private static IBrush[] BuildDotBrushes()
    {
        var b = new IBrush[AgeBuckets];
        for (int i = 0; i < AgeBuckets; i++)
        {
            // Bucket 0 gives 1/16 × 215 ≈ 13, which the floor raises to 28; bucket 15 gives 215,
            // so the 225 ceiling is never reached.
            double a = Math.Clamp((i + 1) / (double)AgeBuckets * 215.0, 28, 225);
            b[i] = new SolidColorBrush(Color.FromArgb((byte)a, 0x38, 0xBD, 0xF8));
        }

        return b;
    }

    private static Pen[] BuildTrailPens()
    {
        var p = new Pen[AgeBuckets];
        for (int i = 0; i < AgeBuckets; i++)
        {
            // Secondary accent trail — minty phosphor edge under the bright dots.
            double a = Math.Clamp((i + 1) / (double)AgeBuckets * 112.0, 14, 112);
            // Uses the same ramp capped at 112 and floored at 14, so each trail stays dimmer than
            // the dots of its bucket.
            p[i] = new Pen(new SolidColorBrush(Color.FromArgb((byte)a, 0x10, 0xb9, 0x81)), 1);
        }

        return p;
    }

    public float[]? Samples
    {
        get => GetValue(SamplesProperty);
        set => SetValue(SamplesProperty, value);
    }

    /// <summary>
    /// Render uses the smaller of this count and half the array length, so a count larger than the
    /// data never reads past the array.
    /// </summary>
    public int SamplePointCount
    {
        get => GetValue(SamplePointCountProperty);
        set => SetValue(SamplePointCountProperty, value);
    }

    public int FrameTick
    {
        get => GetValue(FrameTickProperty);
        set => SetValue(FrameTickProperty, value);
    }

    public double LiveTruePeakDb
    {
        get => GetValue(LiveTruePeakDbProperty);
        set => SetValue(LiveTruePeakDbProperty, value);
    }

    static VectorscopeControl()
    {
        AffectsRender<VectorscopeControl>(SamplesProperty, SamplePointCountProperty,
                                           FrameTickProperty, LiveTruePeakDbProperty);
    }

    public override void Render(DrawingContext context)
    {
        double w = Bounds.Width, h = Bounds.Height;
        if (w < 30 || h < 30) return;

        context.DrawRectangle(BgBrush, FramePen, new Rect(0, 0, w, h), 6, 6);

        // Geometry: L on the upper-left axis, R on the upper-right axis (spin 45°).
        double cx = w * 0.5, cy = h * 0.54;
        double radius = Math.Min(w * 0.44, h * 0.42);

        context.DrawEllipse(null, GridPen, new Point(cx, cy), radius, radius);
        context.DrawEllipse(null, GridPen, new Point(cx, cy), radius * 0.55, radius * 0.55);
        context.DrawLine(AxisPen, new Point(cx, cy - radius), new Point(cx, cy + radius));
        context.DrawLine(AxisPen, new Point(cx - radius, cy), new Point(cx + radius, cy));

        // diagonal spokes (±45°)
        double sqrt2Half = radius * 0.7071;
        // Each spoke ends on the outer ring, since radius × 0.7071 on both axes is the 45° point.
        context.DrawLine(GridPen,
            new Point(cx - sqrt2Half, cy - sqrt2Half), new Point(cx + sqrt2Half, cy + sqrt2Half));
        context.DrawLine(GridPen,
            new Point(cx + sqrt2Half, cy - sqrt2Half), new Point(cx - sqrt2Half, cy + sqrt2Half));

        DrawTinyLabel(context, "L", cx - sqrt2Half - 7, cy - sqrt2Half - 7);
        DrawTinyLabel(context, "R", cx + sqrt2Half + 1, cy - sqrt2Half - 7);
        DrawTinyLabel(context, "M", cx - 3, cy - radius - 1);

        var samples = Samples;
        // A null array or a count below 2 skips the trace, but the grid and the peak readout still
        // draw.
        int pointCount = samples is null ? 0 : Math.Min(SamplePointCount, samples.Length / 2);

        if (samples is not null && pointCount > 1)
        {
            Point? previous = null;

            for (int i = 0; i < pointCount; i++)
            {
                float l = Math.Clamp(samples[i * 2],     -1f, 1f);
                float r = Math.Clamp(samples[i * 2 + 1], -1f, 1f);

                // Mono input (l = r = 0.5) gives u = 0 and v ≈ 0.71, straight up the M axis. Left
                // only (l = 1, r = 0) gives (-0.71, 0.71), on the upper-left spoke. Opposite
                // polarity gives v = 0, on the horizontal axis. Full-scale mono reaches v ≈ 1.41,
                // beyond the outer ring.
                double u = (r - l) * 0.70710678;   // M/S-equivalent coords, rotated 45°
                double v = (l + r) * 0.70710678;

                double px = cx + u * radius;
                double py = cy - v * radius;
                var pt = new Point(px, py);

                // Age: the oldest samples land in bucket 0 (faintest); the newest in bucket 15 (brightest).
                int age = Math.Clamp(i * AgeBuckets / pointCount, 0, AgeBuckets - 1);

                // With 100 points, index 50 falls in bucket 8 and index 99 in bucket 15. Each
                // segment takes the pen of its newer end.
                if (previous is not null)
                    context.DrawLine(PhosphorTrailPens[age], previous.Value, pt);

                // Points are drawn in array order, so newer dots and segments cover older ones.
                context.DrawEllipse(PhosphorDotBrushes[age], null, pt, 1.4, 1.4);

                previous = pt;
            }
        }

        // Live true-peak indicator (top-right overlay label)
        double peakDb = LiveTruePeakDb;
        // Values at or below -90 dB, including the -120 default, show a dash. Values above -1 dB
        // switch to the hot colour.
        string peakText = peakDb <= -90 ? "TP —" : $"TP {peakDb:0.0}";
        var peakBrush = peakDb > -1 ? PeakHotBrush : PeakOkBrush;

        var peakLabel = new FormattedText(peakText, CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, MonoFont, 8.5, peakBrush);
        context.DrawText(peakLabel, new Point(w - peakLabel.Width - 5, 3));
    }

    /// <summary>
    /// The given point is the text's top-left corner, which is why the L label is shifted 7 px left
    /// and up to clear the spoke.
    /// </summary>
    private static void DrawTinyLabel(DrawingContext ctx, string text, double x, double y)
    {
        var t = new FormattedText(text, CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, MonoFont, 8.0, LabelBrush);
        ctx.DrawText(t, new Point(x, y));
    }
}
