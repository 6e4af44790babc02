/*
 * Draws a combined spectrum and equalizer chart and turns mouse input on the band markers into
 * events. The spectra, reference curve, EQ curves and bands all arrive through styled properties,
 * and any change to them triggers a redraw. Every layer shares a logarithmic frequency axis and
 * one plot rectangle. The EQ curves and markers use a ±15 dB scale, while the spectra use a 0 to
 * −78 dB scale labelled on the right. The control never changes bands itself: dragging, wheel and
 * double-click only raise BandSelected, BandMoved, BandQAdjusted and BandAddRequested. It expects
 * the owner to push the updated EqBands back in.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using StudioMaster.Core.Models;
using StudioMaster.App.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace StudioMaster.App.Controls;

/// <summary>
/// Сводный спектрограф с EQ: спектр до/после, эталонный спектр, кривые EQ и маркеры полос.
/// </summary>
public sealed class SpectrumEqControl : Control
{
    /// <summary>
    /// Shared X values for the before, after and reference spectra. Each of those lists is paired
    /// with this one index by index, up to the shorter length.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<float>?> FreqsHzProperty =
        AvaloniaProperty.Register<SpectrumEqControl, IReadOnlyList<float>?>(nameof(FreqsHz));

    public static readonly StyledProperty<IReadOnlyList<float>?> BeforeSpectrumDbProperty =
        AvaloniaProperty.Register<SpectrumEqControl, IReadOnlyList<float>?>(nameof(BeforeSpectrumDb));

    public static readonly StyledProperty<IReadOnlyList<float>?> AfterSpectrumDbProperty =
        AvaloniaProperty.Register<SpectrumEqControl, IReadOnlyList<float>?>(nameof(AfterSpectrumDb));

    public static readonly StyledProperty<IReadOnlyList<float>?> ReferenceSpectrumDbProperty =
        AvaloniaProperty.Register<SpectrumEqControl, IReadOnlyList<float>?>(nameof(ReferenceSpectrumDb));

    /// <summary>
    /// Holds the stereo, mid and side response lists, all drawn against the curve's own FreqsHz
    /// rather than against the FreqsHz property.
    /// </summary>
    public static readonly StyledProperty<EqCurveResponse?> EqCurveProperty =
        AvaloniaProperty.Register<SpectrumEqControl, EqCurveResponse?>(nameof(EqCurve));

    public static readonly StyledProperty<IReadOnlyList<EqBandViewModel>?> EqBandsProperty =
        AvaloniaProperty.Register<SpectrumEqControl, IReadOnlyList<EqBandViewModel>?>(nameof(EqBands));

    public static readonly StyledProperty<EqBandViewModel?> SelectedBandProperty =
        AvaloniaProperty.Register<SpectrumEqControl, EqBandViewModel?>(nameof(SelectedBand));

    /// <summary>
    /// When false, band markers are neither drawn nor hit-tested, and all pointer and wheel input
    /// is ignored.
    /// </summary>
    public static readonly StyledProperty<bool> InteractiveProperty =
        AvaloniaProperty.Register<SpectrumEqControl, bool>(nameof(Interactive));

    public IReadOnlyList<float>? FreqsHz
    {
        get => GetValue(FreqsHzProperty);
        set => SetValue(FreqsHzProperty, value);
    }

    public IReadOnlyList<float>? BeforeSpectrumDb
    {
        get => GetValue(BeforeSpectrumDbProperty);
        set => SetValue(BeforeSpectrumDbProperty, value);
    }

    public IReadOnlyList<float>? AfterSpectrumDb
    {
        get => GetValue(AfterSpectrumDbProperty);
        set => SetValue(AfterSpectrumDbProperty, value);
    }

    public IReadOnlyList<float>? ReferenceSpectrumDb
    {
        get => GetValue(ReferenceSpectrumDbProperty);
        set => SetValue(ReferenceSpectrumDbProperty, value);
    }

    public EqCurveResponse? EqCurve
    {
        get => GetValue(EqCurveProperty);
        set => SetValue(EqCurveProperty, value);
    }

    public IReadOnlyList<EqBandViewModel>? EqBands
    {
        get => GetValue(EqBandsProperty);
        set => SetValue(EqBandsProperty, value);
    }

    public EqBandViewModel? SelectedBand
    {
        get => GetValue(SelectedBandProperty);
        set => SetValue(SelectedBandProperty, value);
    }

    public bool Interactive
    {
        get => GetValue(InteractiveProperty);
        set => SetValue(InteractiveProperty, value);
    }

    public event EventHandler<int>? BandSelected;

    /// <summary>(bandIndex, newFreqHz, newGainDb)</summary>
    public event EventHandler<(int Index, double Freq, double Gain)>? BandMoved;

    /// <summary>(bandIndex, deltaQ)</summary>
    public event EventHandler<(int Index, double Q)>? BandQAdjusted;

    /// <summary>(freqHz, gainDb)</summary>
    public event EventHandler<(double Freq, double Gain)>? BandAddRequested;

    /// <summary>
    /// Index into EqBands of the band being dragged, or −1 when no drag is active. While it is set,
    /// pointer moves raise BandMoved instead of updating the hover state.
    /// </summary>
    private int _dragBandIndex = -1;
    /// <summary>
    /// Index of the marker under the pointer, or −1. It enlarges that marker and changes only when
    /// the hit-test result changes, so plain moves cause no redraw.
    /// </summary>
    private int _hoverBandIndex = -1;
    /// <summary>
    /// Time of the last left click that missed every marker. DateTime.MinValue means no first click
    /// is pending, so the next empty click can never count as a double-click.
    /// </summary>
    private DateTime _lastEmptyClickUtc = DateTime.MinValue;

    // Grid frequencies для сетки
    private static readonly double[] GridFreqs = { 30, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000 };
    /// <summary>
    /// Gain grid lines, kept inside the ±15 dB range that EqDbToNorm maps onto the plot height.
    /// </summary>
    private static readonly double[] EqGridDb = { 12, 6, 0, -6, -12 };

    // Logarithmic mapping constants
    private const double PadL = 34;
    private const double PadR = 34;
    /// <summary>
    /// Also serves as the minimum plot width and height in GetPlotRect, and Render skips drawing at
    /// or below it.
    /// </summary>
    private const double PadT = 10;
    private const double PadB = 20;
    /// <summary>
    /// FreqToNorm and NormToFreq use these natural-log bounds, so 20 Hz maps to 0 and 20 kHz maps
    /// to 1 on the X axis.
    /// </summary>
    private const double MinLog = 2.995732273553991;   // log(20)
    private const double MaxLog = 9.903487552536127;   // log(20000)

    /// <summary>
    /// Registers every styled property with AffectsRender, so setting any of them schedules Render
    /// without an explicit InvalidateVisual.
    /// </summary>
    static SpectrumEqControl()
    {
        AffectsRender<SpectrumEqControl>(
            FreqsHzProperty, BeforeSpectrumDbProperty, AfterSpectrumDbProperty, ReferenceSpectrumDbProperty,
            EqCurveProperty, EqBandsProperty, SelectedBandProperty, InteractiveProperty);
    }

    /// <summary>
    /// Hit testing, pointer conversion and Render all use this one rectangle, so clicks line up
    /// with what is drawn. Width and height are floored at PadT so a very small control still gives
    /// a positive, non-zero divisor.
    /// </summary>
    private Rect GetPlotRect()
    {
        // X: Freq (20Hz–20kHz, log), Y: EQ Dual Linear (+15dB Top to -15dB Bottom)
        return new Rect(
            PadL,
            PadT,
            Math.Max(PadT, Bounds.Width - PadL - PadR),
            Math.Max(PadT, Bounds.Height - PadT - PadB));
    }

    /// <summary>
    /// Returns the index of the nearest marker within a 16 px radius of the point, or −1. Example:
    /// a point 10 px right and 12 px below a marker gives d2 = 244, which is within 256, so it
    /// hits. Because the test uses &lt;=, a later band at the same distance wins. Marker positions
    /// use BandDisplayGain, exactly as Render draws them.
    /// </summary>
    private int HitTestBand(Point pt)
    {
        var bands = EqBands;
        if (!Interactive || bands is null || bands.Count == 0) return -1;

        var rect = GetPlotRect();
        int bestIdx = -1;
        double bestDist2 = 16 * 16;

        for (int i = 0; i < bands.Count; i++)
        {
            var b = bands[i];
            double x = rect.X + FreqToNorm(b.FreqHz) * rect.Width;
            double y = rect.Y + EqDbToNorm(BandDisplayGain(b)) * rect.Height;
            var dx = pt.X - x;
            var dy = pt.Y - y;
            double d2 = dx * dx + dy * dy;
            if (d2 <= bestDist2)
            {
                bestDist2 = d2;
                bestIdx = i;
            }
        }

        return bestIdx;
    }

    /// <summary>
    /// A press on a marker starts a drag. A press elsewhere may complete a double-click that
    /// requests a new band.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (!Interactive) return;
        var props = e.GetCurrentPoint(this).Properties;
        if (!props.IsLeftButtonPressed) return;

        var pt = e.GetPosition(this);
        int idx = HitTestBand(pt);
        if (idx >= 0)
        {
            _dragBandIndex = idx;
            BandSelected?.Invoke(this, idx);
            // Capturing the pointer keeps move and release events arriving while the drag leaves
            // the control, so the drag always ends on release.
            e.Pointer.Capture(this);
            InvalidateVisual();
            return;
        }

        var now = DateTime.UtcNow;
        // Two empty-area presses within 360 ms count as a double-click. The pending time is
        // cleared first, so a third quick click starts a new pair rather than adding a second
        // band.
        if ((now - _lastEmptyClickUtc).TotalMilliseconds <= 360)
        {
            _lastEmptyClickUtc = DateTime.MinValue;
            var rect = GetPlotRect();
            // Only a second click inside the plot area adds a band. A second click in the padding
            // simply ends the pair.
            if (rect.Contains(pt))
            {
                double newHz = NormToFreq((pt.X - rect.X) / rect.Width);
                double newDb = NormToEqDb((pt.Y - rect.Y) / rect.Height);
                // The new band's gain is clamped to ±12 dB, matching the range a dragged band can
                // reach.
                BandAddRequested?.Invoke(this, (newHz, Math.Clamp(newDb, -12, 12)));
            }
        }
        else
        {
            _lastEmptyClickUtc = now;
        }
    }

    /// <summary>
    /// During a drag, the pointer is converted to a frequency and gain and reported; otherwise only
    /// the hover marker is tracked.
    /// </summary>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (!Interactive) return;
        var pt = e.GetPosition(this);

        if (_dragBandIndex >= 0)
        {
            var rect = GetPlotRect();
            // Clamping to 0..1 keeps a pointer dragged outside the plot pinned to the edge of the
            // 20 Hz–20 kHz and ±15 dB ranges.
            double nx = Math.Clamp((pt.X - rect.X) / rect.Width, 0, 1);
            double ny = Math.Clamp((pt.Y - rect.Y) / rect.Height, 0, 1);
            double newHz = NormToFreq(nx);
            // Example: ny = 0.3 gives (1 − 0.3) × 30 − 15 = 6 dB. The value is clamped to ±12 and
            // rounded to 0.1 dB before being reported, and the frequency is already rounded to
            // whole hertz by NormToFreq.
            double newDb = Math.Clamp(NormToEqDb(ny), -12, 12);
            BandMoved?.Invoke(this, (_dragBandIndex, newHz, Math.Round(newDb, 1)));
            InvalidateVisual();
        }
        else
        {
            int newHover = HitTestBand(pt);
            if (newHover != _hoverBandIndex)
            {
                _hoverBandIndex = newHover;
                InvalidateVisual();
            }
        }
    }

    /// <summary>
    /// Ends a drag even when Interactive has been switched off meanwhile, so the pointer capture is
    /// always released.
    /// </summary>
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_dragBandIndex >= 0)
        {
            _dragBandIndex = -1;
            e.Pointer.Capture(null);
            InvalidateVisual();
        }
    }

    // A capture lost without a release (the window loses focus mid-drag) also ends the drag.
    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        _dragBandIndex = -1;
        InvalidateVisual();
    }

    /// <summary>
    /// Each wheel notch over a marker, or anywhere while dragging, reports a Q step of +0.25 for
    /// upward scroll and −0.25 otherwise.
    /// </summary>
    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        if (!Interactive) return;

        int idx = _dragBandIndex >= 0 ? _dragBandIndex : HitTestBand(e.GetPosition(this));
        if (idx >= 0)
        {
            BandQAdjusted?.Invoke(this, (idx, e.Delta.Y > 0 ? 0.25 : -0.25));
            // Marking the event handled stops an enclosing scroll viewer from also scrolling when
            // a band was adjusted.
            e.Handled = true;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Layers are drawn in order: background, grid and labels, before spectrum, after spectrum,
    /// dashed reference, EQ curves, then markers. Each later layer paints over the earlier ones.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        double w = Bounds.Width;
        double h = Bounds.Height;
        if (w < 40 || h < 40) return;

        var plot = GetPlotRect();
        double plotW = plot.Width;
        double plotH = plot.Height;
        // Matches the floor in GetPlotRect, so a control too small for a real plot area draws
        // nothing.
        if (plotW <= PadT || plotH <= PadT) return;

        // Холст
        context.DrawRectangle(
            new SolidColorBrush(Color.Parse("#0B0F17")),
            new Pen(new SolidColorBrush(Color.Parse("#232C3D")), 1),
            new Rect(0, 0, w, h),
            6, 6);

        var gridPen = new Pen(new SolidColorBrush(Color.Parse("#1A2233")), 1);
        var zeroPen = new Pen(new SolidColorBrush(Color.Parse("#334155")), 1);
        var labelBrush = new SolidColorBrush(Color.Parse("#64748B"));
        var typeface = new Typeface("Inter");

        // Вертикальная сетка (частоты)
        foreach (var freq in GridFreqs)
        {
            double nx = FreqToNorm(freq);
            double x = PadL + nx * plotW;
            context.DrawLine(gridPen, new Point(x, PadT), new Point(x, PadT + plotH));

            // Frequencies from 1000 up are shown in thousands, so 1000 becomes "1k" and 20000
            // becomes "20k".
            string label = freq >= 1000 ? $"{freq / 1000:0}k" : $"{freq:0}";
            var ft = new FormattedText(label, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                typeface, 9.5, labelBrush);
            context.DrawText(ft, new Point(x - ft.Width * 0.5, PadT + plotH + 3));
        }

        // Горизонтальная сетка (dB)
        foreach (var db in EqGridDb)
        {
            double ny = EqDbToNorm(db);
            double y = PadT + ny * plotH;
            // The 0 dB line gets a brighter pen; the 0.01 tolerance avoids an exact floating-point
            // comparison.
            context.DrawLine(Math.Abs(db) < 0.01 ? zeroPen : gridPen, new Point(PadL, y), new Point(PadL + plotW, y));

            var ft = new FormattedText(db > 0 ? $"+{db:0}" : $"{db:0}", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                typeface, 9.5, labelBrush);
            context.DrawText(ft, new Point(PadL - ft.Width - 5, y - ft.Height * 0.5));
        }

        // Правая ось спектра dB
        var spectrumLabelBrush = new SolidColorBrush(Color.Parse("#475569"));
        // These labels use the spectrum scale, where 0 dB sits at the top and −78 dB at the
        // bottom. Each label shares its height with the EQ grid but has a different value.
        foreach (var db in new double[] { 0, -24, -48, -72 })
        {
            double ny = SpectrumDbToNorm(db);
            double y = PadT + ny * plotH;
            var ft = new FormattedText($"{db:0}", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                typeface, 9, spectrumLabelBrush);
            context.DrawText(ft, new Point(PadL + plotW + 5, y - ft.Height * 0.5));
        }

        // ---------------------------------------------------------
        // Слои графика
        // 1. Спектр “до” (серые линии)
        DrawSpectrumArea(context, FreqsHz, BeforeSpectrumDb, PadL, PadT, plotW, plotH,
            Color.FromArgb(50, 148, 163, 184), Color.FromArgb(120, 148, 163, 184));

        // 2. Спектр “после” (cyan)
        DrawSpectrumArea(context, FreqsHz, AfterSpectrumDb, PadL, PadT, plotW, plotH,
            Color.FromArgb(62, 56, 189, 248), Color.FromArgb(175, 56, 189, 248));

        // 2. Эталонный спектр (пунктирная линия, подмес без заливки)
        var refSpec = ReferenceSpectrumDb;
        // The reference curve needs at least two points in both lists. It is drawn as an unfilled,
        // dashed open line over the filled spectra.
        if (FreqsHz is not null && refSpec is not null && FreqsHz.Count > 1 && refSpec.Count > 1)
        {
            int count = Math.Min(FreqsHz.Count, refSpec.Count);
            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                double x0 = PadL + FreqToNorm(FreqsHz[0]) * plotW;
                double y0 = PadT + SpectrumDbToNorm(refSpec[0]) * plotH;
                ctx.BeginFigure(new Point(x0, y0), isFilled: false);
                for (int i = 1; i < count; i++)
                {
                    double xi = PadL + FreqToNorm(FreqsHz[i]) * plotW;
                    double yi = PadT + SpectrumDbToNorm(refSpec[i]) * plotH;
                    ctx.LineTo(new Point(xi, yi), isStroked: true);
                }
                ctx.EndFigure(isClosed: false);
            }
            var strokePen = new Pen(new SolidColorBrush(Color.Parse("#E879F9")), 1.6,
                dashStyle: new DashStyle(new List<double> { 5, 3 }, 0));
            context.DrawGeometry(null, strokePen, geo);
        }

        // 3. Кривая EQ (стерео/mid/side)
        var curve = EqCurve;
        // Side and mid are drawn first and the thicker stereo curve last, so the stereo curve
        // stays on top where they overlap.
        if (curve is not null && curve.FreqsHz is { Count: > 1 })
        {
            DrawEqPolyline(context, curve.FreqsHz, curve.SideDb, PadL, PadT, plotW, plotH,
                new Pen(new SolidColorBrush(Color.FromArgb(170, 245, 158, 11)), 1.3));
            DrawEqPolyline(context, curve.FreqsHz, curve.MidDb, PadL, PadT, plotW, plotH,
                new Pen(new SolidColorBrush(Color.FromArgb(180, 167, 139, 250)), 1.5));
            DrawEqPolyline(context, curve.FreqsHz, curve.StereoDb, PadL, PadT, plotW, plotH,
                new Pen(new SolidColorBrush(Color.Parse("#38BDF8")), 2.2));
        }

        // 4. Маркеры полос
        var bands = EqBands;
        if (Interactive && bands is not null)
        {
            var bandTypeface = new Typeface("Inter", FontStyle.Normal, FontWeight.Bold);
            for (int i = 0; i < bands.Count; i++)
            {
                var b = bands[i];
                double x = PadL + FreqToNorm(b.FreqHz) * plotW;
                double y = PadT + EqDbToNorm(BandDisplayGain(b)) * plotH;
                var center = new Point(x, y);

                var channelColor = GetChannelColor(b.ChannelMode);
                // A marker counts as selected either because it is the SelectedBand or because it
                // is being dragged, so it stays highlighted during a drag before the owner updates
                // the selection.
                bool isSelected = b == SelectedBand || i == _dragBandIndex;
                bool isHover = i == _hoverBandIndex;

                // Динамическая зона (кольца)
                if (b.Enabled && b.DynamicEnabled && Math.Abs(b.DynamicRangeDb) > 0.05)
                {
                    // The dynamic-range line runs from the band's displayed gain to gain plus
                    // range. It is clamped to ±15 dB so it ends at the plot edge instead of
                    // leaving it.
                    double dynY = PadT + EqDbToNorm(Math.Clamp(BandDisplayGain(b) + b.DynamicRangeDb, -15, 15)) * plotH;
                    var ringPen = new Pen(new SolidColorBrush(Color.FromArgb(200, 16, 185, 129)), 2.2);
                    context.DrawLine(ringPen, center, new Point(x, dynY));
                    context.DrawEllipse(null, new Pen(new SolidColorBrush(Color.Parse("#10B981")), 1.3), center, 11, 11);
                }

                // Подсветка активной полосы
                if (isSelected)
                {
                    context.DrawEllipse(new SolidColorBrush(Color.FromArgb(55, channelColor.R, channelColor.G, channelColor.B)),
                        new Pen(new SolidColorBrush(channelColor), 1.4), center, 13, 13);
                }

                // Selected or hovered markers grow from 7 to 8.5 px radius. The 13 px selection
                // halo is drawn before the marker, so it shows as a ring behind it.
                double r = (isSelected || isHover) ? 8.5 : 7.0;
                var fill = b.Enabled ? new SolidColorBrush(channelColor) : new SolidColorBrush(Color.FromArgb(90, 30, 41, 59));
                var stroke = new Pen(new SolidColorBrush(isSelected ? Color.Parse("#FFFFFF") : channelColor),
                    isSelected ? 1.8 : 1.2);

                context.DrawEllipse(fill, stroke, center, r, r);

                // Номер полосы
                string num = (i + 1).ToString(CultureInfo.InvariantCulture);
                var ftNum = new FormattedText(num, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    bandTypeface, 9, new SolidColorBrush(b.Enabled ? Color.Parse("#071019") : Color.Parse("#94A3B8")));
                context.DrawText(ftNum, new Point(x - ftNum.Width * 0.5, y - ftNum.Height * 0.5));
            }
        }
    }

    /// <summary>
    /// Low-pass, high-pass and notch bands are placed on the 0 dB line, and all other types at
    /// their GainDb. HitTestBand uses the same rule, so clicks find markers where they appear.
    /// </summary>
    private static double BandDisplayGain(EqBandViewModel b)
    {
        return b.FilterType is EqFilterType.LowPass or EqFilterType.HighPass
                                   or EqFilterType.Notch
            ? 0
            : b.GainDb;
    }

    /// <summary>
    /// Stereo and any other unlisted mode use the default blue, which matches the stereo EQ curve.
    /// </summary>
    private static Color GetChannelColor(ChannelMode mode) => mode switch
    {
        ChannelMode.Mid => Color.Parse("#A78BFA"),
        ChannelMode.Side => Color.Parse("#F59E0B"),
        ChannelMode.Left => Color.Parse("#10B981"),
        ChannelMode.Right => Color.Parse("#F43F5E"),
        _ => Color.Parse("#38BDF8"),
    };

    /// <summary>
    /// Builds a closed shape that drops from the first spectrum point to the plot bottom, follows
    /// the spectrum, then drops again and closes along the bottom. This fills the area under the
    /// curve. Nothing is drawn if either list has fewer than two points.
    /// </summary>
    private static void DrawSpectrumArea(DrawingContext ctx, IReadOnlyList<float>? freqs, IReadOnlyList<float>? dbValues,
        double padL, double padT, double plotW, double plotH, Color fillColor, Color strokeColor)
    {
        if (freqs is null || dbValues is null || freqs.Count < 2 || dbValues.Count < 2) return;

        int count = Math.Min(freqs.Count, dbValues.Count);
        var geo = new StreamGeometry();
        using (var ctx2 = geo.Open())
        {
            double bottomY = padT + plotH;
            double startX = padL + FreqToNorm(freqs[0]) * plotW;
            double startY = padT + SpectrumDbToNorm(dbValues[0]) * plotH;

            // Начинаем с левого нижнего угла
            ctx2.BeginFigure(new Point(startX, bottomY), isFilled: true);
            ctx2.LineTo(new Point(startX, startY), isStroked: true);

            for (int i = 1; i < count; i++)
            {
                double xi = padL + FreqToNorm(freqs[i]) * plotW;
                double yi = padT + SpectrumDbToNorm(dbValues[i]) * plotH;
                ctx2.LineTo(new Point(xi, yi), isStroked: true);
            }

            // Закрываем в правый нижний угол
            double endX = padL + FreqToNorm(freqs[count - 1]) * plotW;
            ctx2.LineTo(new Point(endX, bottomY), isStroked: true);
            ctx2.EndFigure(isClosed: true);
        }

        var fill = new SolidColorBrush(fillColor);
        var stroke = new Pen(new SolidColorBrush(strokeColor), 1);
        ctx.DrawGeometry(fill, stroke, geo);
    }

    /// <summary>
    /// Draws one unfilled open line for an EQ response on the ±15 dB scale, using only the first
    /// min(freqs, dbValues) points. Nothing is drawn below two points.
    /// </summary>
    private static void DrawEqPolyline(DrawingContext ctx, List<float> freqs, List<float> dbValues,
        double padL, double padT, double plotW, double plotH, Pen pen)
    {
        int count = Math.Min(freqs.Count, dbValues.Count);
        if (count < 2) return;

        var geo = new StreamGeometry();
        using (var ctx2 = geo.Open())
        {
            double startX = padL + FreqToNorm(freqs[0]) * plotW;
            double startY = padT + EqDbToNorm(dbValues[0]) * plotH;
            ctx2.BeginFigure(new Point(startX, startY), isFilled: false);

            for (int i = 1; i < count; i++)
            {
                double xi = padL + FreqToNorm(freqs[i]) * plotW;
                double yi = padT + EqDbToNorm(dbValues[i]) * plotH;
                ctx2.LineTo(new Point(xi, yi), isStroked: true);
            }
            ctx2.EndFigure(isClosed: false);
        }

        ctx.DrawGeometry(null, pen, geo);
    }

    // Normalized mapping functions
    private static double FreqToNorm(double hz)
    {
        // Frequencies outside 20 Hz–20 kHz are clamped to the plot edges. Example: 1000 Hz gives
        // (6.908 − 2.996) / 6.908 ≈ 0.566, a little past the middle.
        hz = Math.Clamp(hz, 20, 20000);
        return (Math.Log(hz) - MinLog) / (MaxLog - MinLog);
    }

    /// <summary>
    /// Inverse of FreqToNorm, rounded to whole hertz. Example: norm 0.5 gives exp(6.45) ≈ 632 Hz,
    /// the geometric midpoint of 20 Hz and 20 kHz.
    /// </summary>
    private static double NormToFreq(double norm)
    {
        norm = Math.Clamp(norm, 0.0, 1.0);
        double val = MinLog + norm * (MaxLog - MinLog);
        return Math.Round(Math.Exp(val));
    }

    /// <summary>
    /// Maps 0 dB to the top (0) and −78 dB to the bottom (1), so −39 dB lands at 0.5. Values above
    /// 0 dB or below −78 dB are clamped to the edges.
    /// </summary>
    private static double SpectrumDbToNorm(double db)
    {
        double normalized = (db + 78.0) / 78.0;
        return 1.0 - Math.Clamp(normalized, 0.0, 1.0);
    }

    /// <summary>
    /// Maps +15 dB to the top and −15 dB to the bottom, so 0 dB lands at 0.5 and +6 dB at 1 − 21/30
    /// = 0.3.
    /// </summary>
    private static double EqDbToNorm(double db)
    {
        double normalized = (db + 15.0) / 30.0;
        return 1.0 - Math.Clamp(normalized, 0.0, 1.0);
    }

    private static double NormToEqDb(double norm)
    {
        // Inverse of EqDbToNorm for pointer positions. Example: norm 0.5 gives 0 dB and norm 0
        // gives +15 dB.
        return (1.0 - Math.Clamp(norm, 0.0, 1.0)) * 30.0 - 15.0;
    }
}
