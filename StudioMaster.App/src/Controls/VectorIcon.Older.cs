/*
 * Draws one Geometry authored in a square space of ViewBoxSize units. It scales the geometry
 * uniformly to fit the control and centres it along whichever axis has spare room. Render reads
 * all five styled properties on each pass, and the static constructor registers them so that any
 * change triggers a redraw.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;

namespace StudioMaster.App.Controls;

public sealed class VectorIcon : Control
{
    public static readonly StyledProperty<Geometry?> DataProperty =
        AvaloniaProperty.Register<VectorIcon, Geometry?>(nameof(Data));

    public static readonly StyledProperty<IBrush?> StrokeProperty =
        AvaloniaProperty.Register<VectorIcon, IBrush?>(nameof(Stroke));

    public static readonly StyledProperty<IBrush?> FillProperty =
        AvaloniaProperty.Register<VectorIcon, IBrush?>(nameof(Fill));

    public static readonly StyledProperty<double> StrokeThicknessProperty =
        AvaloniaProperty.Register<VectorIcon, double>(nameof(StrokeThickness), 1.8);

    public static readonly StyledProperty<double> ViewBoxSizeProperty =
        AvaloniaProperty.Register<VectorIcon, double>(nameof(ViewBoxSize), 24d);

    static VectorIcon()
    {
        // Without this registration, changing Data or a brush after the first paint would leave
        // the old image on screen until something else invalidated the control.
        AffectsRender<VectorIcon>(
            DataProperty,
            StrokeProperty,
            FillProperty,
            StrokeThicknessProperty,
            ViewBoxSizeProperty);
    }

    public Geometry? Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    public IBrush? Stroke
    {
        get => GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    public IBrush? Fill
    {
        get => GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    public double StrokeThickness
    {
        get => GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    public double ViewBoxSize
    {
        get => GetValue(ViewBoxSizeProperty);
        set => SetValue(ViewBoxSizeProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        var geometry = Data;
        if (geometry is null || Bounds.Width <= 0 || Bounds.Height <= 0 || ViewBoxSize <= 0)
        {
            return;
        }

        // Scaling by the shorter side keeps the icon square: a 48×32 control with ViewBoxSize 24
        // gets scale 32/24 ≈ 1.33, a 32×32 drawing, dx 8 and dy 0.
        var scale = Math.Min(Bounds.Width, Bounds.Height) / ViewBoxSize;
        var dx = (Bounds.Width - ViewBoxSize * scale) * 0.5;
        var dy = (Bounds.Height - ViewBoxSize * scale) * 0.5;
        // With no Stroke the geometry is only filled. The pen is applied inside the transform, so
        // StrokeThickness is in view-box units and grows with the scale.
        var pen = Stroke is null ? null : new Pen(Stroke, StrokeThickness, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);

        // Scale applies first and translation second, so dx and dy stay in control pixels instead
        // of being scaled again.
        using (context.PushTransform(Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(dx, dy)))
        {
            context.DrawGeometry(Fill, pen, geometry);
        }
    }
}
