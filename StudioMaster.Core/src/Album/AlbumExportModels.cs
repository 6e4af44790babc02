using System.Collections.Generic;
using StudioMaster.Core.Models;
using StudioMaster.Core.QualityControl;
namespace StudioMaster.Core.Album;
/// <summary>
/// Batch export options shared by every track on an album release.
/// </summary>
public sealed record AlbumExportOptions(
    string OutputDirectory,
    string AlbumTitle,
    string Artist,
    string Year,
    double BaseTargetLufs,
    double CeilingDbtp,
    uint? TargetSampleRate,
    ExportFormat ExportFormat,
    BitDepth BitDepth,
    DitherMode DitherMode,
    bool WriteQcReports = true);
/// <summary>
/// A single track in the album batch result — enough context for
/// distribution metadata plus the QC verdict.
/// </summary>
public sealed record AlbumTrackExportResult(
    int TrackNumber,
    string Title,
    string? Isrc,
    double TargetLufs,
    string OutputFilePath,
    ExportReport Report,
    IReadOnlyList<QcCheckItem> QcChecks,
    bool Passed);
/// <summary>
/// Album-level batch: aggregates per-track results and the album QC markdown path.
/// </summary>
public sealed record AlbumBatchReport(
    string AlbumTitle,
    string Artist,
    string Year,
    string OutputDirectory,
    double BaseTargetLufs,
    IReadOnlyList<AlbumTrackExportResult> Tracks,
    string AlbumQcMarkdownPath,
    string ManifestJsonPath,
    bool AllPassed);

public sealed class AlbumTrackSpec
{
    public int TrackNumber { get; init; }
    public string FilePath { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Isrc { get; init => field = value?.Trim() ?? string.Empty; } = string.Empty;
    public double LoudnessOffsetDb { get; init; }
    public double FadeInMs { get; init; }
    public double FadeOutMs { get; init; }
    public double PostGapSilenceMs { get; init; }
}
