/*
 * Draws a compact stereo meter from three styled properties: left and right peak levels in dB, and
 * a correlation value. Render splits the height into a meter area and a 26 px correlation strip.
 * It draws two bars through DrawVerticalMeter and a dB ruler beside them. The bar heights and the
 * ruler positions both go through DbToNorm, so the labels line up with the bar tops.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace StudioMaster.App.Controls;

/// <summary>
/// Мини профессиональный стерео метр: две вертикальные полоски L/R,
/// ниже — корреляционная полоса (-1 … +1) цвета от красного (out-of-phase) до зелёного (mono).
/// </summary>
public sealed class StereoMeterControl : Control
{
    public static readonly StyledProperty<double> PeakLeftDbProperty =
        AvaloniaProperty.Register<StereoMeterControl, double>(nameof(PeakLeftDb), defaultValue: -60.0);

    public static readonly StyledProperty<double> PeakRightDbProperty =
        AvaloniaProperty.Register<StereoMeterControl, double>(nameof(PeakRightDb), defaultValue: -60.0);

    public static readonly StyledProperty<double> CorrelationProperty =
        AvaloniaProperty.Register<StereoMeterControl, double>(nameof(Correlation), defaultValue: 1.0);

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

    static StereoMeterControl()
    {
        // Any new level or correlation value repaints the control.
        AffectsRender<StereoMeterControl>(PeakLeftDbProperty, PeakRightDbProperty, CorrelationProperty);
    }

    public override void Render(DrawingContext context)
    {
        var w = Bounds.Width;
        var h = Bounds.Height;
        if (w < 40 || h < 60)
            return;

        const double corrH = 26;
        var metersH = h - corrH - 8;
        // Because 26 + 8 px are reserved below, the meters need at least 64 px of height. At h =
        // 60 the meter height is 26 and nothing is drawn.
        if (metersH < 30)
            return;

        // Each bar is at most 24 px wide, leaving about 42 px for gaps and the ruler. At w = 100,
        // (100 - 42) / 2 = 29, which caps to 24, so L is at x 4, R at 34 and the ruler at 64.
        var meterW = Math.Min(24, (w - 42) * 0.5);
        var leftX = 4;
        var rightX = leftX + meterW + 6;

        DrawVerticalMeter(context, new Rect(leftX, 0, meterW, metersH), PeakLeftDb, "L");
        DrawVerticalMeter(context, new Rect(rightX, 0, meterW, metersH), PeakRightDb, "R");

        // dB ruler (0 .. -48) right of the meters
        var rx = rightX + meterW + 6;
        // Matches the meter's inner height, which is metersH minus the 16 px label row, so ruler
        // positions follow the bars.
        var rulerH = metersH - 16;
        var rulerTf = new Typeface("Inter", FontStyle.Normal, FontWeight.Normal);
        var rulerBrush = new SolidColorBrush(Color.Parse("#64748B"), 1);
        // Starting far above the top makes the first label (0 dB) always draw.
        var lastY = -100.0;
        foreach (var rdb in new[] { 0d, -3d, -6d, -12d, -24d, -48d })
        {
            var yy = (1 - DbToNorm(rdb)) * (rulerH - 10);
            // Labels closer than 13 px to the previous drawn one are skipped. With a 90 px mapping
            // range, -3 dB lands at about 9.6 px and is dropped, while -6, -12, -24 and -48 land
            // near 18.6, 34.9, 60.7 and 87.4 px.
            if (yy - lastY < 13)
                continue;
            lastY = yy;
            var ft = new FormattedText($"{rdb:0}",
                System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                rulerTf, 9.5, rulerBrush);
            context.DrawText(ft, new Point(rx, yy));
        }

        // ── Correlation bar ────────────────────────────────────────────────
        var corrRect = new Rect(0, metersH + 8, w, corrH);
        context.DrawRectangle(
            new SolidColorBrush(Color.Parse("#0B0F17"), 1),
            new Pen(new SolidColorBrush(Color.Parse("#232C3D"), 1), 1),
            corrRect, 5, 5);

        // positional indicator
        var c = Math.Clamp(Correlation, -1, 1);
        var midX = corrRect.X + corrRect.Width * 0.5;
        // Maps -1..+1 onto the full strip width. For example, c = -0.5 puts the pointer at a
        // quarter of the width, and the fill then runs from there to the centre.
        var pointerX = corrRect.X + (c * 0.5 + 0.5) * corrRect.Width;

        // center guide
        context.DrawLine(
            new Pen(new SolidColorBrush(Color.Parse("#334155"), 1), 1),
            new Point(midX, corrRect.Y + 3),
            new Point(midX, corrRect.Bottom - 3));

        // fill from center toward the pointer
        var fillColor = c < 0 ? Color.Parse("#F43F5E")
            : c < 0.3 ? Color.Parse("#F59E0B")
            : Color.Parse("#10B981");
        var fillX = Math.Min(midX, pointerX);
        // The 3 px minimum keeps a visible mark at the centre when the correlation is exactly 0.
        var fillW = Math.Max(3, Math.Abs(pointerX - midX));
        context.DrawRectangle(
            new SolidColorBrush(fillColor, 1),
            null,
            new Rect(fillX, corrRect.Y + 5, fillW, corrRect.Height - 10),
            radiusX: 2.5, radiusY: 2.5);

        // label
        var ft2 = new FormattedText($"PHASE {c:+0.00;-0.00;0.00}",
            System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface("Inter", FontStyle.Normal, FontWeight.SemiBold), 9.5,
            new SolidColorBrush(Color.Parse("#F8FAFC"), 1));
        // The format uses separate positive, negative and zero sections, so 0.5 prints as +0.50
        // and 0 prints as 0.00 with no sign.
        context.DrawText(ft2, new Point(midX - ft2.Width * 0.5, corrRect.Y + 6.5));
    }

    private static void DrawVerticalMeter(DrawingContext ctx, Rect rect, double db, string label)
    {
        // outer frame
        var innerRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height - 16);
        ctx.DrawRectangle(
            new SolidColorBrush(Color.Parse("#0B0F17"), 1),
            new Pen(new SolidColorBrush(Color.Parse("#232C3D"), 1), 1),
            innerRect, 4, 4);

        var lightUp = DbToNorm(db);
        // With the 2.2 curve this threshold hides the bar below roughly -54.6 dB, where t is about
        // 0.09.
        if (lightUp > 0.005)
        {
            // The bar grows upward from 1 px above the inner frame's bottom and fills the full
            // height at 0 dB or above.
            var h = lightUp * (innerRect.Height - 2);
            var barRect = new Rect(innerRect.X + 1, innerRect.Bottom - 1 - h, innerRect.Width - 2, h);
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
                EndPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            };
            // bottom (green) → top (red)
            brush.GradientStops = new GradientStops
            {
                new GradientStop(Color.Parse("#10B981"), 0.0),
                new GradientStop(Color.Parse("#22C55E"), 0.55),
                new GradientStop(Color.Parse("#F59E0B"), 0.80),
                new GradientStop(Color.Parse("#F43F5E"), 0.94),
            };
            ctx.DrawRectangle(brush, null, barRect, radiusX: 3, radiusY: 3);
        }

        // channel label
        var tf = new Typeface("Inter", FontStyle.Normal, FontWeight.SemiBold);
        var ft = new FormattedText(label,
            System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            tf, 10, new SolidColorBrush(Color.Parse("#94A3B8"), 1));
        ctx.DrawText(ft, new Point(rect.X + rect.Width * 0.5 - ft.Width * 0.5, innerRect.Bottom + 2));
    }

    // 0dB -> 1, -60dB -> 0
    private static double DbToNorm(double db)
    {
        // Levels at or above 0 dB clamp to 1 and levels at or below -60 dB clamp to 0. The 2.2
        // power compresses the quiet end: -6 dB gives about 0.79, -12 about 0.61, -24 about 0.32
        // and -48 about 0.03.
        var t = Math.Clamp((db + 60) / 60, 0, 1);
        return Math.Pow(t, 2.2);
    }
}
