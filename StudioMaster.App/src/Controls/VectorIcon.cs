/*
 * Draws a Geometry defined in a square space of ViewBoxSize units, scaled uniformly to the
 * control's smaller side and centred along the other side. Fill and stroke are both optional, and
 * changing any of the five properties redraws the icon.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace StudioMaster.App.Controls;

/// <summary>
/// Vector icon renderer — draws geometry paths instead of rasterized glyphs.
/// </summary>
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
        AvaloniaProperty.Register<VectorIcon, double>(nameof(ViewBoxSize), 24.0);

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

    static VectorIcon()
    {
        AffectsRender<VectorIcon>(DataProperty, StrokeProperty, FillProperty,
                                  StrokeThicknessProperty, ViewBoxSizeProperty);
    }

    public override void Render(DrawingContext context)
    {
        var geometry = Data;
        // Without geometry, with an empty area or with a non-positive view box, nothing is drawn;
        // this also keeps the scale division below positive and finite.
        if (geometry is null || Bounds.Width <= 0 || Bounds.Height <= 0 || ViewBoxSize <= 0)
            return;

        // With 48 x 32 bounds and a 24-unit view box, scale is 32 / 24 ≈ 1.33, dx = (48 - 32) / 2
        // = 8 and dy = 0.
        double scale = Math.Min(Bounds.Width, Bounds.Height) / ViewBoxSize;
        double dx = (Bounds.Width  - ViewBoxSize * scale) * 0.5;
        double dy = (Bounds.Height - ViewBoxSize * scale) * 0.5;

        // With no Stroke there is no pen, so only Fill is drawn. Round caps and joins soften the
        // ends of open paths.
        var pen = Stroke is not null
            ? new Pen(Stroke, StrokeThickness,
                      lineCap: PenLineCap.Round,
                      lineJoin: PenLineJoin.Round)
            : null;

        // The scale is applied before the translation, so dx and dy stay in pixels. Because the
        // pen draws inside the transform, StrokeThickness is in view-box units: 1.8 becomes 2.4 px
        // at scale 1.33.
        using (context.PushTransform(
                    Matrix.CreateScale(scale, scale) *
                    Matrix.CreateTranslation(dx, dy)))
        {
            context.DrawGeometry(Fill, pen, geometry);
        }
    }
}
