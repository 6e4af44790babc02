/*
 * A horizontal fader that draws its own track, scale ticks, fill and thumb, and maps pointer drag
 * and mouse wheel onto `Value` between `Minimum` and `Maximum`. Pointer X and the drawn thumb
 * share the same geometry: an 11-unit inset at each end and a track width of `Bounds.Width - 22`,
 * with at least 10. A left press starts a drag and captures the pointer; moves update the value
 * until release. A second press within 320 ms resets to `DefaultValue`. `IsBipolar` fills from the
 * position of zero instead of from the left end.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace StudioMaster.App.Controls;

public sealed class ConsoleFaderControl : Control
{
    /// <summary>
    /// Two-way by default, so drag and wheel changes flow back to a bound view-model property.
    /// </summary>
    public static readonly StyledProperty<double> ValueProperty =
        AvaloniaProperty.Register<ConsoleFaderControl, double>(nameof(Value), 0, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<double> MinimumProperty =
        AvaloniaProperty.Register<ConsoleFaderControl, double>(nameof(Minimum), 0);

    public static readonly StyledProperty<double> MaximumProperty =
        AvaloniaProperty.Register<ConsoleFaderControl, double>(nameof(Maximum), 1);

    public static readonly StyledProperty<double> DefaultValueProperty =
        AvaloniaProperty.Register<ConsoleFaderControl, double>(nameof(DefaultValue), 0);

    public static readonly StyledProperty<bool> IsBipolarProperty =
        AvaloniaProperty.Register<ConsoleFaderControl, bool>(nameof(IsBipolar), false);

    public static readonly StyledProperty<string?> AccentColorHexProperty =
        AvaloniaProperty.Register<ConsoleFaderControl, string?>(nameof(AccentColorHex), "#38BDF8");

    static ConsoleFaderControl()
    {
        // Redraw whenever a property that affects the fader's appearance changes.
        AffectsRender<ConsoleFaderControl>(
            ValueProperty,
            MinimumProperty,
            MaximumProperty,
            IsBipolarProperty,
            AccentColorHexProperty,
            IsEnabledProperty);
    }

    /// <summary>
    /// `_isDragging` and `_isHover` only affect drawing and drag handling; `_lastClickUtc` is the
    /// time of the last press that began a drag, used for double-click detection.
    /// </summary>
    private bool _isDragging;
    private bool _isHover;
    private DateTime _lastClickUtc = DateTime.MinValue;

    public ConsoleFaderControl()
    {
        Cursor = new Cursor(StandardCursorType.Hand);
        Height = 22;
        MinHeight = 20;
    }

    public double Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double Minimum
    {
        get => GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public double Maximum
    {
        get => GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public double DefaultValue
    {
        get => GetValue(DefaultValueProperty);
        set => SetValue(DefaultValueProperty, value);
    }

    public bool IsBipolar
    {
        get => GetValue(IsBipolarProperty);
        set => SetValue(IsBipolarProperty, value);
    }

    public string? AccentColorHex
    {
        get => GetValue(AccentColorHexProperty);
        set => SetValue(AccentColorHexProperty, value);
    }

    /// <summary>
    /// Maps a value to 0..1 across the range, clamped; e.g. range -12..12 and value 6 give 18/24 =
    /// 0.75. A range of almost zero width returns 0 rather than dividing by it.
    /// </summary>
    private double ValueToNorm(double v)
    {
        var rangeSpan = Maximum - Minimum;
        if (Math.Abs(rangeSpan) < 1e-9) return 0;
        return Math.Clamp((v - Minimum) / rangeSpan, 0, 1);
    }

    private void UpdateFromPointerX(double x)
    {
        // Uses the same inset and width as `Render`, so the thumb follows the pointer; e.g. width
        // 222 gives track 200, and X = 111 maps to norm 0.5.
        var trackWidth = Math.Max(10, Bounds.Width - 22);
        var norm = Math.Clamp((x - 11) / trackWidth, 0, 1);
        var newVal = Minimum + norm * (Maximum - Minimum);
        // `SetCurrentValue` changes the value without replacing a binding set on the property.
        SetCurrentValue(ValueProperty, newVal);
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
        // Only left-button presses on an enabled fader are handled; other presses pass through.
        if (!IsEnabled || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return;

        // Double click to reset to default
        var now = DateTime.UtcNow;
        if ((now - _lastClickUtc).TotalMilliseconds <= 320)
        {
            // Clearing the timestamp means a third quick press starts a new drag rather than
            // resetting again.
            _lastClickUtc = DateTime.MinValue;
            // The default is clamped, so a default outside the range resets to the nearest end.
            SetCurrentValue(ValueProperty, Math.Clamp(DefaultValue, Minimum, Maximum));
            e.Handled = true;
            return;
        }

        _lastClickUtc = now;
        _isDragging = true;
        UpdateFromPointerX(e.GetPosition(this).X);
        // Capture keeps move and release events coming while the pointer is dragged outside the
        // control.
        e.Pointer.Capture(this);
        e.Handled = true;
        InvalidateVisual();
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (!_isDragging || !IsEnabled) return;

        UpdateFromPointerX(e.GetPosition(this).X);
        e.Handled = true;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_isDragging)
        {
            _isDragging = false;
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

        // The step is a fraction of the whole range: 3.5 %, or 1 % with Shift; on range -12..12
        // that is 0.84 or 0.24 per notch.
        double step = e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? 0.010 : 0.035;
        // A positive vertical delta moves up; anything else moves down, and the result stays
        // within the range.
        double normal = Math.Clamp(ValueToNorm(Value) + (e.Delta.Y > 0 ? step : -step), 0, 1);
        SetCurrentValue(ValueProperty, Minimum + normal * (Maximum - Minimum));
        e.Handled = true;
    }

    public override void Render(DrawingContext context)
    {
        var width = Bounds.Width;
        var height = Bounds.Height;
        // Too small to lay out the ticks, track and thumb, so nothing is drawn.
        if (width < 30 || height < 14) return;

        // A disabled fader is drawn at 42 % opacity; the `using` pops the opacity at the end of
        // `Render`.
        using var opacityState = context.PushOpacity(IsEnabled ? 1d : 0.42);

        // A missing or unparsable accent string falls back to the same colour as the property
        // default.
        var accent = Color.TryParse(AccentColorHex, out var parsedAccent) ? parsedAccent : Color.Parse("#38BDF8");
        
        var x0 = 11.0;
        var trackWidth = Math.Max(10, width - 22);
        var cy = height * 0.5;

        // Draw fixed precision scale ticks
        var tickPen = new Pen(new SolidColorBrush(Color.Parse("#2C3A52"), 1), 1);
        var majorTickPen = new Pen(new SolidColorBrush(Color.Parse("#546887"), 1), 1.2);
        // Eleven ticks split the track into tenths; the two ends and the middle get the longer,
        // brighter pen.
        for (int i = 0; i <= 10; i++)
        {
            var tx = x0 + (i / 10.0) * trackWidth;
            var isMajor = (i == 0 || i == 5 || i == 10);
            var p = isMajor ? majorTickPen : tickPen;
            var len = isMajor ? 3.5 : 2.2;
            context.DrawLine(p, new Point(tx, cy - 4.5 - len), new Point(tx, cy - 4.5));
            context.DrawLine(p, new Point(tx, cy + 4.5), new Point(tx, cy + 4.5 + len));
        }

        // --- Fader Track ---
        var trackRect = new Rect(x0, cy - 2.5, trackWidth, 5);
        context.DrawRectangle(
            new SolidColorBrush(Color.Parse("#060910"), 1),
            new Pen(new SolidColorBrush(Color.Parse("#222F45"), 1), 1),
            trackRect,
            2.5, 2.5);

        var normVal = ValueToNorm(Value);
        var xVal = x0 + normVal * trackWidth;

        // Fill coloring logic
        double fillX1 = x0;
        double fillX2 = xVal;
        if (IsBipolar)
        {
            // The fill runs between zero's position and the value, e.g. range -12..12 puts zero at
            // the centre, so value 6 fills from 50 % to 75 %. When zero lies outside the range,
            // the fill starts from the nearer end.
            var xCenter = x0 + ValueToNorm(0d) * trackWidth;
            fillX1 = Math.Min(xCenter, xVal);
            fillX2 = Math.Max(xCenter, xVal);
        }

        var fillW = Math.Abs(fillX2 - fillX1);
        // A fill 1 unit wide or less is skipped, so no sliver shows at the start point.
        if (fillW > 1)
        {
            // soft colored background fill
            context.DrawRectangle(
                new SolidColorBrush(Color.FromArgb(95, accent.R, accent.G, accent.B), 1),
                null,
                new Rect(fillX1, cy - 3.2, fillW, 6.4),
                3, 3);
            
            // core colored track fill
            context.DrawRectangle(
                new SolidColorBrush(accent, 1),
                null,
                new Rect(fillX1, cy - 1.6, fillW, 3.2),
                1.6, 1.6);
        }

        // --- Slider Thumb ---
        var thumbH = Math.Min(16.0, height - 2.0);
        // The thumb is 20 wide, centred on the value; at norm 0 it spans X 1 to 21, so it stays
        // inside the 11-unit inset.
        var thumbW = 20.0;
        var thumbRect = new Rect(xVal - thumbW * 0.5, cy - thumbH * 0.5, thumbW, thumbH);

        // Drop-shadow
        context.DrawRectangle(
            new SolidColorBrush(Color.FromArgb(145, 2, 5, 11), 1),
            null,
            new Rect(thumbRect.X + 0.5, thumbRect.Y + 1.5, thumbRect.Width, thumbRect.Height),
            3.5, 3.5);

        // Thumb gradient brush (metallic slate / 3D rounded aesthetic)
        var thumbBrush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
            GradientStops =
            {
                new GradientStop(Color.Parse("#3B4A63"), 0),
                new GradientStop(Color.Parse("#1A2334"), 0.45),
                new GradientStop(Color.Parse("#141C2B"), 0.55),
                new GradientStop(Color.Parse("#465874"), 1),
            },
        };

        // The thumb border takes the accent colour while hovered or dragged.
        var borderColor = (_isDragging || _isHover) ? accent : Color.Parse("#475569");
        context.DrawRectangle(
            thumbBrush,
            new Pen(new SolidColorBrush(borderColor, 1), 1.1),
            thumbRect,
            3.2, 3.2);

        // Precision Internal Ribbed Grooves
        var rimPen = new Pen(new SolidColorBrush(Color.FromArgb(120, 15, 23, 42), 1), 1);
        context.DrawLine(rimPen, new Point(xVal - 4.5, thumbRect.Top + 2.5), new Point(xVal - 4.5, thumbRect.Bottom - 2.5));
        context.DrawLine(rimPen, new Point(xVal + 4.5, thumbRect.Top + 2.5), new Point(xVal + 4.5, thumbRect.Bottom - 2.5));
        
        // Precision centered indicator line (pure white while dragging)
        var indicatorColor = _isDragging ? Color.Parse("#FFFFFF") : accent;
        // The centre line marks the exact value position and turns white during a drag.
        context.DrawLine(
            new Pen(new SolidColorBrush(indicatorColor, 1), 1.8),
            new Point(xVal, thumbRect.Top + 2),
            new Point(xVal, thumbRect.Bottom - 2));
    }
}
