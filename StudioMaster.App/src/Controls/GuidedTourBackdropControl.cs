/*
 * Paints a translucent dark layer over its whole bounds with a rounded hole around TargetRect,
 * then outlines the hole with a wide faint ring and a thin bright edge. A change to TargetRect
 * repaints the control. TargetRect is used as-is in this control's own coordinate space, with no
 * translation. A target of 4 px or less in either dimension leaves the whole area darkened with no
 * hole.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace StudioMaster.App.Controls;

/// <summary>
/// Full window backdrop: darkens around a cut-out hole and draws a glow ring for <see cref="TargetRect"/> (main-window coords).
/// </summary>
public sealed class GuidedTourBackdropControl : Control
{
    public static readonly StyledProperty<Rect> TargetRectProperty =
        AvaloniaProperty.Register<GuidedTourBackdropControl, Rect>(nameof(TargetRect));

    public Rect TargetRect
    {
        get => GetValue(TargetRectProperty);
        set => SetValue(TargetRectProperty, value);
    }

    static GuidedTourBackdropControl()
    {
        AffectsRender<GuidedTourBackdropControl>(TargetRectProperty);
    }

    public override void Render(DrawingContext context)
    {
        var full = new Rect(0, 0, Bounds.Width, Bounds.Height);
        if (full.Width <= 0 || full.Height <= 0)
        {
            return;
        }

        var overlay = new SolidColorBrush(Color.FromArgb(182, 4, 7, 14), 1.0);

        var hole = TargetRect;
        if (hole.Width > 4 && hole.Height > 4)
        {
            var pad = 6d;
            // Pads the target by 6 px on each side, keeps the hole's origin at least 4 px in, and
            // caps its size at the bounds minus 8; a target at X 100 with width 50 gives X 94 and
            // width 62.
            var hr = new Rect(
                Math.Max(4, hole.X - pad),
                Math.Max(4, hole.Y - pad),
                Math.Min(full.Width - 8, hole.Width + pad * 2),
                Math.Min(full.Height - 8, hole.Height + pad * 2));

            var outer = new RectangleGeometry(full);
            var inner = new RectangleGeometry(hr, 10, 10);
            // Exclude subtracts the rounded hole from the full rectangle, so the fill covers only
            // the area around the hole.
            var combined = new CombinedGeometry(GeometryCombineMode.Exclude, outer, inner);

            context.DrawGeometry(overlay, null, combined);

            var ring = new Pen(
                new SolidColorBrush(Color.FromArgb(75, 56, 189, 248), 1),
                6,
                null,
                PenLineCap.Flat,
                PenLineJoin.Miter,
                10);
            // The 6 px pen is centred on the hole inflated by 2 px, so the ring spreads 3 px
            // either side of that outline.
            context.DrawRectangle(null, ring, hr.Inflate(2), 12, 12);

            var edge = new Pen(new SolidColorBrush(Color.Parse("#38BDF8"), 1), 2, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
            context.DrawRectangle(null, edge, hr, 10, 10);
        }
        else
        {
            context.DrawRectangle(overlay, null, full, 0, 0);
        }
    }
}
