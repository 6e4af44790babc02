/*
 * Drives the main window through each screen by changing view-model state and running its
 * commands, waiting for a render after each change. For each screen it saves a PNG of the window
 * and appends an audit of overlapping or horizontally out-of-bounds text blocks to one shared
 * report. The order is fixed: optional auto-master, console rack tabs 1–5, split compare, album
 * batch, then the quickstart tour at its second step. The report is written to ui_audit.txt only
 * after every screen is done.
 */
using System.Globalization;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using StudioMaster.App.ViewModels;

namespace StudioMaster.App.Diagnostics;

public static class UiAuditRunner
{
    public static async Task RunAsync(Views.MainWindow window, MainWindowViewModel vm, string outDir)
    {
        // Does nothing if the folder already exists, so a rerun reuses it.
        Directory.CreateDirectory(outDir);
        var report = new StringBuilder();

        // 1. Mastering Console (Tabs 1-5)
        if (vm.HasAudio)
        {
            // Awaited, so mastering has finished before the first capture.
            await vm.RunAutoMasterCommand.ExecuteAsync(null);
        }
        await WaitForRenderAsync();
        vm.ShowConsoleViewCommand.Execute(null);
        vm.SelectedRackTabIndex = 0;
        await WaitForRenderAsync();

        CaptureWindow(window, Path.Combine(outDir, "01_console_tab1.png"));
        AppendOverlapAudit(window, "Console Tab 1 (Entrée & EQ)", report);

        // idx 1–4 covers tabs 2–5, giving files 02_ to 05_ after 01_ above.
        for (int idx = 1; idx < 5; idx++)
        {
            vm.SelectedRackTabIndex = idx;
            await WaitForRenderAsync();
            CaptureWindow(window, Path.Combine(outDir, $"0{idx + 1}_console_tab{idx + 1}.png"));
            AppendOverlapAudit(window, $"Console Tab {idx + 1}", report);
        }

        // 2. Split Compare
        vm.SelectedRackTabIndex = 0;
        vm.ShowSplitCompareViewCommand.Execute(null);
        await WaitForRenderAsync();
        CaptureWindow(window, Path.Combine(outDir, "06_split_compare.png"));
        AppendOverlapAudit(window, "Split Avant / Après", report);

        // 3. Album Batch
        vm.ShowAlbumBatchViewCommand.Execute(null);
        await WaitForRenderAsync();
        CaptureWindow(window, Path.Combine(outDir, "07_album_batch.png"));
        AppendOverlapAudit(window, "Album / EP Batch Mastering", report);
        // Switches back to the console before the tour starts from there.
        vm.ShowConsoleViewCommand.Execute(null);

        // 4. Guided Tour Overlay
        vm.Tour.Start("quickstart");
        vm.Tour.NextStep(); // Step 2
        // The spotlight is recomputed explicitly after the step change, before waiting for the
        // render.
        window.UpdateTourSpotlight();
        await WaitForRenderAsync();
        CaptureWindow(window, Path.Combine(outDir, "08_guided_tour.png"));
        
        var tourCard = window.FindControl<Control>("TourTooltipCard");
        // If the card is not found, the report gets no tour section.
        if (tourCard != null)
        {
            // Audit if the card is clipped or shape-overlapped.
            AppendOverlapAudit(window, "Guided Tour Tooltip Card", report, tourCard);
        }
        vm.Tour.Close();

        await File.WriteAllTextAsync(Path.Combine(outDir, "ui_audit.txt"), report.ToString());
    }

    /// <summary>
    /// Waits, then queues an empty job at Render priority so the dispatcher has reached rendering,
    /// then waits again before a capture.
    /// </summary>
    private static async Task WaitForRenderAsync()
    {
        await Task.Delay(240);
        await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Render);
        await Task.Delay(110);
    }

    private static void CaptureWindow(Window window, string filePath)
    {
        // Window bounds are rounded to whole units with a floor of 1, so the bitmap is never
        // zero-sized. At 96 DPI each unit becomes one pixel.
        var pixelSize = new PixelSize(
            Math.Max(1, (int)Math.Round(window.Bounds.Width)),
            Math.Max(1, (int)Math.Round(window.Bounds.Height)));
        using var bitmap = new RenderTargetBitmap(pixelSize, new Vector(96, 96));
        bitmap.Render(window);
        bitmap.Save(filePath);
    }

    private static void AppendOverlapAudit(Window window, string viewName, StringBuilder sb, Control? scopeRoot = null)
    {
        // Text rectangles are translated into window coordinates, so the window rect starts at
        // 0,0.
        var rootRect = new Rect(0, 0, window.Bounds.Width, window.Bounds.Height);
        var scope = scopeRoot ?? (Control)window;
        
        // Only visible, non-blank TextBlocks larger than 1×1 are audited, limited to scopeRoot
        // when one is given.
        var textElements = scope
            .GetVisualDescendants()
            .OfType<TextBlock>()
            .Where(tb => tb.IsEffectivelyVisible && !string.IsNullOrWhiteSpace(tb.Text) && tb.Bounds.Width > 1 && tb.Bounds.Height > 1)
            .Select(tb => 
            {
                // A null translation yields an empty rect, which the later Width > 1 filter drops.
                var topLeft = tb.TranslatePoint(new Point(0, 0), window);
                if (topLeft == null) return (tb, rect: new Rect());
                var abs = new Rect(topLeft.Value, tb.Bounds.Size);
                
                // Each ClipToBounds ancestor below the window trims the rect to that ancestor's
                // window-space area. Example: text spanning x 100–300 inside a clipping panel at x
                // 0–250 is kept as x 100–250.
                var parent = tb.GetVisualAncestors();
                foreach (var ancestor in parent)
                {
                    if (ancestor == window) break;
                    if (ancestor.ClipToBounds)
                    {
                        if (ancestor.Bounds.Width > 0 && ancestor.Bounds.Height > 0)
                        {
                            var pTopLeft = ancestor.TranslatePoint(new Point(0, 0), window);
                            if (pTopLeft != null)
                            {
                                var pAbs = new Rect(pTopLeft.Value, ancestor.Bounds.Size);
                                abs = abs.Intersect(pAbs);
                            }
                        }
                    }
                }
                return (tb, rect: abs);
            })
            .Where(x => x.rect.Width > 1 && x.rect.Height > 1)
            .ToList();

        var overlaps = new List<string>();
        // Compares every pair once, j > i, so a pair is reported once, not twice.
        for (int i = 0; i < textElements.Count; i++)
        {
            for (int j = i + 1; j < textElements.Count; j++)
            {
                var el1 = textElements[i];
                var el2 = textElements[j];
                var intersect = el1.rect.Intersect(el2.rect);
                // Both sides of the intersection must exceed 2.5, so edges that just touch or
                // overlap by 2 px are ignored.
                if (intersect.Width > 2.5 && intersect.Height > 2.5)
                {
                    overlaps.Add($"  OVERLAP: '{el1.tb.Text}' ({el1.rect.X:0},{el1.rect.Y:0} {el1.rect.Width:0}x{el1.rect.Height:0}) <-> '{el2.tb.Text}' ({el2.rect.X:0},{el2.rect.Y:0} {el2.rect.Width:0}x{el2.rect.Height:0})");
                }
            }
        }

        // Only the horizontal extent is checked, with a 2-unit tolerance. Text already trimmed by
        // a clipping ancestor is measured by its trimmed rect.
        var outOfBounds = textElements
            .Where(x => x.rect.Right > rootRect.Right + 2 || x.rect.Left < -2)
            .Select(x => $"  OUT_OF_BOUNDS: '{x.tb.Text}' right={x.rect.Right:0} (window={rootRect.Right:0})")
            .ToList();

        // Each section opens with a header giving the window size and the number of audited texts,
        // then the overlap and out-of-bounds counts with their lines.
        sb.AppendLine(CultureInfo.InvariantCulture, $"=== {viewName} (window {rootRect.Width:0}x{rootRect.Height:0}, visible texts={textElements.Count}) ===");
        sb.AppendLine(CultureInfo.InvariantCulture, $"  Text Overlaps: {overlaps.Count}");
        foreach (var o in overlaps) sb.AppendLine(o);
        sb.AppendLine(CultureInfo.InvariantCulture, $"  Horizontal Out-of-Bounds: {outOfBounds.Count}");
        foreach (var o in outOfBounds) sb.AppendLine(o);
        sb.AppendLine();
    }
}
