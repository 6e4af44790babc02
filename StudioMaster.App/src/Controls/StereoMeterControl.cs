/*
 * Draws left and right peak bars, a dB scale beside them and a correlation bar along the bottom.
 * Everything is recomputed in Render from four styled properties, and nothing is kept between
 * frames. The bars and the scale both place dB values through DbToNorm, so any change to that
 * curve moves the fills and the labels together. The brushes, pens, typefaces and gradient are
 * static and shared by every instance.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Rendering.SceneGraph;

namespace StudioMaster.App.Controls;

/// <summary>
/// Vertical dBFS bars for L / R plus a horizontal mono-compatibility bar (correlation).
/// Green→amber→red bars for L/R, red / amber / green fill for the phase row.
/// </summary>
public sealed class StereoMeterControl : Control
{
    public static readonly StyledProperty<double> PeakLeftDbProperty =
        AvaloniaProperty.Register<StereoMeterControl, double>(nameof(PeakLeftDb), -60d);

    public static readonly StyledProperty<double> PeakRightDbProperty =
        AvaloniaProperty.Register<StereoMeterControl, double>(nameof(PeakRightDb), -60d);

    /// <summary>
    /// Expected to lie in -1..1, but Render clamps anything outside that range. The default of 1
    /// draws a full green bar to the right.
    /// </summary>
    public static readonly StyledProperty<double> CorrelationProperty =
        AvaloniaProperty.Register<StereoMeterControl, double>(nameof(Correlation), 1d);

    public static readonly StyledProperty<string> PhaseLabelProperty =
        AvaloniaProperty.Register<StereoMeterControl, string>(nameof(PhaseLabel), "PHASE");

    private static readonly IBrush BgBrush = new SolidColorBrush(Color.Parse("#0B0F17"));
    private static readonly Pen BorderPen = new(new SolidColorBrush(Color.Parse("#232C3D")), 1);
    private static readonly Pen CenterPen = new(new SolidColorBrush(Color.Parse("#334155")), 1);
    private static readonly IBrush TickBrush = new SolidColorBrush(Color.Parse("#64748B"));
    private static readonly IBrush ChannelLabelBrush = new SolidColorBrush(Color.Parse("#94A3B8"));
    private static readonly IBrush PhaseTextBrush = new SolidColorBrush(Color.Parse("#F8FAFC"));
    private static readonly IBrush CorrBadBrush = new SolidColorBrush(Color.Parse("#F43F5E"));
    private static readonly IBrush CorrWarnBrush = new SolidColorBrush(Color.Parse("#F59E0B"));
    private static readonly IBrush CorrGoodBrush = new SolidColorBrush(Color.Parse("#10B981"));

    private static readonly Typeface InterRegular = new("Inter");
    private static readonly Typeface InterSemiBold = new("Inter", weight: FontWeight.SemiBold);

    /// <summary>green → amber → red vertical bar gradient (shared by left & right bars)</summary>
    private static readonly LinearGradientBrush MeterGrad = new()
    {
        StartPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
        EndPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
        GradientStops =
        {
            new GradientStop(Color.Parse("#10B981"), 0.0),   // green
            new GradientStop(Color.Parse("#22C55E"), 0.55),  // green
            new GradientStop(Color.Parse("#F59E0B"), 0.80),  // amber
            new GradientStop(Color.Parse("#F43F5E"), 0.94),  // red
        },
    };

    /// <summary>dB values worth labelling on the scale (relative to 0 dBFS full scale).</summary>
    private static readonly double[] ScaleTicks = { 0, -3, -6, -12, -24, -48 };

    public double PeakLeftDb
    {
        get => GetValue(PeakLeftDbProperty);
        set => SetValue(PeakLeftDbProperty, value);
    }

    public double PeakRightDb
    {
        get => GetValue(PeakRightDbProperty);
        set => SetValue(PeakRightDbProperty, value);
    }

    public double Correlation
    {
        get => GetValue(CorrelationProperty);
        set => SetValue(CorrelationProperty, value);
    }

    public string PhaseLabel
    {
        get => GetValue(PhaseLabelProperty);
        set => SetValue(PhaseLabelProperty, value);
    }

    static StereoMeterControl()
    {
        // A change to any of these properties invalidates the visual so Render runs again; a new
        // property read by Render must be listed here or changes to it won't redraw.
        AffectsRender<StereoMeterControl>(
            PeakLeftDbProperty, PeakRightDbProperty, CorrelationProperty, PhaseLabelProperty);
    }

    public override void Render(DrawingContext context)
    {
        double w = Bounds.Width, h = Bounds.Height;
        if (w < 40 || h < 60) return;

        double corrH = 26;
        // The bottom 34 px hold the 26 px correlation row and an 8 px gap. At h = 60 this leaves
        // 26 px, so nothing draws until h reaches 64.
        double vizH = h - corrH - 8;
        if (vizH < 30) return;

        // ---------- two vertical meters ----------
        double barW = Math.Min(24, (w - 42) * 0.5);
        // Bars are capped at 24 px wide, and about 42 px of width is kept for margins, the gap and
        // the scale; for example, w = 60 gives bars of (60 - 42) / 2 = 9 px.
        double leftX = 4;
        double rightX = leftX + barW + 6;

        DrawVerticalMeter(context, new Rect(leftX, 0, barW, vizH), PeakLeftDb, "L");
        DrawVerticalMeter(context, new Rect(rightX, 0, barW, vizH), PeakRightDb, "R");

        // dBFS scale to the right of the meters
        double scaleX = rightX + barW + 6;
        // The scale spans the bar height minus the 16 px label footer, minus a further 10 px. It
        // follows the same curve as the fills, but over a slightly shorter span.
        double drawable = vizH - 16;
        double lastY = -100;
        foreach (double db in ScaleTicks)
        {
            double y = (1 - DbToNorm(db)) * (drawable - 10);
            // ScaleTicks runs from 0 downward, so y only grows, and the -100 start always admits
            // the 0 dB tick. With vizH = 100 the span is 74 px: 0 dB lands at 0, -3 at about 8
            // (skipped), -6 at 15, -12 at 29, -24 at 50 and -48 at 72.
            if (y - lastY < 13) continue;     // collision guard when the pane is short
            lastY = y;

            var tick = new FormattedText($"{db:0}", System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, InterRegular, 9.5, TickBrush);
            context.DrawText(tick, new Point(scaleX, y));
        }

        // ---------- correlation bar ----------
        var corrRect = new Rect(0, vizH + 8, w, corrH);
        context.DrawRectangle(BgBrush, BorderPen, corrRect, 5, 5);

        double corr = Math.Clamp(Correlation, -1, 1);
        double centre = corrRect.X + corrRect.Width * 0.5;
        // Maps -1 to the left edge, 0 to the centre and +1 to the right edge; in a 100 px row,
        // +0.5 lands at 75.
        double markerX = corrRect.X + (corr * 0.5 + 0.5) * corrRect.Width;

        // centre zero-line
        context.DrawLine(CenterPen, new Point(centre, corrRect.Y + 3), new Point(centre, corrRect.Bottom - 3));

        var corrBrush = corr < 0 ? CorrBadBrush : corr < 0.3 ? CorrWarnBrush : CorrGoodBrush;
        // The bar always grows from the centre toward the marker. Its 3 px minimum keeps a sliver
        // visible at exactly 0, which is drawn amber.
        double barX = Math.Min(centre, markerX);
        double barLen = Math.Max(3, Math.Abs(markerX - centre));

        context.DrawRectangle(corrBrush, null,
            new Rect(barX, corrRect.Y + 5, barLen, corrRect.Height - 10), 2.5, 2.5);

        // overlaid numeric label
        string phase = string.IsNullOrWhiteSpace(PhaseLabel) ? "PHASE" : PhaseLabel;
        // The format gives positive values a plus sign and prints zero unsigned, e.g. "PHASE
        // +0.42" or "PHASE 0.00".
        var label = new FormattedText($"{phase} {corr:+0.00;-0.00;0.00}",
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, InterSemiBold, 9.5, PhaseTextBrush);
        context.DrawText(label, new Point(centre - label.Width * 0.5, corrRect.Y + 6.5));
    }

    private static void DrawVerticalMeter(DrawingContext ctx, Rect rect, double db, string label)
    {
        // label sits under each bar — reserve a footer band
        var bounds = new Rect(rect.X, rect.Y, rect.Width, rect.Height - 16);

        ctx.DrawRectangle(BgBrush, BorderPen, bounds, 4, 4);

        // DbToNorm clamps to the -60..0 dB window and raises the result to the power 2.2, which
        // compresses the quiet end: -30 dB gives 0.5^2.2 ≈ 0.22 of the height.
        double norm = DbToNorm(db);
        // A norm of 0.005 is reached near -54.6 dB, so quieter signals draw no fill at all.
        if (norm > 0.005)
        {
            double fill = norm * (bounds.Height - 2);
            var fillRect = new Rect(bounds.X + 1, bounds.Bottom - 1 - fill, bounds.Width - 2, fill);
            ctx.DrawRectangle(MeterGrad, null, fillRect, 3, 3);
        }

        var chLabel = new FormattedText(label, System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, InterSemiBold, 10, ChannelLabelBrush);

        ctx.DrawText(chLabel, new Point(rect.X + rect.Width * 0.5 - chLabel.Width * 0.5,
            bounds.Bottom + 2));
    }

    /// <summary>60 dB window with a 2.2 power curve.</summary>
    private static double DbToNorm(double db) => Math.Pow(Math.Clamp((db + 60) / 60.0, 0, 1), 2.2);
}
