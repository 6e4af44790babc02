/*
 * Immutable records that carry the options for a single-track export, its report and extra
 * outputs, and the summary of a multi-track distribution pack.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Export;

public sealed record SingleExportOptions(
    bool ExportQcReport,
    bool ExportPromoMp3,
    bool IsFfmpegAvailable);

public sealed record SingleExportResult(
    ExportReport Report,
    IReadOnlyList<string> Extras);

public sealed record DistributionPackResult(
    int ExportedCount,
    string OutputFolder,
    IReadOnlyList<ExportReport> Reports);
