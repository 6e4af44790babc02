/*
 * Draws a two-sided waveform comparison in which the same timeline is split at a movable vertical
 * curtain: the left part shows the before peaks and the right part shows the after peaks. Styled
 * properties hold the peak buckets, curtain, playhead and loop ratios. Each property is registered
 * to trigger a redraw. Pointer handlers either drag the curtain, by capturing the pointer and
 * rewriting SplitRatio, or raise SeekRequested with a 0..1 ratio. Render paints the layers back to
 * front and calls DrawWave once per side under a clip, then the pill helpers for the corner
 * labels.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace StudioMaster.App.Controls;

/// <summary>
/// SPLIT CURTAIN waveform — левая часть сэмпла это BEFORE, правая AFTER.
/// Перетаскиваемый куртен (вертикальная линия) задаёт точку раздела.
/// Кликом вне куртена выполняется seek на эту позицию.
/// Петлевой регион (LoopStart/LoopEnd) рисуется поверх обеих сторон.
/// 
/// Палитра: премиум single-brand dark цвета A=янтарный, B=электро-циан.
/// Кэширование: peaks передаются "as-is" — парсинг и resampling остаются
/// в вызывающем коде, чтобы контрол оставался быстрым даже при 4M+ сэмплов,
/// если вызывающий код даунсэмплит заранее до 512-2048 bucket'ов.
/// </summary>
public sealed class SplitCurtainWaveformControl : Control
{
    // ─── STYLED PROPERTIES ────────────────────────────────────────────────
    public static readonly StyledProperty<IReadOnlyList<float[]>?> BeforePeaksProperty =
        AvaloniaProperty.Register<SplitCurtainWaveformControl, IReadOnlyList<float[]>?>(nameof(BeforePeaks));
    public static readonly StyledProperty<IReadOnlyList<float[]>?> AfterPeaksProperty =
        AvaloniaProperty.Register<SplitCurtainWaveformControl, IReadOnlyList<float[]>?>(nameof(AfterPeaks));
    /// <summary>
    /// Defaults to the middle. The CLR setter clamps to 0.05..0.95, and Render clamps again, so the
    /// curtain never reaches an edge.
    /// </summary>
    public static readonly StyledProperty<double> SplitRatioProperty =
        AvaloniaProperty.Register<SplitCurtainWaveformControl, double>(nameof(SplitRatio), 0.5);
    public static readonly StyledProperty<double> PositionRatioProperty =
        AvaloniaProperty.Register<SplitCurtainWaveformControl, double>(nameof(PositionRatio));
    public static readonly StyledProperty<bool> LoopEnabledProperty =
        AvaloniaProperty.Register<SplitCurtainWaveformControl, bool>(nameof(LoopEnabled));
    public static readonly StyledProperty<double> LoopStartRatioProperty =
        AvaloniaProperty.Register<SplitCurtainWaveformControl, double>(nameof(LoopStartRatio));
    /// <summary>
    /// Defaults to 1.0, so an enabled loop with no explicit end runs to the right edge.
    /// </summary>
    public static readonly StyledProperty<double> LoopEndRatioProperty =
        AvaloniaProperty.Register<SplitCurtainWaveformControl, double>(nameof(LoopEndRatio), 1.0);
    public static readonly StyledProperty<string> BeforeLabelProperty =
        AvaloniaProperty.Register<SplitCurtainWaveformControl, string>(nameof(BeforeLabel), "A • BEFORE (ORIGINAL)");
    public static readonly StyledProperty<string> AfterLabelProperty =
        AvaloniaProperty.Register<SplitCurtainWaveformControl, string>(nameof(AfterLabel), "B • AFTER (MASTER)");
    public string BeforeLabel { get => GetValue(BeforeLabelProperty); set => SetValue(BeforeLabelProperty, value); }
    public string AfterLabel { get => GetValue(AfterLabelProperty); set => SetValue(AfterLabelProperty, value); }
    /// <summary>
    /// Carries a 0..1 horizontal ratio. The control never moves PositionRatio itself, so the
    /// playhead moves only when the handler sets it.
    /// </summary>
    public event EventHandler<double>? SeekRequested;

    static SplitCurtainWaveformControl()
    {
        // Any change to these properties invalidates the visual, so a curtain drag or a playhead
        // update repaints without an explicit InvalidateVisual call.
        AffectsRender<SplitCurtainWaveformControl>(BeforePeaksProperty, AfterPeaksProperty,
            BeforeLabelProperty, AfterLabelProperty, SplitRatioProperty, PositionRatioProperty,
            LoopEnabledProperty, LoopStartRatioProperty, LoopEndRatioProperty);
    }

    // ─── PUBLIC PROPS ─────────────────────────────────────────────────────

    /// <summary>
    /// Каждый элемент — массив [min, max] в диапазоне −1..+1 для бакета wave.
    /// Элементы короче двух значений пропускаются, лишние значения игнорируются.
    /// </summary>
    public IReadOnlyList<float[]>? BeforePeaks { get => GetValue(BeforePeaksProperty); set => SetValue(BeforePeaksProperty, value); }
    /// <summary>
    /// When this is null, Render draws BeforePeaks on the right side too, so both halves show the
    /// same wave in different colours.
    /// </summary>
    public IReadOnlyList<float[]>? AfterPeaks { get => GetValue(AfterPeaksProperty); set => SetValue(AfterPeaksProperty, value); }
    /// <summary>0..1: позиция куртена по горизонтали. 0.5 = посередине.</summary>
    public double SplitRatio { get => GetValue(SplitRatioProperty); set => SetValue(SplitRatioProperty, Math.Clamp(value, 0.05, 0.95)); }
    /// <summary>0..1: playback position маркер.</summary>
    public double PositionRatio { get => GetValue(PositionRatioProperty); set => SetValue(PositionRatioProperty, value); }
    public bool LoopEnabled { get => GetValue(LoopEnabledProperty); set => SetValue(LoopEnabledProperty, value); }
    public double LoopStartRatio { get => GetValue(LoopStartRatioProperty); set => SetValue(LoopStartRatioProperty, value); }
    public double LoopEndRatio { get => GetValue(LoopEndRatioProperty); set => SetValue(LoopEndRatioProperty, value); }

    // ─── DRAG INTERACTION ────────────────────────────────────────────────
    private bool _draggingCurtain;

    /// <summary>
    /// A press within 22 px of the curtain starts a drag. Any other press is a seek. With a 400 px
    /// width and SplitRatio 0.5, the curtain is at 200, so presses at x 178..222 grab it and a
    /// press at x 100 requests a seek to 0.25.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Skips near-zero widths, where dividing by Bounds.Width would give huge or meaningless
        // ratios.
        if (Bounds.Width <= 2) return;
        var p = e.GetPosition(this);
        var curtainX = SplitRatio * Bounds.Width;
        const double grabZone = 22;
        if (Math.Abs(p.X - curtainX) <= grabZone)
        {
            _draggingCurtain = true;
            // Capturing keeps move and release events coming to this control while the pointer is
            // outside its bounds, so the drag ends cleanly.
            e.Pointer.Capture(this);
        }
        else
        {
            // обычный seek
            var ratio = Math.Clamp(p.X / Bounds.Width, 0, 1);
            SeekRequested?.Invoke(this, ratio);
        }
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (!_draggingCurtain || Bounds.Width <= 2) return;
        var p = e.GetPosition(this);
        // Setting SplitRatio triggers a repaint through AffectsRender. The 0.05..0.95 clamp keeps
        // the curtain handle off the edges.
        SplitRatio = Math.Clamp(p.X / Bounds.Width, 0.05, 0.95);
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_draggingCurtain)
        {
            _draggingCurtain = false;
            // Releases the capture taken at press time. A press that seeks never captured, so it
            // skips this branch.
            e.Pointer.Capture(null);
        }
    }

    // A capture lost without a release (the window loses focus mid-drag) also ends the drag.
    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        _draggingCurtain = false;
    }

    // ─── RENDER ──────────────────────────────────────────────────────────
    public override void Render(DrawingContext context)
    {
        var w = Bounds.Width;
        var h = Bounds.Height;
        // Draws nothing below 20×20 px, where the handle and labels would not fit.
        if (w < 20 || h < 20)
            return;

        var rect = new Rect(0, 0, w, h);
        // Uses the same clamp as the drag code, so a SplitRatio that reached the styled property
        // unclamped still splits within 5%..95% of the width.
        var splitX = Math.Clamp(SplitRatio, 0.05, 0.95) * w;

        // ── BG fill ──
        context.DrawRectangle(
            new SolidColorBrush(Color.Parse("#0B0E16")),
            new Pen(new SolidColorBrush(Color.Parse("#243045"), 1), 1),
            rect, 8, 8);

        // BEFORE tint (тон amber тонкий)
        context.DrawRectangle(
            new SolidColorBrush(Color.FromArgb(20, 245, 158, 11)),
            null,
            new Rect(1, 1, Math.Max(0, splitX - 1), h - 2));

        // AFTER tint (тон cyan тонкий)
        context.DrawRectangle(
            new SolidColorBrush(Color.FromArgb(22, 56, 189, 248)),
            null,
            new Rect(splitX, 1, Math.Max(0, w - splitX - 1), h - 2));

        // ── центральная ось ──
        var centerY = h * 0.5;
        var axisPen = new Pen(new SolidColorBrush(Color.Parse("#1C2536"), 1), 1);
        context.DrawLine(axisPen, new Point(0, centerY), new Point(w, centerY));
        // Faint guide lines at 22% and 78% of the height, drawn symmetrically around the centre
        // axis.
        context.DrawLine(axisPen, new Point(0, h * 0.22), new Point(w, h * 0.22));
        context.DrawLine(axisPen, new Point(0, h * 0.78), new Point(w, h * 0.78));

        // ── loop highlighted region ──
        if (LoopEnabled)
        {
            var lx1 = Math.Clamp(LoopStartRatio, 0, 1) * w;
            var lx2 = Math.Clamp(LoopEndRatio, 0, 1) * w;
            // A reversed or empty loop range draws nothing. The tint is painted before the waves,
            // so the waves stay visible on top of it.
            if (lx2 > lx1)
            {
                context.DrawRectangle(
                    new SolidColorBrush(Color.FromArgb(28, 250, 204, 21)),
                    null,
                    new Rect(lx1, 1, lx2 - lx1, h - 2));
            }
        }

        // ── волны (BEFORE слева, AFTER справа) ──
        var before = BeforePeaks;
        if (before is not null && before.Count > 0)
        {
            // BEFORE draw — полная ширина, но без куртена по AFTER
            using (context.PushClip(new Rect(0, 0, splitX, h)))
            {
                // Both sides are laid out across the full width, so a bucket sits at the same x on
                // either side. The clip decides which side is visible.
                DrawWave(context, before, w, h,
                    mainColor: Color.Parse("#F59E0B"),   // amber
                    hiColor: Color.Parse("#FBBF24"));
            }
        }

        // The Count check that follows matters because DrawWave divides the width by the bucket
        // count.
        var after = AfterPeaks ?? BeforePeaks;
        if (after is not null && after.Count > 0)
        {
            using (context.PushClip(new Rect(splitX, 0, Math.Max(0, w - splitX), h)))
            {
                DrawWave(context, after, w, h,
                    mainColor: Color.Parse("#0EA5E9"),   // sky
                    hiColor: Color.Parse("#38BDF8"));
            }
        }

        // ── playback position marker (во всю высоту, white with shadow) ──
        var px = Math.Clamp(PositionRatio, 0, 1) * w;
        // A wide translucent line under a thin opaque one gives the playhead a halo. It is drawn
        // after the waves and before the curtain, so the curtain stays on top.
        context.DrawLine(
            new Pen(new SolidColorBrush(Color.FromArgb(90, 248, 250, 252), 1), 4),
            new Point(px, 0), new Point(px, h));
        context.DrawLine(
            new Pen(new SolidColorBrush(Color.Parse("#FFFFFF"), 1), 1.6),
            new Point(px, 0), new Point(px, h));

        // ── CURTAIN: линия + ручка по центру ──
        context.DrawLine(
            new Pen(new SolidColorBrush(Color.FromArgb(70, 56, 189, 248), 1), 6),
            new Point(splitX, 0), new Point(splitX, h));
        context.DrawLine(
            new Pen(new SolidColorBrush(Color.Parse("#F8FAFC"), 1), 2),
            new Point(splitX, 0), new Point(splitX, h));
        // handle ↔
        const double handleW = 24;
        const double handleH = 34;
        // The 24×34 handle is centred on the curtain at mid-height. That spot is inside the 22 px
        // grab zone that OnPointerPressed tests.
        var handleRect = new Rect(splitX - handleW * 0.5, centerY - handleH * 0.5, handleW, handleH);
        context.DrawRectangle(
            new SolidColorBrush(Color.Parse("#0F172A"), 1),
            new Pen(new SolidColorBrush(Color.Parse("#38BDF8"), 1), 1.5),
            handleRect, 12, 12);
        var handleTf = new Typeface("Inter", FontStyle.Normal, FontWeight.Normal);
        var arrows = new FormattedText(
            "↔",
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            handleTf,
            13,
            new SolidColorBrush(Color.Parse("#F8FAFC"), 1));
        context.DrawText(arrows, new Point(splitX - arrows.Width * 0.5, centerY - arrows.Height * 0.5));

        // ── corner labels ──
        DrawCornerPill(context, BeforeLabel, 10, 8, Color.Parse("#F59E0B"));
        // The after label is right-aligned 10 px from the right edge, mirroring the before label's
        // 10 px left inset.
        DrawCornerPillRight(context, AfterLabel, w - 10, 8, Color.Parse("#38BDF8"));
    }

    private static void DrawCornerPillRight(DrawingContext ctx, string text, double rightX, double y, Color accent)
    {
        var tf = new Typeface("Inter", FontStyle.Normal, FontWeight.SemiBold);
        var ft = new FormattedText(text,
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, tf, 10,
            new SolidColorBrush(accent, 1));
        // Computes the pill's left edge by subtracting the measured text width plus 14 px padding
        // from rightX, then hands off to DrawCornerPill.
        var pillW = ft.Width + 14;
        var x = rightX - pillW;
        DrawCornerPill(ctx, text, x, y, accent);
    }

    /// <summary>
    /// Requires peaks.Count &gt; 0, because n is the divisor for the bucket width. Each bucket
    /// becomes one rectangle from its max down to its min, filled with a vertical gradient whose
    /// highlight colour sits at the top and bottom edges.
    /// </summary>
    private static void DrawWave(DrawingContext ctx, IReadOnlyList<float[]> peaks,
        double w, double h, Color mainColor, Color hiColor)
    {
        var n = peaks.Count;
        // With w = 800 and 1024 buckets, dx is about 0.78 px. The 1.1 px minimum bar width then
        // makes neighbouring bars overlap rather than leave gaps.
        var dx = w / n;
        var cy = h * 0.5;
        // Масштаб: ±1 занимает половину высоты за вычетом 7 px отступа
        var scale = (h - 14) * 0.5;

        var mainBrush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
        };
        mainBrush.GradientStops = new GradientStops
        {
            new GradientStop(hiColor, 0.0),
            new GradientStop(mainColor, 0.5),
            new GradientStop(hiColor, 1.0),
        };

        var clipBrush = new SolidColorBrush(Color.Parse("#F43F5E"), 1); // red for clipped
        for (int i = 0; i < n; i++)
        {
            var mm = peaks[i];
            if (mm.Length < 2)
                continue;
            // bucket value mm[0] = min (negative), mm[1] = max (positive)
            var minV = Math.Clamp((double)mm[0], -1f, 1f);
            var maxV = Math.Clamp((double)mm[1], -1f, 1f);
            var x = i * dx;
            // В wave-view: top = центр - maxV*scale, bottom = центр - minV*scale
            var yMax = cy - maxV * scale;
            var yMin = cy - minV * scale;
            // With cy 60 and scale 53, max 0.5 gives y 33.5 and min -0.5 gives y 86.5, so barH is
            // 53. Silent buckets still get a 1.5 px sliver on the axis.
            var barH = Math.Max(1.5, yMin - yMax);
            // A bucket is painted in the clip colour when either extreme reaches 0.995 after
            // clamping. Values above 1 are clamped first and therefore always count.
            var clipped = Math.Abs(minV) >= 0.995 || Math.Abs(maxV) >= 0.995;
            IBrush brush = clipped ? clipBrush : mainBrush;
            // Расширяем ширину для полного покрытия dx
            ctx.DrawRectangle(brush, null, new Rect(x, yMax, Math.Max(1.1, dx - 0.4), barH));
        }
    }

    private static void DrawCornerPill(DrawingContext ctx, string text, double x, double y, Color accent)
    {
        var tf = new Typeface("Inter", FontStyle.Normal, FontWeight.SemiBold);
        var ft = new FormattedText(text,
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, tf, 10,
            new SolidColorBrush(accent, 1));
        // The pill is the text size plus 7 px horizontal and 3 px vertical padding on each side.
        // The text is drawn at that same inset.
        var pillRect = new Rect(x, y, ft.Width + 14, ft.Height + 6);
        ctx.DrawRectangle(
            new SolidColorBrush(Color.FromArgb(200, 11, 15, 23), 1),
            new Pen(new SolidColorBrush(Color.FromArgb(140, accent.R, accent.G, accent.B), 1), 1),
            pillRect, 4, 4);
        ctx.DrawText(ft, new Point(x + 7, y + 3));
    }
}
