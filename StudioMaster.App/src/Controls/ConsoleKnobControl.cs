/*
 * Draws and drives a rotary knob that maps a bounded double value onto a 270° sweep, running
 * clockwise from bottom-left through the top to bottom-right. Pointer input (vertical drag, wheel,
 * fast double press) is turned into a 0–1 position and written back to Value through SetFromNorm.
 * Render reads the same position through ValueToNorm, so both paths share one mapping. The drag
 * and hover fields set during input change the ring, the readout colour and the drag baseline.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace StudioMaster.App.Controls;

/// <summary>
/// Dedicated console-style rotary knob. Vertical drag to adjust; keyboard-less by design —
/// this control is touch/precision surface for the parameter console.
/// </summary>
public sealed class ConsoleKnobControl : Control
{
    /// <summary>
    /// Registered TwoWay, so knob edits reach a bound view-model without an explicit binding mode.
    /// </summary>
    public static readonly StyledProperty<double> ValueProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(Value), 0, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<double> MinimumProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(Minimum), 0, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<double> MaximumProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(Maximum), 1, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// Target of the double-press reset; it is clamped into Minimum..Maximum only when applied.
    /// </summary>
    public static readonly StyledProperty<double> DefaultValueProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(DefaultValue), 0, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, string>(nameof(Label), string.Empty, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// A composite format string whose {0} receives Value. It is formatted with the current culture
    /// and is used only when DisplayText is null or empty.
    /// </summary>
    public static readonly StyledProperty<string> ValueFormatProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, string>(nameof(ValueFormat), "{0:0.0}", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<string?> DisplayTextProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, string?>(nameof(DisplayText), defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// When true, the value arc grows from the position of zero instead of from Minimum.
    /// </summary>
    public static readonly StyledProperty<bool> IsBipolarProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, bool>(nameof(IsBipolar), defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// Parsed on every render; text that does not parse falls back to the same default colour.
    /// </summary>
    public static readonly StyledProperty<string> AccentColorHexProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, string>(nameof(AccentColorHex), "#38BDF8", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<double> KnobDiameterProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(KnobDiameter), 42d, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    static ConsoleKnobControl()
    {
        // Every property that changes the drawing is listed, including IsEnabled, which drives the
        // dimmed opacity. DefaultValue is left out because it is never drawn.
        AffectsRender<ConsoleKnobControl>(ValueProperty, MinimumProperty, MaximumProperty,
            LabelProperty, ValueFormatProperty, DisplayTextProperty, IsBipolarProperty,
            AccentColorHexProperty, KnobDiameterProperty, InputElement.IsEnabledProperty);
    }

    private bool _isDragging;
    private bool _isHover;
    private double _lastPointerY;
    /// <summary>
    /// Drag position kept in 0–1 space and clamped on each move, so pulling past an end and
    /// reversing moves the knob again at once.
    /// </summary>
    private double _dragNorm;
    /// <summary>
    /// Starting at MinValue means the first press can never count as the second half of a double
    /// press.
    /// </summary>
    private DateTime _lastClickUtc = DateTime.MinValue;

    public ConsoleKnobControl()
    {
        Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
        MinWidth = 66;
        MinHeight = 76;
    }

    public double Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Minimum { get => GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public double Maximum { get => GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public double DefaultValue { get => GetValue(DefaultValueProperty); set => SetValue(DefaultValueProperty, value); }
    public string Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public string ValueFormat { get => GetValue(ValueFormatProperty); set => SetValue(ValueFormatProperty, value); }
    public string? DisplayText { get => GetValue(DisplayTextProperty); set => SetValue(DisplayTextProperty, value); }
    public bool IsBipolar { get => GetValue(IsBipolarProperty); set => SetValue(IsBipolarProperty, value); }
    public string AccentColorHex { get => GetValue(AccentColorHexProperty); set => SetValue(AccentColorHexProperty, value); }
    public double KnobDiameter { get => GetValue(KnobDiameterProperty); set => SetValue(KnobDiameterProperty, value); }

    protected override Size MeasureOverride(Size availableSize)
    {
        double d = KnobDiameter;
        // With the default diameter 42, this gives width max(66, 68) = 68 and height 76, which
        // matches the minimum sizes set in the constructor.
        double w = Math.Max(d + 24d, 68);
        double h = d + 34d;
        return new Size(w, h);
    }

    private double ValueToNorm(double val)
    {
        double range = Maximum - Minimum;
        // A zero-width range has no meaningful position, so it reports 0 instead of dividing by
        // zero. Values outside the range are clamped, so the arc and indicator stop at the ends.
        if (Math.Abs(range) < 1e-9) return 0;
        return Math.Clamp((val - Minimum) / range, 0, 1);
    }

    private void SetFromNorm(double norm)
    {
        double n = Math.Clamp(norm, 0, 1);
        double val = Minimum + n * (Maximum - Minimum);
        // SetCurrentValue changes the value without removing an existing binding, so a TwoWay
        // binding still carries the new value back to its source.
        SetCurrentValue(ValueProperty, val);
    }

    protected override void OnPointerEntered(PointerEventArgs e)
    {
        base.OnPointerEntered(e);
        _isHover = true;
        InvalidateVisual();
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        _isHover = false;
        InvalidateVisual();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Only the left button starts a drag or a reset, and nothing reacts while disabled.
        if (!IsEnabled || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;

        var now = DateTime.UtcNow;
        // Two presses within 320 ms reset to DefaultValue instead of starting a drag. The first
        // press of the pair has already started and ended a normal drag.
        if ((now - _lastClickUtc).TotalMilliseconds <= 320)
        {
            // Clearing the timestamp stops a third quick press from counting as another double
            // press.
            _lastClickUtc = DateTime.MinValue;
            SetCurrentValue(ValueProperty, Math.Clamp(DefaultValue, Minimum, Maximum));
            e.Handled = true;
            return;
        }
        _lastClickUtc = now;

        _isDragging = true;
        _lastPointerY = e.GetPosition(this).Y;
        // The drag is seeded from the current value, so grabbing the knob never makes it jump.
        _dragNorm = ValueToNorm(Value);
        // Capture keeps move and release events arriving after the pointer leaves the control's
        // bounds.
        e.Pointer.Capture(this);
        e.Handled = true;
        InvalidateVisual();
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (!_isDragging || !IsEnabled) return;

        var p = e.GetPosition(this);
        // Pointer Y grows downward, so moving up gives a positive delta and raises the value.
        double dy = _lastPointerY - p.Y;
        _lastPointerY = p.Y;

        double mul = e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? 0.18 : 1.0;
        double sens = 145.0;
        // 145 px of travel covers the full range. With Shift the factor of 0.18 stretches this to
        // about 806 px; for example, a 29 px upward move adds 0.2 normally or 0.036 with Shift.
        _dragNorm = Math.Clamp(_dragNorm + (dy / sens) * mul, 0, 1);
        SetFromNorm(_dragNorm);
        e.Handled = true;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_isDragging)
        {
            _isDragging = false;
            // Releasing capture here pairs with the capture taken on press. Releases that arrive
            // when no drag is active are ignored.
            e.Pointer.Capture(null);
            InvalidateVisual();
        }
    }

    // A capture lost without a release (the window loses focus mid-drag) also ends the drag.
    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        _isDragging = false;
        InvalidateVisual();
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        if (!IsEnabled) return;
        double step = e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? 0.008 : 0.03;
        // Only the sign of the wheel delta is used, so every notch moves 3% of the range (about 34
        // notches end to end) or 0.8% with Shift.
        SetFromNorm(ValueToNorm(Value) + (e.Delta.Y > 0 ? step : -step));
        e.Handled = true;
    }

    public override void Render(DrawingContext context)
    {
        double w = Bounds.Width;
        double h = Bounds.Height;
        // Below this size the layout offsets would overlap, so nothing is drawn at all.
        if (w < 30 || h < 40) return;

        double opacity = IsEnabled ? 1.0 : 0.42;
        using var pushed = context.PushOpacity(opacity);

        if (!Color.TryParse(AccentColorHex, out var accent))
            accent = Color.Parse("#38BDF8");

        var inkTypeface = new Typeface("Inter", FontStyle.Normal, FontWeight.SemiBold, FontStretch.Normal);
        var valueTypeface = new Typeface("Inter", FontStyle.Normal, FontWeight.Bold, FontStretch.Normal);

        if (!string.IsNullOrWhiteSpace(Label))
        {
            var lf = new FormattedText(Label.ToUpperInvariant(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, inkTypeface, 9.0,
                new SolidColorBrush(Color.Parse("#8EA0BA"), 1.0));
            context.DrawText(lf, new Point((w - lf.Width) * 0.5, 0));
        }

        // The knob radius shrinks to fit the control while leaving room for the label above and
        // the readout below. At 68×76 with diameter 42, min(42, 52, 44) / 2 gives r = 21.
        double r = Math.Min(KnobDiameter, Math.Min(w - 16d, h - 32d)) * 0.5;
        // 14 px is reserved for the label. With r = 21 the centre sits at y = 38.
        var center = new Point(w * 0.5, 14d + r + 3d);

        double tickInner = r + 6.5;
        double minorTickOuter = r + 4.0;
        double majorTickOuter = r + 2.8;

        var tickPen = new Pen(new SolidColorBrush(Color.Parse("#3A4A66"), 1.0), 1.0);
        var tickMajorPen = new Pen(new SolidColorBrush(Color.Parse("#64748B"), 1.0), 1.3);

        const int steps = 10;
        for (int i = 0; i <= steps; i++)
        {
            double deg = 135.0 + 270.0 * (i / (double)steps);
            double rad = deg * Math.PI / 180.0;
            double cos = Math.Cos(rad), sin = Math.Sin(rad);
            // Eleven ticks sit 27° apart; the two ends and the middle one, at the top, are drawn
            // as major.
            bool major = i == 0 || i == steps / 2 || i == steps;
            // Every tick ends at r+6.5. Major ticks start at r+2.8 and minor ones at r+4.0, so
            // major ticks are longer, 3.7 px against 2.5 px.
            double outer = major ? majorTickOuter : minorTickOuter;
            context.DrawLine(major ? tickMajorPen : tickPen,
                new Point(center.X + cos * outer, center.Y + sin * outer),
                new Point(center.X + cos * tickInner, center.Y + sin * tickInner));
        }

        // Track
        double trackR = r + 3.2;
        var trackPen = new Pen(new SolidColorBrush(Color.Parse("#192233"), 1.0), 2.6)
        {
            LineCap = PenLineCap.Round,
        };
        // 135° to 405° is the full sweep; 405° is the same direction as 45°.
        DrawArc(context, center, trackR, 135.0, 405.0, trackPen);

        // Value arc
        double norm = ValueToNorm(Value);
        double valDeg = 135.0 + norm * 270.0;
        // With Minimum −12 and Maximum 12, zero maps to 0.5, so the arc starts at 270°, straight
        // up. If zero is outside the range, ValueToNorm clamps it to the nearer end.
        double startArc = IsBipolar ? 135.0 + ValueToNorm(0) * 270.0 : 135.0;

        // Arcs shorter than 0.6° are skipped, so the value sitting on the arc's start point draws
        // no round-capped dot.
        if (Math.Abs(valDeg - startArc) > 0.6)
        {
            var valPen = new Pen(new SolidColorBrush(Color.FromArgb(72, accent.R, accent.G, accent.B), 1.0), 5.4)
            {
                LineCap = PenLineCap.Round,
            };
            var valPenSoft = new Pen(new SolidColorBrush(accent, 1.0), 2.7) { LineCap = PenLineCap.Round };

            // The wide translucent pass (alpha 72) goes first and the narrow opaque pass over it,
            // giving the arc a glow. Min and Max let the bipolar arc run in either direction from
            // zero.
            DrawArc(context, center, trackR, Math.Min(startArc, valDeg), Math.Max(startArc, valDeg), valPen);
            DrawArc(context, center, trackR, Math.Min(startArc, valDeg), Math.Max(startArc, valDeg), valPenSoft);
        }

        // Knob body
        double bodyR = r;
        // A dark disc offset 2.2 px downward forms a drop shadow behind the body.
        context.DrawEllipse(new SolidColorBrush(Color.FromArgb(0x8C, 0x02, 0x05, 0x0B), 1.0),
            null,
            new Point(center.X, center.Y + 2.2),
            bodyR + 0.5, bodyR + 0.5);

        var metalGrad = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
        };
        metalGrad.GradientStops.Add(new GradientStop(Color.Parse("#36435A"), 0.0));
        metalGrad.GradientStops.Add(new GradientStop(Color.Parse("#141B29"), 0.55));
        metalGrad.GradientStops.Add(new GradientStop(Color.Parse("#090D16"), 1.0));

        // The rim takes the accent colour on hover or drag and thickens to 1.5 px while dragging.
        var ringColor = _isDragging || _isHover ? accent : Color.Parse("#2B374E");
        context.DrawEllipse(metalGrad, new Pen(new SolidColorBrush(ringColor, 1.0), _isDragging ? 1.5 : 1.0), center, bodyR, bodyR);

        // Cap
        double capR = bodyR * 0.78;
        var capGrad = new RadialGradientBrush
        {
            Center = new RelativePoint(0.35, 0.28, RelativeUnit.Relative),
            GradientOrigin = new RelativePoint(0.35, 0.28, RelativeUnit.Relative),
            RadiusX = new RelativeScalar(0.85, RelativeUnit.Relative),
            RadiusY = new RelativeScalar(0.85, RelativeUnit.Relative),
        };
        capGrad.GradientStops.Add(new GradientStop(Color.Parse("#3F4E68"), 0.0));
        capGrad.GradientStops.Add(new GradientStop(Color.Parse("#1F293B"), 0.52));
        capGrad.GradientStops.Add(new GradientStop(Color.Parse("#111827"), 1.0));

        context.DrawEllipse(capGrad,
            new Pen(new SolidColorBrush(Color.FromArgb(130, 148, 163, 184), 1.0), 0.8),
            center, capR, capR);

        // Indicator line
        double indRad = valDeg * Math.PI / 180.0;
        // The indicator runs from 28% to 88% of the cap radius along the same angle as the end of
        // the value arc.
        var ind1 = new Point(center.X + Math.Cos(indRad) * (capR * 0.28), center.Y + Math.Sin(indRad) * (capR * 0.28));
        var ind2 = new Point(center.X + Math.Cos(indRad) * (capR * 0.88), center.Y + Math.Sin(indRad) * (capR * 0.88));
        context.DrawLine(new Pen(new SolidColorBrush(accent, 1.0), 2.3) { LineCap = PenLineCap.Round }, ind1, ind2);

        // Value readout capsule
        string txt = !string.IsNullOrEmpty(DisplayText)
            ? DisplayText
            : string.Format(CultureInfo.CurrentCulture, ValueFormat, Value);

        // The readout turns white while dragging and otherwise uses the accent colour.
        var vf = new FormattedText(txt, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            valueTypeface, 10.0, new SolidColorBrush(_isDragging ? Color.Parse("#FFFFFF") : accent, 1.0));

        // At least 44 px wide so short readouts keep a steady capsule, and never wider than the
        // control.
        double capsuleW = Math.Clamp(vf.Width + 10, 44, w - 2);
        double capsuleH = 15.0;
        // The capsule sits 5.5 px below the knob but is pulled up so it stays inside the bounds.
        // At 68×76 with r = 21, min(61, 64.5) gives 61.
        double capsuleY = Math.Min(h - capsuleH, center.Y + r + 5.5);
        var capsule = new Rect((w - capsuleW) * 0.5, capsuleY, capsuleW, capsuleH);
        context.DrawRectangle(new SolidColorBrush(Color.Parse("#080C14"), 1.0),
            new Pen(new SolidColorBrush(Color.Parse("#1E293B"), 1.0), 1.0), capsule, 3.5, 3.5);
        // The text is centred in the capsule and nudged up half a pixel.
        context.DrawText(vf, new Point((w - vf.Width) * 0.5, capsuleY + (capsuleH - vf.Height) * 0.5 - 0.5));
    }

    /// <summary>
    /// The arc is approximated with straight segments in a single open, unfilled figure, so only
    /// the pen's stroke and round caps appear.
    /// </summary>
    private static void DrawArc(DrawingContext ctx, Point center, double radius, double startDeg, double endDeg, Pen pen)
    {
        // One segment per 7.5°, but never fewer than 8. The full 270° track gets 36 segments, and
        // any span of 60° or less gets 8.
        int segs = Math.Max(8, (int)Math.Ceiling(Math.Abs(endDeg - startDeg) / 7.5));
        var geo = new StreamGeometry();
        using (var gc = geo.Open())
        {
            for (int i = 0; i <= segs; i++)
            {
                double deg = startDeg + (endDeg - startDeg) * (i / (double)segs);
                double rad = deg * Math.PI / 180.0;
                var p = new Point(center.X + Math.Cos(rad) * radius, center.Y + Math.Sin(rad) * radius);
                // The false argument leaves the figure unfilled; LineTo's true makes each segment
                // stroked.
                if (i == 0) gc.BeginFigure(p, false);
                else gc.LineTo(p, true);
            }
            gc.EndFigure(false);
        }
        ctx.DrawGeometry(null, pen, geo);
    }
}
