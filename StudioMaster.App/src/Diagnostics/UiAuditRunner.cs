/*
 * Drives the main window through console rack tabs, split compare, album batch and a guided-tour
 * step, saving a PNG of each and a text report. For each view it finds the visible, non-blank text
 * blocks and works out their on-screen rectangles cut down by clipping ancestors. It then lists
 * pairs that overlap and blocks that run past the window's left or right edge. Every view change
 * is followed by `WaitForRenderAsync` so the capture and audit see the new layout. It must run on
 * the UI thread, since it sets view-model state and walks the visual tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using StudioMaster.App.ViewModels;
using StudioMaster.App.Views;
using IOPath = System.IO.Path;
using IODirectory = System.IO.Directory;
using IOFile = System.IO.File;

namespace StudioMaster.App.Diagnostics;

public static class UiAuditRunner
{
    /// <summary>
    /// Steps run in a fixed order, because each capture reflects whatever view and tab the previous
    /// commands left selected; `outDir` is created if missing, and files in it with the same names
    /// are overwritten.
    /// </summary>
    public static async Task RunAsync(MainWindow window, MainWindowViewModel vm, string outDir)
    {
        IODirectory.CreateDirectory(outDir);
        var report = new StringBuilder();

        // 1. Prepare state: run Auto Master so controls are populated
        if (vm.HasAudio)
        {
            // Only runs when audio is loaded; otherwise the views are captured in their
            // unprocessed state.
            await vm.RunAutoMasterCommand.ExecuteAsync(null);
        }

        await WaitForRenderAsync();

        // 2. Capture and inspect all Console Rack tabs
        vm.ShowConsoleViewCommand.Execute(null);
        vm.SelectedRackTabIndex = 0;
        await WaitForRenderAsync();
        CaptureWindow(window, IOPath.Combine(outDir, "01_console_tab1.png"));
        AppendOverlapAudit(window, "Console Tab 1 (Entrée & EQ)", report);

        // Indices 1 to 4 give files 02 to 05, following tab 0 saved as 01, so five rack tabs are
        // visited in all.
        for (int idx = 1; idx < 5; idx++)
        {
            vm.SelectedRackTabIndex = idx;
            await WaitForRenderAsync();
            CaptureWindow(window, IOPath.Combine(outDir, $"0{idx+1}_console_tab{idx+1}.png"));
            AppendOverlapAudit(window, $"Console Tab {idx+1}", report);
        }

        // 3. Split Compare
        vm.SelectedRackTabIndex = 0;
        vm.ShowSplitCompareViewCommand.Execute(null);
        await WaitForRenderAsync();
        CaptureWindow(window, IOPath.Combine(outDir, "06_split_compare.png"));
        AppendOverlapAudit(window, "Split Avant / Après", report);

        // 4. Album Batch
        vm.ShowAlbumBatchViewCommand.Execute(null);
        await WaitForRenderAsync();
        CaptureWindow(window, IOPath.Combine(outDir, "07_album_batch.png"));
        AppendOverlapAudit(window, "Album / EP Batch Mastering", report);

        // 5. Guided Tour Card — inspect tooltip bounds
        vm.ShowConsoleViewCommand.Execute(null);
        // The tour is started, advanced one step, and the spotlight is updated explicitly before
        // waiting, so the card is positioned for that step when captured.
        vm.Tour.Start("quickstart");
        vm.Tour.NextStep();
        window.UpdateTourSpotlight();
        await WaitForRenderAsync();
        CaptureWindow(window, IOPath.Combine(outDir, "08_guided_tour.png"));

        var tourCard = window.FindControl<Control>("TourTooltipCard");
        if (tourCard is not null)
        {
            // Scoped to the card, so only its own text is checked, though out-of-bounds is still
            // measured against the whole window.
            AppendOverlapAudit(window, "Guided Tour Tooltip Card", report, tourCard);
        }

        // cleanup
        vm.Tour.Close();

        await IOFile.WriteAllTextAsync(IOPath.Combine(outDir, "ui_audit.txt"), report.ToString());
    }

    /// <summary>
    /// Waits for bindings and layout to settle, then awaits an empty job queued at render priority
    /// so pending higher-priority dispatcher work has run, then pauses again before capturing.
    /// </summary>
    private static async Task WaitForRenderAsync()
    {
        await Task.Delay(240);
        await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Render);
        await Task.Delay(110);
    }

    private static void CaptureWindow(Window window, string filePath)
    {
        // At 96 DPI one logical unit is one pixel, so the image matches the window's logical size
        // whatever the screen scaling; each side is at least 1 pixel.
        using var rtb = new RenderTargetBitmap(
            new PixelSize(Math.Max(1, (int)Math.Round(window.Bounds.Width)), Math.Max(1, (int)Math.Round(window.Bounds.Height))),
            new Vector(96, 96));
        rtb.Render(window);
        rtb.Save(filePath);
    }

    /// <summary>
    /// Coordinates are always relative to `window`, even when `scopeRoot` narrows which text blocks
    /// are collected.
    /// </summary>
    private static void AppendOverlapAudit(Window window, string viewName, StringBuilder sb, Control? scopeRoot = null)
    {
        var rootRect = new Rect(0, 0, window.Bounds.Width, window.Bounds.Height);
        var textBlocks = (scopeRoot ?? window).GetVisualDescendants()
            .OfType<TextBlock>()
            .Where(tb => tb.IsEffectivelyVisible && !string.IsNullOrWhiteSpace(tb.Text) && tb.Bounds.Width > 1 && tb.Bounds.Height > 1)
            .Select(tb =>
            {
                // A block that cannot be mapped into window coordinates gets an empty rectangle,
                // which the size filter below discards.
                if (tb.TranslatePoint(default, window) is not { } p)
                    return (tb, default(Rect));
                
                var rect = new Rect(p, tb.Bounds.Size);
                
                // Intersect with all clipped parent bounds
                foreach (var ancestor in tb.GetVisualAncestors())
                {
                    // Ancestors are walked up to the window only, and each one that clips
                    // contributes its window-space bounds.
                    if (ancestor == window)
                        break;
                    
                    if (ancestor.ClipToBounds && ancestor.Bounds.Width > 0 && ancestor.Bounds.Height > 0)
                    {
                        if (ancestor.TranslatePoint(default, window) is { } aPt)
                        {
                            var clipRect = new Rect(aPt, ancestor.Bounds.Size);
                            // A block clipped away entirely ends up with no area and is dropped by
                            // the following filter.
                            rect = rect.Intersect(clipRect);
                        }
                    }
                }

                return (tb, rect);
            })
            .Where(x => x.Item2.Width > 1 && x.Item2.Height > 1)
            .ToList();

        var overlaps = new List<string>();
        // Each unordered pair is compared once, so n blocks give n(n-1)/2 checks.
        for (int i = 0; i < textBlocks.Count; i++)
        {
            for (int j = i + 1; j < textBlocks.Count; j++)
            {
                var a = textBlocks[i];
                var b = textBlocks[j];

                var inter = a.Item2.Intersect(b.Item2);
                // Both sides of the intersection must exceed 2.5, so edges that touch or overlap
                // by 2 px are ignored.
                if (inter.Width > 2.5 && inter.Height > 2.5)
                {
                    overlaps.Add($"  OVERLAP: '{a.tb.Text}' ({a.Item2.X:0},{a.Item2.Y:0} {a.Item2.Width:0}x{a.Item2.Height:0}) <-> '{b.tb.Text}' ({b.Item2.X:0},{b.Item2.Y:0} {b.Item2.Width:0}x{b.Item2.Height:0})");
                }
            }
        }

        // A 2 px tolerance applies on each side; a block whose right edge is 1201 in a 1200-wide
        // window is not reported.
        var badLayout = textBlocks.Where(x => x.Item2.Right > rootRect.Right + 2 || x.Item2.Left < -2).Select(x => $"  OUT_OF_BOUNDS: '{x.tb.Text}' right={x.Item2.Right:0} (window={rootRect.Right:0})").ToList();

        // The invariant culture keeps the report's formatting the same whatever the machine's
        // locale.
        sb.AppendLine(CultureInfo.InvariantCulture, $"=== {viewName} (window {rootRect.Width:0}x{rootRect.Height:0}, visible texts={textBlocks.Count}) ===");
        sb.AppendLine(CultureInfo.InvariantCulture, $"  Text Overlaps: {overlaps.Count}");
        foreach (var ov in overlaps) sb.AppendLine(ov);
        sb.AppendLine(CultureInfo.InvariantCulture, $"  Horizontal Out-of-Bounds: {badLayout.Count}");
        foreach (var bl in badLayout) sb.AppendLine(bl);
        sb.AppendLine();
    }
}
