/*
 * Places a guided-tour hint card next to a highlighted element's rectangle. With no real target
 * the card is centred. Otherwise it goes on the first side where it fits inside the margin, trying
 * below, then above, left and right, and finally a fixed top-right spot. The result is then
 * clamped into the shell.
 */
namespace StudioMaster.App.GuidedTours;

public static class GuidedTourSpotlightLayout
{
    public static Avalonia.Point ComputeCardPosition(Avalonia.Rect targetRect, double shellWidth, double shellHeight, double cardWidth, double cardHeight, double margin = 16, double gap = 14)
    {
        double left;
        double top;

        // A rectangle 2 units wide or less counts as no target.
        if (targetRect.Width <= 2)
        {
            // No target: centered
            left = (shellWidth - cardWidth) / 2.0;
            top = (shellHeight - cardHeight) / 2.0;
        }
        else if (targetRect.Bottom + gap + cardHeight <= shellHeight - margin)
        {
            // Preferred: Bottom
            left = targetRect.Center.X - cardWidth / 2.0;
            top = targetRect.Bottom + gap;
        }
        else if (targetRect.Top - gap - cardHeight >= margin)
        {
            // Fallback 1: Top
            left = targetRect.Center.X - cardWidth / 2.0;
            top = targetRect.Top - gap - cardHeight;
        }
        else if (targetRect.Left - gap - cardWidth >= margin)
        {
            // Fallback 2: Left
            left = targetRect.Left - gap - cardWidth;
            top = targetRect.Center.Y - cardHeight / 2.0;
        }
        else if (targetRect.Right + gap + cardWidth <= shellWidth - margin)
        {
            // Fallback 3: Right
            left = targetRect.Right + gap;
            top = targetRect.Center.Y - cardHeight / 2.0;
        }
        else
        {
            // Fallback 4: Top-Right
            left = shellWidth - cardWidth - margin;
            top = margin + 48;
        }

        // Math.Max keeps each upper bound at least the margin, so Math.Clamp never gets min > max,
        // which would throw. A card larger than the shell is pinned at the margin.
        left = Math.Clamp(left, margin, Math.Max(margin, shellWidth - cardWidth - margin));
        top = Math.Clamp(top, margin, Math.Max(margin, shellHeight - cardHeight - margin));

        return new Avalonia.Point(left, top);
    }
}
