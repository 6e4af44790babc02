/*
 * A custom-drawn console control that renders everything in Render (the knob lives in
 * ConsoleKnobControl.cs). The gain-reduction meter turns ValueDb as a fraction of MaxDb into a
 * count of lit segments, and redraws whenever one of the properties passed to AffectsRender
 * changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Globalization;

namespace StudioMaster.App.Controls;

/// <summary>
/// Segmented GR meter (amber/red) for THE DECK.
/// </summary>
public sealed class ConsoleGrMeterControl : Control
{
    public static readonly StyledProperty<double> ValueDbProperty =
        AvaloniaProperty.Register<ConsoleGrMeterControl, double>(nameof(ValueDb), 0);
    public static readonly StyledProperty<double> MaxDbProperty =
        AvaloniaProperty.Register<ConsoleGrMeterControl, double>(nameof(MaxDb), 12);
    public static readonly StyledProperty<string> AccentColorHexProperty =
        AvaloniaProperty.Register<ConsoleGrMeterControl, string>(nameof(AccentColorHex), "#F59E0B");

    static ConsoleGrMeterControl()
    {
        AffectsRender<ConsoleGrMeterControl>(ValueDbProperty, MaxDbProperty, AccentColorHexProperty);
    }

    public ConsoleGrMeterControl()
    {
        // The control has a fixed height of 10 px, and its width comes from layout.
        Height = 10;
    }

    public double ValueDb { get => GetValue(ValueDbProperty); set => SetValue(ValueDbProperty, value); }
    public double MaxDb { get => GetValue(MaxDbProperty); set => SetValue(MaxDbProperty, value); }
    public string AccentColorHex { get => GetValue(AccentColorHexProperty); set => SetValue(AccentColorHexProperty, value); }

    public override void Render(DrawingContext context)
    {
        var width = Bounds.Width;
        var height = Bounds.Height;
        // Below this size there is no room for the inset segments, so nothing is drawn.
        if (width < 20 || height < 4) return;

        Color accent = Color.TryParse(AccentColorHex, out var c) ? c : Color.Parse("#F59E0B");

        // backing
        context.DrawRectangle(
            new SolidColorBrush(Color.Parse("#080C14")), new Pen(new SolidColorBrush(Color.Parse("#1D283B")), 1.0),
            new Rect(0, 0, width, height), 3, 3);

        const int segments = 18;
        const double gap = 1.6;
        double trackLeft = 2;
        // Segments fill the width inside a 2 px inset on each side, with 1.6 px gaps. Example:
        // width 100 gives (96 - 27.2) / 18 ≈ 3.82 px per segment.
        double segW = (width - 4 - gap * (segments - 1)) / segments;
        double segH = Math.Max(2.0, height - 4);

        // Rounds up, so any partial step lights a segment. Example: ValueDb 3 with MaxDb 12 gives
        // 0.25 * 18 = 4.5, which lights 5 segments. A MaxDb of 0.1 or less is treated as 0.1,
        // which avoids dividing by zero or a negative.
        int litCount = (int)Math.Ceiling(Math.Clamp(ValueDb / Math.Max(0.1, MaxDb), 0.0, 1.0) * segments);

        var unlit = new SolidColorBrush(Color.Parse("#172030"));
        var lit = new SolidColorBrush(accent);
        var hi = new SolidColorBrush(Color.Parse("#F43F5E"));

        for (int i = 0; i < segments; i++)
        {
            // dbIndex counts from the right edge, so lit segments grow from the right toward the
            // left.
            int dbIndex = segments - 1 - i;
            // Values of 0.05 dB or less light nothing, even though the ceiling above would
            // otherwise give one segment.
            bool isOn = dbIndex < litCount && ValueDb > 0.05;
            double x = trackLeft + i * (segW + gap);
            // The four segments with the highest dbIndex, which are the leftmost and the last to
            // light, are drawn in red instead of the accent colour.
            var brush = !isOn ? unlit : (dbIndex >= segments - 4 ? hi : lit);
            // Each segment is at least 1.5 px wide, so very narrow controls still show their
            // segments.
            context.DrawRectangle(brush, null, new Rect(x, 2, Math.Max(1.5, segW), segH), 1.2, 1.2);
        }
    }
}
