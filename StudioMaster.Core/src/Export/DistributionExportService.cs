/*
 * Single-track and distribution-pack export through the mastering engine, returning the option and
 * result records of ExportModels.cs, plus the optional ffmpeg MP3 transcoder for promo copies.
 */
using System.Diagnostics;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.Core.QualityControl;

namespace StudioMaster.Core.Export;

/// <summary>
/// Writes single masters (with an optional QC sidecar and promo MP3) and the distribution pack, one
/// master per platform preset, through the engine's ExportMaster on a worker thread. Solo, codec
/// simulation and monitor emulation are listening aids and are reset on every exported master.
/// </summary>
public sealed class DistributionExportService
{
    private readonly IMasteringEngine _engine;
    private readonly ILocalizationService _localization;

    public DistributionExportService(IMasteringEngine engine, ILocalizationService localization)
    {
        _engine = engine;
        _localization = localization;
    }

    /// <summary>Extras lists the file names written next to the master ("x.qc.md", "x.promo.mp3").</summary>
    public async Task<SingleExportResult> ExportSingleAsync(MasteringParams parameters, string outputPath, SingleExportOptions options)
    {
        var p = PrepareMaster(parameters);
        var report = await Task.Run(() => _engine.ExportMaster(p, outputPath));
        var extras = new List<string>();
        if (options.ExportQcReport)
            extras.Add(await WriteQcReportAsync(report, outputPath));
        if (options.ExportPromoMp3 && options.IsFfmpegAvailable)
        {
            var mp3Path = Path.ChangeExtension(outputPath, ".promo.mp3");
            await OptionalMp3Transcoder.TranscodeToMp3Async(outputPath, mp3Path);
            extras.Add(Path.GetFileName(mp3Path));
        }
        return new SingleExportResult(report, extras);
    }

    /// <summary>
    /// Writes "{baseName}_{presetId}.wav/.flac" for every platform preset into the folder, each with
    /// the preset's loudness target, ceiling, rate, bit depth, dither and format.
    /// </summary>
    public async Task<DistributionPackResult> ExportDistributionPackAsync(MasteringParams parameters, string baseName, string outputFolder, bool includeQcReports)
    {
        Directory.CreateDirectory(outputFolder);
        var reports = new List<ExportReport>();
        foreach (var preset in PlatformPresets.GetLocalized(_localization.CurrentLanguage))
        {
            var p = PrepareMaster(parameters);
            p.LimiterEnabled = true;
            p.LimiterTargetLufs = preset.TargetLufs;
            p.LimiterCeilingDbtp = preset.MaxTruePeakDbtp;
            p.TargetSampleRate = preset.RecommendedSampleRate;
            p.ExportBitDepth = preset.RecommendedBitDepth;
            p.DitherMode = preset.RecommendedDither;
            p.ExportFormat = preset.RecommendedFormat;
            var path = Path.Combine(outputFolder, $"{baseName}_{preset.Id}{(p.ExportFormat == ExportFormat.Flac ? ".flac" : ".wav")}");
            var report = await Task.Run(() => _engine.ExportMaster(p, path));
            if (includeQcReports) await WriteQcReportAsync(report, path);
            reports.Add(report);
        }
        return new DistributionPackResult(reports.Count, outputFolder, reports);
    }

    private static MasteringParams PrepareMaster(MasteringParams parameters)
    {
        var p = parameters.Clone();
        p.SoloEqBand = null;
        foreach (var band in p.Multiband.Bands) band.Solo = false;
        p.CodecSimulation = CodecSimulationMode.Off;
        p.CodecDeltaOnly = false;
        p.MonitorMode = MonitorMode.Studio;
        return p;
    }

    /// <summary>Writes "x.qc.md" next to "x.wav" and returns its file name.</summary>
    private async Task<string> WriteQcReportAsync(ExportReport report, string masterPath)
    {
        var qc = QcEvaluator.Evaluate(report.After, report.OutputSampleRate, report.OutputBitDepth, _localization);
        var qcPath = Path.ChangeExtension(masterPath, ".qc.md");
        await File.WriteAllTextAsync(qcPath, QcEvaluator.BuildMarkdownReport(report, qc));
        return Path.GetFileName(qcPath);
    }
}

/// <summary>Promo MP3 through the ffmpeg executable on PATH (Debian package ffmpeg), when installed.</summary>
public static class OptionalMp3Transcoder
{
    public static bool IsFfmpegAvailable()
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo("ffmpeg", "-version")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            if (process is null) return false;
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode == 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>320 kbps CBR MP3; throws with ffmpeg's error text when it fails.</summary>
    public static async Task TranscodeToMp3Async(string inputPath, string outputPath)
    {
        var psi = new ProcessStartInfo("ffmpeg")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (var arg in new[] { "-y", "-hide_banner", "-loglevel", "error", "-i", inputPath, "-codec:a", "libmp3lame", "-b:a", "320k", outputPath })
            psi.ArgumentList.Add(arg);
        using var process = Process.Start(psi) ?? throw new InvalidOperationException("ffmpeg could not be started.");
        var stderr = process.StandardError.ReadToEndAsync();
        await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"ffmpeg failed ({process.ExitCode}): {(await stderr).Trim()}");
    }
}
