/*
 * Holds the app's icon shapes as static Geometry properties. Each one is parsed once from
 * SVG-style path text by Geometry.Parse when the class is first used, and every reader then shares
 * it. Most shapes use a 24-by-24 box centred near (12,12), while the window chrome shapes stay
 * inside 2 to 10 and centre on (6,6). In the path text, M moves the pen, L draws a line, C draws a
 * cubic curve, A draws an arc and Z closes the figure. Paths that never close, such as Reset or
 * LoudnessMatch, show only when stroked.
 */
using Avalonia;
using Avalonia.Media;

namespace StudioMaster.App.Assets;

/// <summary>
/// Custom hand-picked vector path set for LUFSForge UI (16px / 24px).
/// Thin stroke style, distinct silhouettes, premium audio brand.
/// </summary>
public static class StudioIcons
{
    // Brand — live waveform monogram
    public static Geometry BrandWave { get; } = Geometry.Parse("M2,12 L5,12 L7,6 L10,18 L13,4 L16,19 L18.5,10 L20,12 L22,12");

    // File / import — open folder
    public static Geometry OpenFolder { get; } = Geometry.Parse("M3,6 C3,4.9 3.9,4 5,4 L9.5,4 L11.5,6 L19,6 C20.1,6 21,6.9 21,8 L21,18 C21,19.1 20.1,20 19,20 L5,20 C3.9,20 3,19.1 3,18 Z");

    // Analyze / Meter — console faders
    public static Geometry ConsoleFaders { get; } = Geometry.Parse("M5,4 L5,20 M12,4 L12,20 M19,4 L19,20 M3,9 L7,9 M10,15 L14,15 M17,7 L21,7");

    // A/B compare — twin split panes with arrows
    public static Geometry SplitCompare { get; } = Geometry.Parse("M3,5 C3,3.9 3.9,3 5,3 L19,3 C20.1,3 21,3.9 21,5 L21,19 C21,20.1 20.1,21 19,21 L5,21 C3.9,21 3,20.1 3,19 Z M12,3 L12,21 M8.5,9.5 L6,12 L8.5,14.5 M15.5,9.5 L18,12 L15.5,14.5");

    // Transport — play / pause / stop / skip-start
    public static Geometry Play { get; } = Geometry.Parse("M7,5 L19,12 L7,19 Z");
    /// <summary>
    /// Two 4-wide bars, at x 6 to 10 and 14 to 18, leave a 4-unit gap centred on x=12.
    /// </summary>
    public static Geometry Pause { get; } = Geometry.Parse("M6,5 L10,5 L10,19 L6,19 Z M14,5 L18,5 L18,19 L14,19 Z");
    /// <summary>
    /// A 12-unit square from 6 to 18 on both axes, centred on (12,12).
    /// </summary>
    public static Geometry Stop { get; } = Geometry.Parse("M6,6 L18,6 L18,18 L6,18 Z");
    /// <summary>
    /// A 2-wide bar at x 6 to 8, plus a triangle whose tip at (10,12) points left toward the bar.
    /// </summary>
    public static Geometry SkipStart { get; } = Geometry.Parse("M6,5 L8,5 L8,19 L6,19 Z M18,5 L10,12 L18,19 Z");

    // Repeat / loop
    public static Geometry Loop { get; } = Geometry.Parse("M17,2 L21,6 L17,10 M3,11 L3,9 C3,7.3 4.3,6 6,6 L21,6 M7,22 L3,18 L7,14 M21,13 L21,15 C21,16.7 19.7,18 18,18 L3,18");

    // Auto — spark / target
    public static Geometry AutoSpark { get; } = Geometry.Parse("M12,2 L14.4,8.6 L21,11 L14.4,13.4 L12,20 L9.6,13.4 L3,11 L9.6,8.6 Z");

    // Swap / A-B switch arrows
    public static Geometry SwapAb { get; } = Geometry.Parse("M4,8 L20,8 M16,4 L20,8 L16,12 M20,16 L4,16 M8,12 L4,16 L8,20");

    // Target loudness
    public static Geometry LoudnessMatch { get; } = Geometry.Parse("M3,14 L7,14 L9,8 L12,17 L15,6 L17,14 L21,14");

    // Export
    public static Geometry ExportFile { get; } = Geometry.Parse("M12,3 L12,15 M7,10 L12,15 L17,10 M4,18 L4,20 L20,20 L20,18");

    // Bundle
    public static Geometry ExportPack { get; } = Geometry.Parse("M12,2 L21,7 L12,12 L3,7 Z M3,12 L12,17 L21,12 M3,17 L12,22 L21,17");

    // Section tabs
    public static Geometry TabEq { get; } = Geometry.Parse("M3,16 C6,16 7,8 10,8 C13,8 14,15 17,15 C19,15 20,10 21,9");
    /// <summary>
    /// A polyline rises steeply from (4,20) to (11,13), then more gently to (20,8), drawn over axes
    /// along x=4 and y=20.
    /// </summary>
    public static Geometry TabComp { get; } = Geometry.Parse("M4,20 L11,13 L20,8 M4,20 L20,20 M4,4 L4,20");
    /// <summary>
    /// Because y grows downward, the flat line at y=7 sits just above the jagged line's highest
    /// peak at y=8.
    /// </summary>
    public static Geometry TabLimiter { get; } = Geometry.Parse("M3,7 L21,7 M4,19 L7,12 L10,16 L13,8 L16,15 L19,9 L21,13");
    /// <summary>
    /// A page outline with a folded corner from (15,3) to (19,7), plus two text strokes 7 and 5
    /// units long.
    /// </summary>
    public static Geometry TabReport { get; } = Geometry.Parse("M6,3 L15,3 L19,7 L19,21 L6,21 Z M15,3 L15,7 L19,7 M9,12 L16,12 M9,16 L14,16");
    /// <summary>
    /// Four bars stand at x 4, 9.3, 14.6 and 20, spaced about 5.3 apart. Each is crossed at a
    /// different height by a 4-wide tick centred on it, such as the tick from 2 to 6 around x=4.
    /// </summary>
    public static Geometry TabMultiband { get; } = Geometry.Parse("M4,19 L4,11 M9.3,19 L9.3,6 M14.6,19 L14.6,9 M20,19 L20,4 M2,14 L6,14 M7.3,10 L11.3,10 M12.6,13 L16.6,13 M18,8 L22,8");

    // Reference library — album disc
    public static Geometry AlbumDisc { get; } = Geometry.Parse("M12,2 A10,10 0 1,0 12,22 A10,10 0 1,0 12,2 Z M12,9 A3,3 0 1,0 12,15 A3,3 0 1,0 12,9 Z");

    // Reference / target — bullseye
    public static Geometry ReferenceTarget { get; } = Geometry.Parse("M12,3 A9,9 0 1,0 12,21 A9,9 0 1,0 12,3 Z M12,7.5 A4.5,4.5 0 1,0 12,16.5 A4.5,4.5 0 1,0 12,7.5 Z M12,11 L12,13");

    // EQ Reset — counter clockwise reset arrow
    public static Geometry Reset { get; } = Geometry.Parse("M4,12 A8,8 0 1,1 7,18.2 M4,6 L4,12 L10,12");

    // Tour button — question mark in a circle
    public static Geometry HelpTour { get; } = Geometry.Parse("M12,2 A10,10 0 1,0 12,22 A10,10 0 1,0 12,2 Z M9.5,9.2 C9.5,7.8 10.6,6.8 12,6.8 C13.5,6.8 14.6,7.8 14.6,9.1 C14.6,10.3 13.7,11 12.7,11.6 C12.2,11.9 12,12.3 12,13.2 M12,16.5 L12,16.8");
    // Save / Multitrack session
    public static Geometry SaveSession { get; } = Geometry.Parse("M5,3 L16,3 L20,7 L20,19 C20,20.1 19.1,21 18,21 L6,21 C4.9,21 4,20.1 4,19 L4,5 C4,3.9 4.9,3 5,3 Z M8,3 L8,9 L15,9 L15,3 M8,21 L8,14 L16,14 L16,21");

    // Preset star
    public static Geometry PresetStar { get; } = Geometry.Parse("M12,3 L14.7,8.6 L21,9.5 L16.4,13.9 L17.5,20.2 L12,17.2 L6.5,20.2 L7.6,13.9 L3,9.5 L9.3,8.6 Z");

    // Window chrome
    public static Geometry WinMinimize { get; } = Geometry.Parse("M2,6 L10,6");
    /// <summary>
    /// An 8-unit square from 2 to 10, matching the width of the minimize stroke.
    /// </summary>
    public static Geometry WinMaximize { get; } = Geometry.Parse("M2,2 L10,2 L10,10 L2,10 Z");
    /// <summary>
    /// Two diagonals across the same 2 to 10 box, crossing at (6,6).
    /// </summary>
    public static Geometry WinClose { get; } = Geometry.Parse("M2,2 L10,10 M10,2 L2,10");
}
