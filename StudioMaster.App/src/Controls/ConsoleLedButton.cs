/*
 * Draws a latching toggle entirely in Render: a rounded outer cell, a gradient body, a round
 * indicator at the left and an uppercase bold caption in the remaining width. The checked state is
 * a two-way styled property that a left press flips. Hover is tracked in a private flag, and a
 * change to hover, check state, label, colour or enabled state repaints the control.
 * MeasureOverride sizes the width from the same caption text and font that Render draws, so the
 * two must keep matching font settings for the caption to fit.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;

namespace StudioMaster.App.Controls;

/// <summary>
/// Rack-style latching switch: backlit lens + rectangular body.
/// </summary>
public sealed class ConsoleLedButton : Control
{
    /// <summary>
    /// Binds two-way by default, so a value changed by a click flows back to a bound source without
    /// an explicit binding mode.
    /// </summary>
    public static readonly StyledProperty<bool> IsCheckedProperty =
        AvaloniaProperty.Register<ConsoleLedButton, bool>(nameof(IsChecked), defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<ConsoleLedButton, string>(nameof(Label), defaultValue: "IN");

    public static readonly StyledProperty<string> LedColorHexProperty =
        AvaloniaProperty.Register<ConsoleLedButton, string>(nameof(LedColorHex), defaultValue: "#10B981");

    /// <summary>
    /// Hover is a plain field rather than a styled property, so the pointer handlers must call
    /// InvalidateVisual themselves to repaint the border colour.
    /// </summary>
    private bool _isHover;

    public ConsoleLedButton()
    {
        Cursor = new Cursor(StandardCursorType.Hand);
        Height = 23;
    }

    static ConsoleLedButton()
    {
        // Any change to these properties requests a repaint; IsEnabled is included because Render
        // dims the whole control when disabled.
        AffectsRender<ConsoleLedButton>(IsCheckedProperty, LabelProperty, LedColorHexProperty, IsEnabledProperty);
        // The width comes from the caption, so a new label is measured again.
        AffectsMeasure<ConsoleLedButton>(LabelProperty);
    }

    public bool IsChecked
    {
        get => GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    public string Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string LedColorHex
    {
        get => GetValue(LedColorHexProperty);
        set => SetValue(LedColorHexProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var ft = new FormattedText(
            Label.ToUpperInvariant(),
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            new Typeface("Inter", FontStyle.Normal, FontWeight.Bold),
            9.5,
            Brushes.White);
        // Caption width plus 28 px for the dot and margins, never under 52; a 30 px caption gives
        // 58, a 20 px caption gives 48 and is raised to 52.
        var w = Math.Max(52d, ft.Width + 28);
        return new Size(w, 23);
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
        // Only a left press on an enabled control toggles; other presses are left unhandled.
        if (!IsEnabled || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }

        // SetCurrentValue changes the value without replacing a binding or style setter, so a
        // two-way binding stays attached and receives the new value.
        SetCurrentValue(IsCheckedProperty, !IsChecked);
        e.Handled = true;
    }

    public override void Render(DrawingContext context)
    {
        var w = Bounds.Width;
        var h = Bounds.Height;
        // Below 20 by 14 nothing is drawn, since the insets and the dot centred 10.5 px in would
        // not fit.
        if (w < 20 || h < 14)
        {
            return;
        }

        // The opacity applies to everything drawn until the end of the method; a disabled control
        // draws at 0.42.
        using var _ = context.PushOpacity(IsEnabled ? 1 : 0.42);

        // An unparseable LedColorHex falls back to the property's default green instead of
        // throwing.
        var led = Color.TryParse(LedColorHex, out var parsed) ? parsed : Color.Parse("#10B981");
        var cell = new Rect(0, 0, w, h);
        context.DrawRectangle(
            new SolidColorBrush(Color.Parse("#070B12")),
            new Pen(new SolidColorBrush(_isHover ? Color.Parse("#3B4D6E") : Color.Parse("#212D42")), 1),
            cell,
            5,
            5);

        // Inset 1.5 px so the body sits inside the outer cell's 1 px border.
        var body = new Rect(1.5, 1.5, w - 3, h - 3);
        var shell = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative)
        };
        shell.GradientStops.Add(new GradientStop(
            IsChecked ? Color.Parse("#1E293D") : Color.Parse("#1A2233"), 0));
        shell.GradientStops.Add(new GradientStop(
            IsChecked ? Color.Parse("#121A28") : Color.Parse("#111723"), 1));
        context.DrawRectangle(
            shell,
            new Pen(
                new SolidColorBrush(
                    IsChecked ? Color.FromArgb(0xAA, led.R, led.G, led.B) : Color.Parse("#2B3850"),
                    1),
                1),
            body,
            4,
            4);

        var dotCenter = new Point(10.5, h * 0.5);
        // Checked draws a translucent halo of radius 6.2 beneath a solid 3.2 radius dot with a
        // thin white rim; unchecked draws a dim unlit dot of radius 3.
        if (IsChecked)
        {
            context.DrawEllipse(
                new SolidColorBrush(Color.FromArgb(75, led.R, led.G, led.B)),
                null,
                dotCenter,
                6.2,
                6.2);
            context.DrawEllipse(
                new SolidColorBrush(led),
                new Pen(new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)), 0.6),
                dotCenter,
                3.2,
                3.2);
        }
        else
        {
            context.DrawEllipse(
                new SolidColorBrush(Color.Parse("#1F2A3E")),
                new Pen(new SolidColorBrush(Color.Parse("#334155")), 0.8),
                dotCenter,
                3,
                3);
        }

        var caption = new FormattedText(
            Label.ToUpperInvariant(),
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            new Typeface("Inter", FontStyle.Normal, FontWeight.Bold),
            9.5,
            new SolidColorBrush(IsChecked ? Color.Parse("#F8FAFC") : Color.Parse("#8EA0BA")));
        // The caption starts 19 px in, right of the dot, and is centred in the width minus 24;
        // with w 58 and a 30 px caption, x = 19 + (58 - 24 - 30) * 0.5 = 21, and a wider caption
        // clamps the offset to 0.
        var tx = 19d + Math.Max(0, (w - 24 - caption.Width) * 0.5);
        // Centred vertically, then raised half a pixel.
        var ty = (h - caption.Height) * 0.5 - 0.5;
        context.DrawText(caption, new Point(tx, ty));
    }
}
