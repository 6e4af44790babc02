/*
 * Plots interleaved left/right sample pairs as a rotated stereo scatter inside a circular
 * graticule and prints a true-peak figure in the top-right corner. Callers supply Samples and cap
 * how many pairs are used with SamplePointCount. Brushes, pens and the two opacity ramps are
 * static, so all instances share them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace StudioMaster.App.Controls;

/// <summary>
/// Polar/vectorscope display: left = (L - R)/sqrt(2), up = Mid = (L+R)/sqrt(2).
/// A mono signal forms a vertical line; out-of-phase energy spreads horizontally.
/// Rendered as a fading phosphor-dot cloud (newest samples bright, older samples
/// fade) on a dark engineering-style faceplate, with compass labels and a
/// green / red true-peak readout in the corner.
/// </summary>
public sealed class VectorscopeControl : Control
{
    public static readonly StyledProperty<float[]?> SamplesProperty =
        AvaloniaProperty.Register<VectorscopeControl, float[]?>(nameof(Samples));

    public static readonly StyledProperty<int> SamplePointCountProperty =
        AvaloniaProperty.Register<VectorscopeControl, int>(nameof(SamplePointCount));

    /// <summary>
    /// FrameTick is read nowhere else. Its only effect is the redraw registered in the static
    /// constructor, which lets a caller repaint after rewriting the same Samples array, since
    /// setting an identical reference raises no change.
    /// </summary>
    public static readonly StyledProperty<int> FrameTickProperty =
        AvaloniaProperty.Register<VectorscopeControl, int>(nameof(FrameTick));

    /// <summary>
    /// The default of -120 is below the -90 cutoff in Render, so a fresh control shows the dash
    /// placeholder.
    /// </summary>
    public static readonly StyledProperty<double> LiveTruePeakDbProperty =
        AvaloniaProperty.Register<VectorscopeControl, double>(nameof(LiveTruePeakDb), -120d);

    public float[]? Samples
    {
        get => GetValue(SamplesProperty);
        set => SetValue(SamplesProperty, value);
    }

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

    // ── cached rendering resources ──────────────────────────────────

    private const int AgeBuckets = 16;
    private static readonly IBrush BgBrush = new SolidColorBrush(Color.Parse("#070B12"));
    private static readonly Pen FramePen = new(new SolidColorBrush(Color.Parse("#1F2B40")), 1);
    private static readonly Pen GridPen = new(new SolidColorBrush(Color.Parse("#1A2639")), 1);
    private static readonly Pen AxisPen = new(new SolidColorBrush(Color.Parse("#283954")), 1);
    private static readonly IBrush LabelBrush = new SolidColorBrush(Color.Parse("#64748B"));
    private static readonly IBrush PeakOkBrush = new SolidColorBrush(Color.Parse("#34D399"));
    private static readonly IBrush PeakHotBrush = new SolidColorBrush(Color.Parse("#FB7185"));
    private static readonly Typeface MonoFont = new("Consolas, Segoe UI, sans-serif", weight: FontWeight.SemiBold);
    /// <summary>
    /// Both ramps hold AgeBuckets opacity steps, with index 0 the faintest and the last index the
    /// most opaque.
    /// </summary>
    private static readonly IBrush[] PhosphorDotBrushes = BuildDotBrushes();
    private static readonly Pen[] PhosphorTrailPens = BuildTrailPens();

    static VectorscopeControl()
    {
        AffectsRender<VectorscopeControl>(
            SamplesProperty,
            SamplePointCountProperty,
            FrameTickProperty,
            LiveTruePeakDbProperty);
    }

    private static IBrush[] BuildDotBrushes()
    {
        var brushes = new IBrush[AgeBuckets];
        for (var i = 0; i < AgeBuckets; i++)
        {
            // Alpha rises linearly with the bucket: bucket 0 computes 13.4 and is raised to the
            // floor of 28, and bucket 15 reaches 215, so the 225 ceiling is never hit with 16
            // buckets.
            var alpha = (byte)Math.Clamp((i + 1) / (double)AgeBuckets * 215d, 28d, 225d);
            brushes[i] = new SolidColorBrush(Color.FromArgb(alpha, 56, 189, 248));
        }

        return brushes;
    }

    private static Pen[] BuildTrailPens()
    {
        var pens = new Pen[AgeBuckets];
        for (var i = 0; i < AgeBuckets; i++)
        {
            // Chords use about half the dot opacity: bucket 0 computes 7 and is raised to 14,
            // while bucket 15 reaches 112.
            var alpha = (byte)Math.Clamp((i + 1) / (double)AgeBuckets * 112d, 14d, 112d);
            pens[i] = new Pen(new SolidColorBrush(Color.FromArgb(alpha, 16, 185, 129)));
        }

        return pens;
    }

    // ── rendering ───────────────────────────────────────────────────

    public override void Render(DrawingContext context)
    {
        var width = Bounds.Width;
        var height = Bounds.Height;
        // Below 30 pixels in either direction nothing is drawn, not even the background.
        if (width < 30 || height < 30)
        {
            return;
        }

        var frame = new Rect(0, 0, width, height);
        context.DrawRectangle(BgBrush, FramePen, frame, 6, 6);

        var cx = width * 0.5;
        // The centre sits a little below the middle and the radius uses at most 42% of the height,
        // which leaves the top strip for the readout. At 200×150 the radius is min(88, 63) = 63.
        var cy = height * 0.54;
        var radius = Math.Min(width * 0.44, height * 0.42);

        context.DrawEllipse(null, GridPen, new Point(cx, cy), radius, radius);
        context.DrawEllipse(null, GridPen, new Point(cx, cy), radius * 0.55, radius * 0.55);
        context.DrawLine(AxisPen, new Point(cx, cy - radius), new Point(cx, cy + radius));
        context.DrawLine(AxisPen, new Point(cx - radius, cy), new Point(cx + radius, cy));

        // Diagonals (at ±45°): L at upper-left, R at upper-right in screen space.
        var diagGap = radius * 0.7071;
        // diagGap is radius·cos45°, so both diagonals end on the outer circle.
        context.DrawLine(GridPen, new Point(cx - diagGap, cy - diagGap), new Point(cx + diagGap, cy + diagGap));
        context.DrawLine(GridPen, new Point(cx + diagGap, cy - diagGap), new Point(cx - diagGap, cy + diagGap));

        DrawTinyLabel(context, "L", cx - diagGap - 7, cy - diagGap - 7);
        DrawTinyLabel(context, "R", cx + diagGap + 1, cy - diagGap - 7);
        DrawTinyLabel(context, "M", cx - 3, cy - radius - 1);

        // Phosphor points: newest bright, older fading, connected by succeeding chords.
        var samples = Samples;
        // Samples holds L,R pairs, so only half its length counts and a trailing odd value is
        // ignored. At least two pairs are needed before anything is plotted.
        var sampleCount = Math.Min(SamplePointCount, samples is null ? 0 : samples.Length / 2);
        if (samples is not null && sampleCount > 1)
        {
            Point? previous = null;
            for (var i = 0; i < sampleCount; i++)
            {
                var left = Math.Clamp(samples[(i * 2)], -1f, 1f);
                var right = Math.Clamp(samples[(i * 2) + 1], -1f, 1f);
                // The horizontal offset is (R − L)/√2 and the vertical is (L + R)/√2, so identical
                // channels fall on the vertical axis. L=1, R=0 maps to (−0.707, 0.707), on the
                // upper-left diagonal beside the L label.
                var vx = (right - left) * 0.70710678;
                var vy = (left + right) * 0.70710678;
                var screenX = cx + (vx * radius);
                var screenY = cy - (vy * radius);
                var here = new Point(screenX, screenY);

                // The bucket is the pair's position scaled to 0–15, so later pairs in the array
                // draw brighter. With 100 pairs, i=99 gives 1584/100 = 15 and i=0 gives 0. Each
                // chord takes the bucket of its later end point.
                var bucket = Math.Clamp(i * AgeBuckets / sampleCount, 0, AgeBuckets - 1);
                if (previous is Point p0)
                {
                    context.DrawLine(PhosphorTrailPens[bucket], p0, here);
                }

                context.DrawEllipse(PhosphorDotBrushes[bucket], null, here, 1.4, 1.4);
                previous = here;
            }
        }

        // Peak readout (green up to -1 dBTP, hot above)
        var peak = LiveTruePeakDb;
        // At or below -90 the number becomes a dash. Otherwise it is printed with one decimal in
        // invariant culture.
        var amt = peak <= -90d ? "TP —" : $"TP {peak:0.0}";
        // Exactly -1.0 keeps the OK brush; only values strictly above it switch.
        var chipBrush = peak > -1d ? PeakHotBrush : PeakOkBrush;
        var ft = new FormattedText(amt, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, MonoFont, 8.5, chipBrush);
        // The text is measured first so that it can be right-aligned with a 5-pixel margin.
        context.DrawText(ft, new Point(width - ft.Width - 5, 3));
    }

    /// <summary>
    /// x and y are the top-left of the text, and each call builds a fresh layout.
    /// </summary>
    private static void DrawTinyLabel(DrawingContext ctx, string text, double x, double y)
    {
        var ft = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, MonoFont, 8, LabelBrush);
        ctx.DrawText(ft, new Point(x, y));
    }
}
