/*
 * Draws a track overview from per-column min/max peak pairs. These are layered over a framed
 * background with quarter-height guide lines, an optional chorus band and an optional loop band,
 * with the playhead drawn last on top. Pointer presses become a horizontal ratio from 0 to 1,
 * which is reported through SeekRequested or LoopRangeChanged. The control never sets
 * PositionRatio or the loop properties itself, so the owner must write the new values back for the
 * display to follow.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace StudioMaster.App.Controls;

/// <summary>
/// Studio DAW-style waveform: symmetric peak columns (min/max per bucket, asymmetric
/// positive/negative extremes) on a dark engineering background with faint ruled
/// graticule lines, an amber A→B timeline loop overlay with edge handles, a
/// highlighted chorus section, a playhead, and pointer interactions — left click
/// seeks, right click sets the loop end, Ctrl+left click sets the loop start.
/// </summary>
public sealed class WaveformControl : Control
{
    /// <summary>
    /// Both events carry ratios of the control width in the range 0–1, not times or sample
    /// positions.
    /// </summary>
    public event EventHandler<double>? SeekRequested;
    public event EventHandler<(double Start, double End)>? LoopRangeChanged;

    /// <summary>
    /// Each entry should hold at least [min, max]. Shorter arrays are skipped but still take up a
    /// column slot.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<float[]>?> PeaksProperty =
        AvaloniaProperty.Register<WaveformControl, IReadOnlyList<float[]>?>(nameof(Peaks));

    public static readonly StyledProperty<double> PositionRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(PositionRatio), 0d);

    public static readonly StyledProperty<bool> LoopEnabledProperty =
        AvaloniaProperty.Register<WaveformControl, bool>(nameof(LoopEnabled));

    public static readonly StyledProperty<double> LoopStartRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(LoopStartRatio), 0d);

    public static readonly StyledProperty<double> LoopEndRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(LoopEndRatio), 1d);

    public static readonly StyledProperty<string?> AccentColorHexProperty =
        AvaloniaProperty.Register<WaveformControl, string?>(nameof(AccentColorHex), "#38BDF8");

    public static readonly StyledProperty<double> ChorusStartRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(ChorusStartRatio), 0d);

    /// <summary>
    /// Start and end both default to 0, so no chorus band appears until the two differ by more than
    /// 0.005.
    /// </summary>
    public static readonly StyledProperty<double> ChorusEndRatioProperty =
        AvaloniaProperty.Register<WaveformControl, double>(nameof(ChorusEndRatio), 0d);

    public static readonly StyledProperty<string?> ChorusLabelProperty =
        AvaloniaProperty.Register<WaveformControl, string?>(nameof(ChorusLabel), "CHORUS");

    public double ChorusStartRatio { get => GetValue(ChorusStartRatioProperty); set => SetValue(ChorusStartRatioProperty, value); }
    public double ChorusEndRatio { get => GetValue(ChorusEndRatioProperty); set => SetValue(ChorusEndRatioProperty, value); }
    public string? ChorusLabel { get => GetValue(ChorusLabelProperty); set => SetValue(ChorusLabelProperty, value); }
    public string? AccentColorHex { get => GetValue(AccentColorHexProperty); set => SetValue(AccentColorHexProperty, value); }

    static WaveformControl()
    {
        AffectsRender<WaveformControl>(
            PeaksProperty,
            PositionRatioProperty,
            LoopEnabledProperty,
            LoopStartRatioProperty,
            LoopEndRatioProperty,
            AccentColorHexProperty,
            ChorusStartRatioProperty,
            ChorusEndRatioProperty,
            ChorusLabelProperty);
    }

    public IReadOnlyList<float[]>? Peaks
    {
        get => GetValue(PeaksProperty);
        set => SetValue(PeaksProperty, value);
    }

    public double PositionRatio
    {
        get => GetValue(PositionRatioProperty);
        set => SetValue(PositionRatioProperty, value);
    }

    public bool LoopEnabled
    {
        get => GetValue(LoopEnabledProperty);
        set => SetValue(LoopEnabledProperty, value);
    }

    public double LoopStartRatio
    {
        get => GetValue(LoopStartRatioProperty);
        set => SetValue(LoopStartRatioProperty, value);
    }

    public double LoopEndRatio
    {
        get => GetValue(LoopEndRatioProperty);
        set => SetValue(LoopEndRatioProperty, value);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Guards the division below against zero or near-zero widths.
        if (Bounds.Width <= 1)
        {
            return;
        }

        var pos = e.GetPosition(this);
        var ratio = Math.Clamp(pos.X / Bounds.Width, 0d, 1d);
        var point = e.GetCurrentPoint(this);

        // The right-button test comes first, so a Ctrl+right click moves the loop end, not the
        // start.
        if (point.Properties.IsRightButtonPressed)
        {
            // The end stays at least 0.02 past the current start, so with start 0.30 a right click
            // at 0.25 reports (0.30, 0.32). The clamp caps the end at 1, so a start of 0.99 yields
            // an end of 1.0.
            var end = Math.Max(ratio, LoopStartRatio + 0.02d);
            LoopRangeChanged?.Invoke(this, (LoopStartRatio, Math.Clamp(end, 0.02d, 1d)));
        }
        else if ((e.KeyModifiers & KeyModifiers.Control) != 0)
        {
            // Mirrors the end rule: the start stays at least 0.02 before the current end and is
            // capped at 0.98. With end 0.50, a Ctrl+click at 0.60 reports (0.48, 0.50).
            var start = Math.Min(ratio, LoopEndRatio - 0.02d);
            LoopRangeChanged?.Invoke(this, (Math.Clamp(start, 0d, 0.98d), LoopEndRatio));
        }
        else
        {
            // Any other press seeks, including a middle click without Ctrl.
            SeekRequested?.Invoke(this, ratio);
        }
    }

    public override void Render(DrawingContext context)
    {
        var bounds = new Rect(0, 0, Bounds.Width, Bounds.Height);
        if (bounds.Width < 2 || bounds.Height < 2)
        {
            return;
        }

        // Background + graticule (sheet-metal deck feel)
        var bgBrush = new SolidColorBrush(Color.Parse("#0B0F17"));
        var framePen = new Pen(new SolidColorBrush(Color.Parse("#232C3D")), 1);
        context.DrawRectangle(bgBrush, framePen, bounds, 6, 6);

        // centerY is also the zero line for the peak columns below.
        var centerY = bounds.Height * 0.5;
        var gridPen = new Pen(new SolidColorBrush(Color.Parse("#1A2233")), 1);
        context.DrawLine(gridPen, new Point(0, centerY), new Point(bounds.Width, centerY));
        context.DrawLine(gridPen, new Point(0, bounds.Height * 0.25), new Point(bounds.Width, bounds.Height * 0.25));
        context.DrawLine(gridPen, new Point(0, bounds.Height * 0.75), new Point(bounds.Width, bounds.Height * 0.75));

        // Two guards apply: the ratios must differ by more than 0.005, and after clamping to the
        // control the band must be wider than 2 pixels.
        var chorusOn = ChorusEndRatio > ChorusStartRatio + 0.005;
        if (chorusOn)
        {
            var chorusStartX = Math.Clamp(ChorusStartRatio, 0d, 1d) * bounds.Width;
            var chorusEndX = Math.Clamp(ChorusEndRatio, 0d, 1d) * bounds.Width;
            if (chorusEndX > chorusStartX + 2)
            {
                var chorusRect = new Rect(chorusStartX, 1, chorusEndX - chorusStartX, bounds.Height - 2);
                context.DrawRectangle(
                    new SolidColorBrush(Color.FromArgb(30, 167, 139, 250)),
                    null,
                    chorusRect);

                context.DrawRectangle(
                    new SolidColorBrush(Color.Parse("#A78BFA")),
                    null,
                    new Rect(chorusStartX, 1, chorusEndX - chorusStartX, 2.5));

                // The label appears only when the band is at least 44 pixels wide and the text is
                // not blank.
                if (chorusEndX - chorusStartX >= 44 && !string.IsNullOrWhiteSpace(ChorusLabel))
                {
                    var chorusText = new FormattedText(
                        ChorusLabel,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface("Inter, Segoe UI, sans-serif", weight: FontWeight.Bold),
                        8.5,
                        new SolidColorBrush(Color.Parse("#DDD6FE")));
                    context.DrawText(chorusText, new Point(chorusStartX + 4, 4));
                }
            }
        }

        // Loop overlay (amber) with edge handles
        if (LoopEnabled)
        {
            var loopStartX = Math.Clamp(LoopStartRatio, 0d, 1d) * bounds.Width;
            var loopEndX = Math.Clamp(LoopEndRatio, 0d, 1d) * bounds.Width;
            // The loop is drawn only when the clamped end lies right of the start. A reversed or
            // zero-width range shows nothing, handles included.
            if (loopEndX > loopStartX)
            {
                var loopRect = new Rect(loopStartX, 1, loopEndX - loopStartX, bounds.Height - 2);
                context.DrawRectangle(
                    new SolidColorBrush(Color.FromArgb(40, 245, 158, 11)),
                    null,
                    loopRect);

                var handlePen = new Pen(new SolidColorBrush(Color.Parse("#F59E0B")), 1.5);
                context.DrawLine(handlePen, new Point(loopStartX, 0), new Point(loopStartX, bounds.Height));
                context.DrawLine(handlePen, new Point(loopEndX, 0), new Point(loopEndX, bounds.Height));
            }
        }

        // Peak columns: each peak is a (min, max) pair per bucket,
        // so even asymmetric signals (e.g. poorly-ducked mashups) keep their shape.
        var peaks = Peaks;
        // Columns are drawn after the chorus and loop fills, so they sit on top of those tints.
        if (peaks is not null && peaks.Count > 0)
        {
            // Columns split the width evenly, and the height keeps a 5-pixel margin top and
            // bottom. At 400×110 with 200 pairs, columns start 2 px apart and halfHeight is 50.
            var bucketWidth = bounds.Width / peaks.Count;
            var halfHeight = (bounds.Height - 10) * 0.5;
            // A null or unparsable AccentColorHex falls back to the same value as the property
            // default.
            var parsedAccent = Color.TryParse(AccentColorHex, out var accent) ? accent : Color.Parse("#38BDF8");
            // Played columns use the accent at alpha 185, and unplayed columns use it fully
            // opaque.
            var brushPlayed = new SolidColorBrush(Color.FromArgb(185, parsedAccent.R, parsedAccent.G, parsedAccent.B));
            var brushUnplayed = new SolidColorBrush(parsedAccent);
            var brushHot = new SolidColorBrush(Color.Parse("#F43F5E"));

            var playX = Math.Clamp(PositionRatio, 0d, 1d) * bounds.Width;

            for (var i = 0; i < peaks.Count; i++)
            {
                var pair = peaks[i];
                if (pair.Length < 2)
                {
                    continue;
                }

                var min = Math.Clamp(pair[0], -1f, 1f);
                var max = Math.Clamp(pair[1], -1f, 1f);
                var x = i * bucketWidth;
                // Positive values rise from centerY. With centerY 55 and halfHeight 50, max 0.5
                // gives topY 30 and min −0.2 gives bottomY 65, a 35-pixel column. A flat or
                // inverted pair still gets 1.5 pixels.
                var topY = centerY - (max * halfHeight);
                var bottomY = centerY - (min * halfHeight);
                var height = Math.Max(1.5, bottomY - topY);
                // A column whose min or max reaches ±0.995 takes the hot brush whatever the
                // playback state. Otherwise it counts as played when its left edge is at or before
                // the playhead.
                var brush = Math.Abs(min) >= 0.995f || Math.Abs(max) >= 0.995f
                    ? brushHot
                    : (x <= playX ? brushPlayed : brushUnplayed);
                // Subtracting 0.5 px leaves a gap between columns, but the width never drops below
                // 1 px, so very dense data overlaps. With 2-px spacing the columns are 1.5 px
                // wide.
                context.DrawRectangle(brush, null, new Rect(x, topY, Math.Max(1d, bucketWidth - 0.5), height));
            }
        }

        // Playhead cursor
        var px = Math.Clamp(PositionRatio, 0d, 1d) * bounds.Width;
        // The playhead is drawn last so it stays visible over peaks and overlays. It is drawn even
        // when Peaks is null or empty.
        var cursorPen = new Pen(new SolidColorBrush(Color.Parse("#F8FAFC")), 2);
        context.DrawLine(cursorPen, new Point(px, 0), new Point(px, bounds.Height));
    }
}
