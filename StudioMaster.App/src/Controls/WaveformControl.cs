/*
 * Draws a track waveform as one bar per peak column, scaled to the control's width, with a chorus
 * zone and an A-B loop zone behind it and a playhead line on top; clicks become seek or loop-range
 * requests. Every position is a ratio in [0..1] of the track: it is multiplied by the current
 * width when drawn, and on a click it is derived from X divided by width. The control never writes
 * its own loop or position properties. It raises SeekRequested or LoopRangeChanged, and the owner
 * must set PositionRatio, LoopStartRatio or LoopEndRatio back, which then redraws.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace StudioMaster.App.Controls;

public sealed class WaveformControl : Control
{
    /// <summary>
    /// Each array is one horizontal column, with index 0 holding its minimum sample and index 1 its
    /// maximum, expected in [-1..1]; arrays shorter than two are skipped and out-of-range values
    /// are clamped when drawn.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<float[]>?> PeaksProperty =
        AvaloniaProperty.Register<WaveformControl, IReadOnlyList<float[]>?>(nameof(Peaks));

    public static readonly StyledProperty<double> PositionRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(PositionRatio));

    public static readonly StyledProperty<bool> LoopEnabledProperty =
        AvaloniaProperty.Register<WaveformControl, bool>(nameof(LoopEnabled));

    public static readonly StyledProperty<double> LoopStartRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(LoopStartRatio), 0.0);

    public static readonly StyledProperty<double> LoopEndRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(LoopEndRatio), 1.0);

    /// <summary>
    /// Parsed again on every render; a string that Color.TryParse rejects falls back to this same
    /// default colour.
    /// </summary>
    public static readonly StyledProperty<string> AccentColorHexProperty =
        AvaloniaProperty.Register<WaveformControl, string>(nameof(AccentColorHex), "#38BDF8");

    public static readonly StyledProperty<double> ChorusStartRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(ChorusStartRatio), 0.0);

    /// <summary>
    /// Both chorus ends default to zero, so no chorus zone is drawn until the owner sets an end
    /// more than 0.005 past the start.
    /// </summary>
    public static readonly StyledProperty<double> ChorusEndRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(ChorusEndRatio), 0.0);

    public static readonly StyledProperty<string> ChorusLabelProperty =
        AvaloniaProperty.Register<WaveformControl, string>(nameof(ChorusLabel), "CHORUS");

    static WaveformControl()
    {
        // Listing every property here makes any change invalidate the visual, so Render runs again
        // without the owner having to ask.
        AffectsRender<WaveformControl>(PeaksProperty, PositionRatioProperty, LoopEnabledProperty,
            LoopStartRatioProperty, LoopEndRatioProperty, AccentColorHexProperty,
            ChorusStartRatioProperty, ChorusEndRatioProperty, ChorusLabelProperty);
    }

    public double ChorusStartRatio { get => GetValue(ChorusStartRatioProperty); set => SetValue(ChorusStartRatioProperty, value); }
    public double ChorusEndRatio { get => GetValue(ChorusEndRatioProperty); set => SetValue(ChorusEndRatioProperty, value); }
    public string ChorusLabel { get => GetValue(ChorusLabelProperty); set => SetValue(ChorusLabelProperty, value); }
    public string AccentColorHex { get => GetValue(AccentColorHexProperty); set => SetValue(AccentColorHexProperty, value); }
    public IReadOnlyList<float[]>? Peaks { get => GetValue(PeaksProperty); set => SetValue(PeaksProperty, value); }
    public double PositionRatio { get => GetValue(PositionRatioProperty); set => SetValue(PositionRatioProperty, value); }
    public bool LoopEnabled { get => GetValue(LoopEnabledProperty); set => SetValue(LoopEnabledProperty, value); }
    public double LoopStartRatio { get => GetValue(LoopStartRatioProperty); set => SetValue(LoopStartRatioProperty, value); }
    public double LoopEndRatio { get => GetValue(LoopEndRatioProperty); set => SetValue(LoopEndRatioProperty, value); }

    /// <summary>
    /// Carries the clicked X as a ratio of the width in [0..1] for a plain click; for example, a
    /// click at X=150 on a 600-pixel control sends 0.25.
    /// </summary>
    public event EventHandler<double>? SeekRequested;

    /// <summary>
    /// Raised when the user right-clicks (moves the loop end) or holds Shift while clicking
    /// (moves the loop start). Carries the requested (start, end) ratios in [0..1].
    /// </summary>
    public event EventHandler<(double Start, double End)>? LoopRangeChanged;

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Guards the division below against a zero or near-zero width before layout.
        if (Bounds.Width <= 1) return;
        var point = e.GetPosition(this);
        var ratio = Math.Clamp(point.X / Bounds.Width, 0.0, 1.0);
        var properties = e.GetCurrentPoint(this).Properties;
        if (properties.IsRightButtonPressed)
        {
            // Right click: move loop end to this position, kept after the loop start.
            var newEnd = Math.Max(ratio, LoopStartRatio + 0.02);
            // The end is kept at least 0.02 after the current start and then clamped to [0.02..1].
            // With start 0.30, a click at 0.25 gives max(0.25, 0.32) = 0.32. With start 0.99, the
            // max is 1.01 and the clamp pulls it to 1.0.
            LoopRangeChanged?.Invoke(this, (LoopStartRatio, Math.Clamp(newEnd, 0.02, 1.0)));
            return;
        }
        if (e.KeyModifiers.HasFlag(KeyModifiers.Shift))
        {
            // Shift+click: move loop start, kept before the loop end.
            var newStart = Math.Min(ratio, LoopEndRatio - 0.02);
            // This mirrors the right-click case: the start is kept at least 0.02 before the
            // current end and clamped to [0..0.98], so with end 0.50 a Shift-click at 0.60 sends
            // start 0.48 and the end unchanged.
            LoopRangeChanged?.Invoke(this, (Math.Clamp(newStart, 0.0, 0.98), LoopEndRatio));
            return;
        }
        // Any other press, including a middle click, seeks.
        SeekRequested?.Invoke(this, ratio);
    }

    public override void Render(DrawingContext context)
    {
        // Drawing happens in local coordinates, so the rectangle starts at the origin rather than
        // at Bounds.Position.
        var bounds = new Rect(0, 0, Bounds.Width, Bounds.Height);
        if (bounds.Width < 2 || bounds.Height < 2) return;

        var background = new SolidColorBrush(Color.Parse("#0B0F17"));
        var border = new Pen(new SolidColorBrush(Color.Parse("#232C3D")));
        // Layers are painted back to front in this order: frame and grid, chorus zone, loop zone,
        // waveform bars, then the playhead, so each later layer covers the earlier ones.
        context.DrawRectangle(background, border, bounds, 6, 6);

        var midY = bounds.Height * 0.5;
        var gridPen = new Pen(new SolidColorBrush(Color.Parse("#1A2233")));
        // Guide lines sit at 25, 50 and 75 percent of the height; the middle one is the
        // zero-amplitude axis that the bars are centred on.
        context.DrawLine(gridPen, new Point(0, midY), new Point(bounds.Width, midY));
        context.DrawLine(gridPen, new Point(0, bounds.Height * 0.25), new Point(bounds.Width, bounds.Height * 0.25));
        context.DrawLine(gridPen, new Point(0, bounds.Height * 0.75), new Point(bounds.Width, bounds.Height * 0.75));

        // Chorus highlight zone (behind everything else).
        if (ChorusEndRatio > ChorusStartRatio + 0.005)
        {
            var cs = Math.Clamp(ChorusStartRatio, 0, 1) * bounds.Width;
            var ce = Math.Clamp(ChorusEndRatio, 0, 1) * bounds.Width;
            // This is checked again in pixels because a ratio gap above 0.005 can still be under
            // two pixels on a narrow control, or can shrink once out-of-range ratios are clamped.
            if (ce > cs + 2)
            {
                // The zone is inset one pixel top and bottom to stay inside the rounded border.
                var zone = new Rect(cs, 1, ce - cs, bounds.Height - 2);
                context.DrawRectangle(new SolidColorBrush(Color.FromArgb(30, 167, 139, 250)), null, zone);
                // Top accent bar in violet.
                context.DrawRectangle(new SolidColorBrush(Color.Parse("#A78BFA")), null,
                    new Rect(cs, 1, ce - cs, 2.5));
                // The label is drawn only when the zone is at least 44 pixels wide and the text is
                // not blank, placed 4 pixels in from the zone's left edge, just under the
                // 2.5-pixel top bar.
                if (ce - cs >= 44 && !string.IsNullOrWhiteSpace(ChorusLabel))
                {
                    var label = new FormattedText(ChorusLabel,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface("Inter, Segoe UI, sans-serif", FontStyle.Normal, FontWeight.Bold, FontStretch.Normal),
                        8.5, new SolidColorBrush(Color.Parse("#DDD6FE")));
                    context.DrawText(label, new Point(cs + 4, 4));
                }
            }
        }

        // A-B loop markers.
        if (LoopEnabled)
        {
            var loopS = Math.Clamp(LoopStartRatio, 0, 1) * bounds.Width;
            var loopE = Math.Clamp(LoopEndRatio, 0, 1) * bounds.Width;
            // If the start lands at or past the end after clamping, nothing is drawn even with the
            // loop enabled.
            if (loopE > loopS)
            {
                var loopZone = new Rect(loopS, 1, loopE - loopS, bounds.Height - 2);
                context.DrawRectangle(new SolidColorBrush(Color.FromArgb(40, 245, 158, 11)), null, loopZone);
                var loopPen = new Pen(new SolidColorBrush(Color.Parse("#F59E0B")), 1.5);
                context.DrawLine(loopPen, new Point(loopS, 0), new Point(loopS, bounds.Height));
                context.DrawLine(loopPen, new Point(loopE, 0), new Point(loopE, bounds.Height));
            }
        }

        var peaks = Peaks;
        if (peaks is not null && peaks.Count > 0)
        {
            var count = peaks.Count;
            // Bars share the width evenly whatever the peak count; for example, 200 peaks on a
            // 400-pixel control give a 2-pixel step and a 1.5-pixel bar, leaving a 0.5-pixel gap.
            var step = bounds.Width / count;
            // This leaves 5 pixels of headroom above and below; on a 100-pixel control the
            // amplitude is 45, so a max of +0.5 reaches y=27.5 from the mid line at 50.
            var amplitude = (bounds.Height - 10) * 0.5;

            var fallback = Color.Parse("#38BDF8");
            var accent = Color.TryParse(AccentColorHex, out var parsed) ? parsed : fallback;
            var unplayedBrush = new SolidColorBrush(accent);
            // Same hue as the accent, with alpha 185 instead of full opacity.
            var playedBrush = new SolidColorBrush(Color.FromArgb(185, accent.R, accent.G, accent.B));
            var clipBrush = new SolidColorBrush(Color.Parse("#F43F5E"));
            var playedX = Math.Clamp(PositionRatio, 0.0, 1.0) * bounds.Width;

            for (var i = 0; i < count; i++)
            {
                var peak = peaks[i];
                if (peak.Length < 2) continue;
                var min = Math.Clamp(peak[0], -1f, 1f);
                var max = Math.Clamp(peak[1], -1f, 1f);

                var x = i * step;
                var y1 = midY - (max * amplitude);
                var y2 = midY - (min * amplitude);
                // Bars are at least 1.5 pixels tall, so a silent column whose min equals its max
                // still shows as a thin line.
                var height = Math.Max(1.5, y2 - y1);
                // A column whose min or max reaches 0.995 in magnitude takes the clip brush
                // whatever the playhead position; otherwise bars at or left of the playhead take
                // the 185-alpha brush and bars to its right take the opaque accent.
                var brush = Math.Abs(min) >= 0.995f || Math.Abs(max) >= 0.995f
                    ? clipBrush
                    : x <= playedX ? playedBrush : unplayedBrush;
                context.DrawRectangle(brush, null, new Rect(x, y1, Math.Max(1, step - 0.5), height));
            }
        }

        // This is the same value as playedX, recomputed here because the playhead is drawn even
        // when there are no peaks.
        var playX = Math.Clamp(PositionRatio, 0.0, 1.0) * bounds.Width;
        var playPen = new Pen(new SolidColorBrush(Color.Parse("#F8FAFC")), 2);
        context.DrawLine(playPen, new Point(playX, 0), new Point(playX, bounds.Height));
    }
}
