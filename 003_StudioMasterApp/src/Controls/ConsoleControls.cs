/*
 * Two custom-drawn console controls that render everything in Render and share no state with each
 * other. The knob keeps Value inside Minimum..Maximum by working in a 0..1 normalised position:
 * drag, wheel and double-click all go through ValueToNorm and SetFromNorm or a clamp before
 * writing Value back with SetCurrentValue, and every render reads the same normalised position to
 * place the arc and pointer. The gain-reduction meter turns ValueDb as a fraction of MaxDb into a
 * count of lit segments. Both controls redraw whenever one of the properties passed to
 * AffectsRender changes.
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
/// High-fidelity pro knob: wide sweep, tick marks, value arc, interior shadow.
/// Drag up/down to adjust. Shift = fine. Double-click = reset.
/// </summary>
public sealed class ConsoleKnobControl : Control
{
    /// <summary>
    /// Two-way by default, so drags, wheel steps and resets flow back to a bound view-model
    /// property.
    /// </summary>
    public static readonly StyledProperty<double> ValueProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(Value), 0, defaultBindingMode: BindingMode.TwoWay);
    public static readonly StyledProperty<double> MinimumProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(Minimum), 0);
    public static readonly StyledProperty<double> MaximumProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(Maximum), 1);
    public static readonly StyledProperty<double> DefaultValueProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(DefaultValue), 0);
    public static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, string>(nameof(Label), string.Empty);
    public static readonly StyledProperty<string> ValueFormatProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, string>(nameof(ValueFormat), "{0:0.0}");
    public static readonly StyledProperty<string?> DisplayTextProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, string?>(nameof(DisplayText));
    public static readonly StyledProperty<bool> IsBipolarProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, bool>(nameof(IsBipolar));
    public static readonly StyledProperty<string> AccentColorHexProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, string>(nameof(AccentColorHex), "#38BDF8");
    public static readonly StyledProperty<double> KnobDiameterProperty =
        AvaloniaProperty.Register<ConsoleKnobControl, double>(nameof(KnobDiameter), 42);

    static ConsoleKnobControl()
    {
        // DefaultValue is missing from this list because it is only read on double-click and never
        // drawn.
        AffectsRender<ConsoleKnobControl>(
            ValueProperty, MinimumProperty, MaximumProperty, LabelProperty,
            ValueFormatProperty, DisplayTextProperty, IsBipolarProperty,
            AccentColorHexProperty, KnobDiameterProperty, IsEnabledProperty);
    }

    public ConsoleKnobControl()
    {
        Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
        // These minimums match what MeasureOverride returns for the default 42 px diameter in
        // height (76), and are two pixels short of its width (68).
        MinWidth = 66; MinHeight = 76;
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

    /// <summary>
    /// Ignores the available size and reserves room for the tick ring beside the cap and for the
    /// label and readout pill above and below it. With the default 42 px diameter: w = max(66, 68)
    /// = 68 and h = 76.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        var d = KnobDiameter;
        double w = Math.Max(d + 24, 68);
        double h = d + 34;
        return new Size(w, h);
    }

    /// <summary>
    /// Maps a value to 0..1 across the range. A near-zero range returns 0 rather than dividing by
    /// zero. Example: Minimum -12, Maximum 12, val 6 gives 18 / 24 = 0.75. Values outside the range
    /// are pinned to 0 or 1.
    /// </summary>
    private double ValueToNorm(double val)
    {
        var range = Maximum - Minimum;
        return Math.Abs(range) < 1e-9 ? 0 : Math.Clamp((val - Minimum) / range, 0.0, 1.0);
    }

    /// <summary>
    /// Inverse of ValueToNorm. SetCurrentValue changes Value while keeping any binding on it in
    /// place, where a plain local set would replace that binding.
    /// </summary>
    private void SetFromNorm(double norm)
    {
        var n = Math.Clamp(norm, 0.0, 1.0);
        var v = Minimum + n * (Maximum - Minimum);
        SetCurrentValue(ValueProperty, v);
    }

    // ── Interaction ───────────────────────────────────────────
    private bool _isDragging;
    private bool _isHover;
    private Point _dragStart;
    private double _dragStartNorm;
    /// <summary>
    /// Time of the last press that started a drag. MinValue makes the first press after a reset
    /// never count as a double-click.
    /// </summary>
    private DateTime _lastClickUtc = DateTime.MinValue;

    protected override void OnPointerEntered(PointerEventArgs e) { base.OnPointerEntered(e); _isHover = true; InvalidateVisual(); }
    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        _isHover = false;
        InvalidateVisual();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (!IsEnabled || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        var now = DateTime.UtcNow;
        // A second left press within 320 ms of the previous one resets the value instead of
        // starting a drag. Clearing the timestamp stops a third quick press from resetting again.
        if ((now - _lastClickUtc).TotalMilliseconds <= 320)
        {
            _lastClickUtc = DateTime.MinValue;
            // DefaultValue is clamped so a default outside the range still lands on a valid value.
            SetCurrentValue(ValueProperty, Math.Clamp(DefaultValue, Minimum, Maximum));
            e.Handled = true;
            return;
        }
        _lastClickUtc = now;
        _isDragging = true;
        // The drag is measured from this press point and the norm it had, not step by step, so
        // dragging back to the start restores the starting value.
        _dragStart = e.GetPosition(this);
        _dragStartNorm = ValueToNorm(Value);
        // Capturing the pointer keeps move and release events arriving when the drag leaves the
        // control.
        e.Pointer.Capture(this);
        e.Handled = true;
        InvalidateVisual();
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (!_isDragging || !IsEnabled) return;
        var pos = e.GetPosition(this);
        // Screen Y grows downward, so moving up gives a positive dy and raises the value.
        double dy = _dragStart.Y - pos.Y;
        // Shift scales the whole offset from the press point, so toggling it mid-drag rescales the
        // change at once. Fine mode needs about 145 / 0.18 ≈ 806 px for the full range.
        double fine = e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? 0.18 : 1.0;
        // 145px sweep of drag = 100%
        const double pxPerFull = 145.0;
        // Example without Shift: a start norm of 0.5 and a 29 px upward drag give 0.5 + 29 / 145 =
        // 0.7.
        SetFromNorm(_dragStartNorm + (dy / pxPerFull) * fine);
        e.Handled = true;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (!_isDragging) return;
        _isDragging = false;
        // Releasing capture lets other controls receive the pointer again.
        e.Pointer.Capture(null);
        InvalidateVisual();
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        if (!IsEnabled) return;
        // Each wheel event moves a fixed 3 % of the range (0.8 % with Shift), whatever the size of
        // the delta. A zero vertical delta counts as a downward step.
        double step = e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? 0.008 : 0.030;
        SetFromNorm(ValueToNorm(Value) + (e.Delta.Y > 0 ? step : -step));
        e.Handled = true;
    }

    // ── Render ────────────────────────────────────────────────
    public override void Render(DrawingContext context)
    {
        var width = Bounds.Width;
        var height = Bounds.Height;
        // Too small to lay out the label, knob and pill, so nothing is drawn.
        if (width < 30 || height < 40) return;

        // All drawing below is dimmed when the control is disabled.
        double opacity = IsEnabled ? 1.0 : 0.42;
        using var _ = context.PushOpacity(opacity);

        Color accent;
        // An unparsable AccentColorHex falls back to the default accent rather than throwing.
        accent = Color.TryParse(AccentColorHex, out var c) ? c : Color.Parse("#38BDF8");

        var labelTypeface = new Typeface("Inter", FontStyle.Normal, FontWeight.SemiBold);
        var valueTypeface = new Typeface("Inter", FontStyle.Normal, FontWeight.Bold);

        if (!string.IsNullOrWhiteSpace(Label))
        {
            var label = new FormattedText(Label.ToUpperInvariant(), CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, labelTypeface, 9, new SolidColorBrush(Color.Parse("#8EA0BA")));
            // The label sits in a band at the top, centred horizontally, which the knob centre
            // allows for with its 14 px offset.
            context.DrawText(label, new Point((width - label.Width) * 0.5, 0));
        }

        // Knob geometry: area under the label
        double diameter = Math.Min(KnobDiameter, Math.Min(width - 16, height - 32));
        // With the default 68 x 76 size: diameter = min(42, 52, 44) = 42, radius 21, and the
        // centre lands at (34, 38).
        double radius = diameter * 0.5;
        double cx = width * 0.5;
        var center = new Point(cx, 14 + radius + 3);

        // sweep 135° → 405° (270° range, gap at bottom for flat console look)
        const double startDeg = 135;
        // Angles follow screen coordinates, where 0° points right and 90° points down. 135° is
        // lower-left, the sweep runs clockwise over the top (270°) and ends at 405°, which is 45°,
        // lower-right.
        const double sweepDeg = 270;

        // Tick ring
        double outerTick = radius + 6.5;
        double innerTickMajor = radius + 4.0;
        double innerTickMinor = radius + 2.8;
        var tickPen = new Pen(new SolidColorBrush(Color.Parse("#3A4A66")), 1.0);
        var majorPen = new Pen(new SolidColorBrush(Color.Parse("#64748B")), 1.3);
        // Eleven ticks, 27° apart. i = 5 lands at 270°, straight up.
        for (int i = 0; i <= 10; i++)
        {
            double ang = (startDeg + sweepDeg * (i / 10.0)) * Math.PI / 180.0;
            double cos = Math.Cos(ang), sin = Math.Sin(ang);
            bool isMajor = i is 0 or 5 or 10;
            // The three major ticks at both ends and the top start at radius + 2.8, so they run
            // 3.7 px long against 2.5 px for the other eight.
            double tickInner = isMajor ? innerTickMinor : innerTickMajor;
            context.DrawLine(isMajor ? majorPen : tickPen,
                new Point(center.X + cos * tickInner, center.Y + sin * tickInner),
                new Point(center.X + cos * outerTick, center.Y + sin * outerTick));
        }

        // Track arc
        double arcR = radius + 3.2;
        DrawArc(context, center, arcR, startDeg, startDeg + sweepDeg,
            new Pen(new SolidColorBrush(Color.Parse("#192233")), 2.6, lineCap: PenLineCap.Round));

        // Value arc (from min, or from zero for bipolar)
        double norm = ValueToNorm(Value);
        double valueDeg = startDeg + norm * sweepDeg;
        // A bipolar arc grows from the angle of value 0, and a unipolar arc grows from the start
        // of the sweep. Example: range -12..12 puts zero at norm 0.5, which is 270°. A value of 6
        // (norm 0.75) then draws 270° to 337.5°. If 0 lies outside the range, ValueToNorm pins it
        // to an end.
        double zeroDeg = IsBipolar ? startDeg + ValueToNorm(0) * sweepDeg : startDeg;
        // Spans under 0.6° are skipped, so a value at its origin shows no stray round-capped dot.
        if (Math.Abs(valueDeg - zeroDeg) > 0.6)
        {
            var glow = new Pen(new SolidColorBrush(Color.FromArgb(72, accent.R, accent.G, accent.B)), 5.4, lineCap: PenLineCap.Round);
            var pen = new Pen(new SolidColorBrush(accent), 2.7, lineCap: PenLineCap.Round);
            // The wide translucent pass at alpha 72 goes first so the thinner solid arc sits on
            // top of it.
            DrawArc(context, center, arcR, Math.Min(zeroDeg, valueDeg), Math.Max(zeroDeg, valueDeg), glow);
            DrawArc(context, center, arcR, Math.Min(zeroDeg, valueDeg), Math.Max(zeroDeg, valueDeg), pen);
        }

        // Knob body — outer shadow ring
        context.DrawEllipse(
            new SolidColorBrush(Color.FromArgb(140, 2, 5, 11)), null,
            new Point(center.X, center.Y + 2.2), radius + 0.5, radius + 0.5);

        // Dark brushed cap
        var capBrush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
        };
        capBrush.GradientStops.Add(new GradientStop(Color.Parse("#36435A"), 0.0));
        capBrush.GradientStops.Add(new GradientStop(Color.Parse("#141B29"), 0.55));
        capBrush.GradientStops.Add(new GradientStop(Color.Parse("#090D16"), 1.0));
        // The rim takes the accent colour while hovered or dragged, and a thicker pen while
        // dragged.
        var edge = (_isDragging || _isHover) ? accent : Color.Parse("#2B374E");
        context.DrawEllipse(capBrush,
            new Pen(new SolidColorBrush(edge), _isDragging ? 1.5 : 1.0), center, radius, radius);

        // Inner face (metallic)
        double inner = radius * 0.78;
        var faceBrush = new RadialGradientBrush
        {
            Center = new RelativePoint(0.35, 0.28, RelativeUnit.Relative),
            GradientOrigin = new RelativePoint(0.35, 0.28, RelativeUnit.Relative),
            RadiusX = new RelativeScalar(0.85, RelativeUnit.Relative),
            RadiusY = new RelativeScalar(0.85, RelativeUnit.Relative),
        };
        faceBrush.GradientStops.Add(new GradientStop(Color.Parse("#3F4E68"), 0.0));
        faceBrush.GradientStops.Add(new GradientStop(Color.Parse("#1F293B"), 0.52));
        faceBrush.GradientStops.Add(new GradientStop(Color.Parse("#111827"), 1.0));
        context.DrawEllipse(faceBrush,
            new Pen(new SolidColorBrush(Color.FromArgb(130, 148, 163, 184)), 0.8), center, inner, inner);

        // Pointer
        double ptrDeg = valueDeg * Math.PI / 180.0;
        // The pointer uses the same angle as the value arc's end and runs from 28 % to 88 % of the
        // face radius. With the default 21 px radius, the face radius is 16.38 px and the pointer
        // spans about 4.6 to 14.4 px from the centre.
        var p0 = new Point(center.X + Math.Cos(ptrDeg) * (inner * 0.28), center.Y + Math.Sin(ptrDeg) * (inner * 0.28));
        var p1 = new Point(center.X + Math.Cos(ptrDeg) * (inner * 0.88), center.Y + Math.Sin(ptrDeg) * (inner * 0.88));
        context.DrawLine(new Pen(new SolidColorBrush(accent), 2.3, lineCap: PenLineCap.Round), p0, p1);

        // Value readout
        string? shown = !string.IsNullOrEmpty(DisplayText) ? DisplayText : string.Format(CultureInfo.CurrentCulture, ValueFormat, Value);
        var text = new FormattedText(shown, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            valueTypeface, 10, new SolidColorBrush(_isDragging ? Color.Parse("#FFFFFF") : accent));
        // The pill adds 10 px around the text, with a 44 px floor and a ceiling of the control
        // width minus 2.
        double pillW = Math.Clamp(text.Width + 10, 44, width - 2);
        double pillH = 15;
        // The pill sits 5.5 px below the cap but is pulled up to stay inside the bounds. With the
        // default size, 38 + 21 + 5.5 = 64.5 is limited to 76 - 15 = 61.
        double pillY = Math.Min(height - pillH, center.Y + radius + 5.5);
        var pill = new Rect((width - pillW) * 0.5, pillY, pillW, pillH);
        context.DrawRectangle(
            new SolidColorBrush(Color.Parse("#080C14")),
            new Pen(new SolidColorBrush(Color.Parse("#1E293B"))), pill, rx: 3.5, ry: 3.5);
        context.DrawText(text, new Point((width - text.Width) * 0.5, pillY + (pillH - text.Height) * 0.5 - 0.5));
    }

    /// <summary>
    /// Approximates a circular arc with straight segments of at most 7.5°, using no fewer than
    /// eight segments. Example: a 270° track uses 36 segments (37 points). The figure is left open
    /// and unfilled, so only the pen stroke shows. Angles use the same screen convention as Render,
    /// and either order of start and end works.
    /// </summary>
    private static void DrawArc(DrawingContext ctx, Point center, double radius, double startDeg, double endDeg, Pen pen)
    {
        int steps = Math.Max(8, (int)Math.Ceiling(Math.Abs(endDeg - startDeg) / 7.5));
        var geo = new StreamGeometry();
        using (var sg = geo.Open())
        {
            for (int i = 0; i <= steps; i++)
            {
                double t = startDeg + (endDeg - startDeg) * (i / (double)steps);
                double rad = t * Math.PI / 180.0;
                var pt = new Point(center.X + Math.Cos(rad) * radius, center.Y + Math.Sin(rad) * radius);
                if (i == 0) sg.BeginFigure(pt, false);
                else sg.LineTo(pt);
            }
            sg.EndFigure(false);
        }
        ctx.DrawGeometry(null, pen, geo);
    }
}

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

        Color accent;
        accent = Color.TryParse(AccentColorHex, out var c) ? c : Color.Parse("#F59E0B");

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
