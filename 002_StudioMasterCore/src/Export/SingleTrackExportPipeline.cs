/*
 * Option and result records describing a single-track export and its extra output files.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Export;

public sealed record SingleExportOptions(bool ExportQcReport, bool ExportPromoMp3, bool IsFfmpegAvailable);

public sealed record SingleExportResult(ExportReport Report, IReadOnlyList<string> Extras);
