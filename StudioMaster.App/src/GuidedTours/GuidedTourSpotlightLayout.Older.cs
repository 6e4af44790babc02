/*
 * Computes the top-left corner of a guided-tour card placed next to a target rectangle inside a
 * shell of the given size. It tries below, above, left, then right of the target, keeping `gap`
 * from the target and `margin` from the shell edges. If no side fits, it falls back to the
 * top-right, and the result is always clamped into the shell.
 */
using Avalonia;
using System;

namespace StudioMaster.App.GuidedTours;

/// <summary>Pure spotlight card placement for guided tours (no UI thread required).</summary>
public static class GuidedTourSpotlightLayout
{
    public static Point ComputeCardPosition(
        Rect targetRect,
        double shellWidth,
        double shellHeight,
        double cardWidth,
        double cardHeight,
        double margin = 16,
        double gap = 14)
    {
        double cardX;
        double cardY;

        // A target 2 wide or narrower counts as no target, so the card is centred in the shell.
        if (targetRect.Width <= 2)
        {
            cardX = (shellWidth - cardWidth) * 0.5;
            cardY = (shellHeight - cardHeight) * 0.5;
        }
        else if (targetRect.Bottom + gap + cardHeight <= shellHeight - margin)
        {
            cardX = targetRect.Center.X - cardWidth * 0.5;
            cardY = targetRect.Bottom + gap;
        }
        else if (targetRect.Top - gap - cardHeight >= margin)
        {
            cardX = targetRect.Center.X - cardWidth * 0.5;
            cardY = targetRect.Top - gap - cardHeight;
        }
        else if (targetRect.Left - gap - cardWidth >= margin)
        {
            cardX = targetRect.Left - gap - cardWidth;
            cardY = targetRect.Center.Y - cardHeight * 0.5;
        }
        else if (targetRect.Right + gap + cardWidth <= shellWidth - margin)
        {
            cardX = targetRect.Right + gap;
            cardY = targetRect.Center.Y - cardHeight * 0.5;
        }
        else
        {
            // No side has room, so the card is pinned near the top-right, 48 below the top margin.
            cardX = shellWidth - cardWidth - margin;
            cardY = margin + 48;
        }

        // The upper bound never drops below `margin`, so a card wider than the shell minus both
        // margins is left-aligned at the margin, e.g. shell 300, card 320, margin 16 gives X = 16.
        cardX = Math.Clamp(cardX, margin, Math.Max(margin, shellWidth - cardWidth - margin));
        cardY = Math.Clamp(cardY, margin, Math.Max(margin, shellHeight - cardHeight - margin));

        return new Point(cardX, cardY);
    }
}
