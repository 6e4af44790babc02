/*
 * Masters the tracks of an album one after another through a single IMasteringEngine, then writes
 * the album-level reports. ExportAlbumAsync clones the base rack for each track, forces fixed
 * export settings and a per-track loudness target, and runs LoadFile then ExportMaster on a worker
 * thread. It judges each result with QcEvaluator plus its own true-peak and clip checks. The
 * per-track results then feed BuildAlbumQcMarkdown and a JSON manifest in the output directory.
 * ExportMaster takes no input path and relies on the preceding LoadFile, so each track's pair of
 * calls completes before the next track starts.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Models;
using StudioMaster.Core.QualityControl;

namespace StudioMaster.Core.Album;

/// <summary>
/// Moteur V2 de mastering d'album / EP : homogénéise les pistes sur un même niveau de sortie,
/// borne les true-peaks par le plafond global, applique fades/silences optionnels, embarque les ISRC,
/// puis génère sidecars .qc.md + manifeste album_manifest.json + ALBUM_QC_REPORT.md (conformité DistroKid/TuneCore).
/// </summary>
public sealed class AlbumBatchService
{
    /// <summary>
    /// The same engine serves every track, with LoadFile and ExportMaster always called as a pair.
    /// </summary>
    private readonly IMasteringEngine _engine;

    public AlbumBatchService(IMasteringEngine engine)
    {
        _engine = engine;
    }

    /// <summary>
    /// Exports tracks in list order, awaiting each before starting the next, and returns per-track
    /// results with the album QC report and manifest paths. Cancellation is checked before each
    /// track and passed to the worker task and file writes; a worker that has already started runs
    /// to completion.
    /// </summary>
    public async Task<AlbumBatchReport> ExportAlbumAsync(
        IReadOnlyList<AlbumTrackSpec> tracks,
        MasteringParams baseRack,
        AlbumExportOptions options,
        IProgress<(int done, int total, string currentTrack)>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(tracks);
        ArgumentNullException.ThrowIfNull(baseRack);
        ArgumentNullException.ThrowIfNull(options);
        // An empty list is rejected before any directory or file is created.
        if (tracks.Count == 0)
        {
            throw new InvalidOperationException("La file d'album est vide : ajoutez au moins une piste.");
        }

        Directory.CreateDirectory(options.OutputDirectory);
        var results = new List<AlbumTrackExportResult>(tracks.Count);
        // Any format other than FLAC gets a .wav extension.
        var ext = options.ExportFormat == ExportFormat.Flac ? ".flac" : ".wav";

        for (var i = 0; i < tracks.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var track = tracks[i];
            // A TrackNumber of zero or less falls back to the 1-based list position, e.g. the
            // third spec with TrackNumber 0 becomes track 3.
            var trackNum = track.TrackNumber > 0 ? track.TrackNumber : i + 1;
            var title = string.IsNullOrWhiteSpace(track.Title) ? Path.GetFileNameWithoutExtension(track.FilePath) : track.Title.Trim();
            // Reports how many tracks are finished before this one, so the first call is (0,
            // total, title).
            progress?.Report((i, tracks.Count, title));

            // The track offset shifts the album target, and the sum is held within -24 to -5 LUFS;
            // e.g. base -14 with offset +12 gives -2, clamped to -5.
            var targetLufs = Math.Clamp(options.BaseTargetLufs + track.LoudnessOffsetDb, -24.0, -5.0);
            // Overrides are set on the object returned by Clone rather than on baseRack. Solo,
            // codec simulation, delta-only and monitor settings are reset to fixed values for
            // every export, whatever the base rack held.
            var p = baseRack.Clone();
            p.SoloEqBand = null;
            foreach (var band in p.Multiband.Bands)
            {
                band.Solo = false;
            }
            p.CodecSimulation = CodecSimulationMode.Off;
            p.CodecDeltaOnly = false;
            p.MonitorMode = MonitorMode.Studio;
            // The limiter is always on and gets the clamped per-track target and the shared album
            // ceiling.
            p.LimiterEnabled = true;
            p.LimiterTargetLufs = targetLufs;
            p.LimiterCeilingDbtp = options.CeilingDbtp;
            p.TargetSampleRate = options.TargetSampleRate;
            p.ExportFormat = options.ExportFormat;
            p.ExportBitDepth = options.BitDepth;
            p.DitherMode = options.DitherMode;
            // Fades are held within 0 to 15 s and the post-gap silence within 0 to 10 s, so
            // negative inputs become 0.
            p.FadeInMs = Math.Clamp(track.FadeInMs, 0.0, 15000.0);
            p.FadeOutMs = Math.Clamp(track.FadeOutMs, 0.0, 15000.0);
            p.PostGapSilenceMs = Math.Clamp(track.PostGapSilenceMs, 0.0, 10000.0);
            // The track number is clamped to 1 to 999 before the ushort cast, so the cast cannot
            // wrap. The ISRC is trimmed and upper-cased here and in the result record the same
            // way.
            p.Metadata = new TrackMetadata
            {
                Title = title,
                Artist = options.Artist.Trim(),
                Album = options.AlbumTitle.Trim(),
                TrackNumber = (ushort)Math.Clamp(trackNum, 1, 999),
                Year = options.Year.Trim(),
                Isrc = track.Isrc.Trim().ToUpperInvariant(),
                Comment = "Mastered with LufsForge V2 Album Engine",
            };

            // A blank artist drops the artist segment, e.g. track 3 titled Intro exported as FLAC
            // gives "03 - Intro.flac"; D2 pads to two digits, but numbers above 99 print in full.
            var safeArtist = SanitizeFileSegment(options.Artist);
            var safeTitle = SanitizeFileSegment(title);
            var fileName = string.IsNullOrEmpty(safeArtist)
                ? $"{trackNum:D2} - {safeTitle}{ext}"
                : $"{trackNum:D2} - {safeArtist} - {safeTitle}{ext}";
            var outPath = Path.Combine(options.OutputDirectory, fileName);

            // The blocking engine calls run off the caller's thread; the token only stops the task
            // from starting.
            var report = await Task.Run(() =>
            {
                _engine.LoadFile(track.FilePath);
                return _engine.ExportMaster(p, outPath);
            }, cancellationToken);

            // A pass needs no QC failures, a true peak at most 0.05 dB over the ceiling, and zero
            // clipped samples; e.g. with a ceiling of -1.0, -0.96 passes but -0.94 does not.
            var qc = QcEvaluator.Evaluate(report.After, report.OutputSampleRate, report.OutputBitDepth, null);
            var passed = !qc.HasFailures
                         && report.After.TruePeakDbtp <= options.CeilingDbtp + 0.05
                         && report.After.ClippedSamples == 0UL;

            // The sidecar sits next to the audio with its extension swapped, e.g. "03 -
            // Intro.flac" gives "03 - Intro.qc.md".
            if (options.WriteQcReports)
            {
                var md = QcEvaluator.BuildMarkdownReport(report, qc);
                await File.WriteAllTextAsync(Path.ChangeExtension(outPath, ".qc.md"), md, cancellationToken);
            }

            results.Add(new AlbumTrackExportResult(
                trackNum,
                title,
                track.Isrc.Trim().ToUpperInvariant(),
                targetLufs,
                outPath,
                report,
                qc.Checks,
                passed));
        }

        progress?.Report((tracks.Count, tracks.Count, "Génération feuille QC Album..."));
        var albumQcPath = Path.Combine(options.OutputDirectory, "ALBUM_QC_REPORT.md");
        var manifestPath = Path.Combine(options.OutputDirectory, "album_manifest.json");

        // The list always holds at least one track here, so true means every track actually
        // passed.
        var allPassed = results.All(r => r.Passed);
        var qcMd = BuildAlbumQcMarkdown(options, results, allPassed);
        await File.WriteAllTextAsync(albumQcPath, qcMd, cancellationToken);

        // Property names are spelled in snake_case in the anonymous types and serialized with the
        // shared StudioMasterJson.Options. Measured values are rounded to two decimals,
        // target_lufs is written unrounded, and file holds only the file name.
        var manifest = new
        {
            album = options.AlbumTitle,
            artist = options.Artist,
            year = options.Year,
            base_target_lufs = options.BaseTargetLufs,
            ceiling_dbtp = options.CeilingDbtp,
            all_passed = allPassed,
            tracks = results.Select(r => new
            {
                track_number = r.TrackNumber,
                title = r.Title,
                isrc = r.Isrc,
                target_lufs = r.TargetLufs,
                measured_lufs = Math.Round(r.Report.After.IntegratedLufs, 2),
                true_peak_dbtp = Math.Round(r.Report.After.TruePeakDbtp, 2),
                lra_lu = Math.Round(r.Report.After.LoudnessRangeLu, 2),
                file = Path.GetFileName(r.OutputFilePath),
                passed = r.Passed,
            }),
        };
        await File.WriteAllTextAsync(manifestPath, JsonSerializer.Serialize(manifest, StudioMasterJson.Options), cancellationToken);

        return new AlbumBatchReport(
            options.AlbumTitle,
            options.Artist,
            options.Year,
            options.OutputDirectory,
            options.BaseTargetLufs,
            results,
            albumQcPath,
            manifestPath,
            allPassed);
    }

    /// <summary>
    /// All interpolation uses the invariant culture, so decimals always print with a period. A
    /// blank artist, year or ISRC prints as a dash, and a track that did not pass shows CHECK.
    /// </summary>
    private static string BuildAlbumQcMarkdown(AlbumExportOptions options, IReadOnlyList<AlbumTrackExportResult> tracks, bool allPassed)
    {
        var sb = new StringBuilder();
        sb.AppendLine(CultureInfo.InvariantCulture, $"# Album / EP Mastering QC Report — {options.AlbumTitle}");
        sb.AppendLine();
        sb.AppendLine(CultureInfo.InvariantCulture, $"- **Artiste** : {(string.IsNullOrWhiteSpace(options.Artist) ? "—" : options.Artist)}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"- **Année** : {(string.IsNullOrWhiteSpace(options.Year) ? "—" : options.Year)}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"- **Cible Homogénéisée** : {options.BaseTargetLufs:F1} LUFS | Plafond : {options.CeilingDbtp:F1} dBTP");
        sb.AppendLine(CultureInfo.InvariantCulture, $"- **Statut Distribution (DistroKid / TuneCore / Apple / Spotify)** : {(allPassed ? "PASS (100% conforme)" : "ATTENTION — vérifier les pistes marquées WARN/FAIL")}");
        sb.AppendLine();
        sb.AppendLine("| # | Titre | ISRC | Cible LUFS | Mesuré LUFS | True Peak | LRA | Clips | Statut |");
        sb.AppendLine("|---:|:---|:---|---:|---:|---:|---:|---:|:---:|");
        foreach (var t in tracks)
        {
            var isrc = string.IsNullOrWhiteSpace(t.Isrc) ? "—" : t.Isrc;
            var status = t.Passed ? "PASS" : "CHECK";
            sb.AppendLine(CultureInfo.InvariantCulture, $"| {t.TrackNumber:D2} | {t.Title} | `{isrc}` | {t.TargetLufs:F1} | {t.Report.After.IntegratedLufs:F1} | {t.Report.After.TruePeakDbtp:F2} dBTP | {t.Report.After.LoudnessRangeLu:F1} LU | {t.Report.After.ClippedSamples} | **{status}** |");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Replaces every character the current OS disallows in file names with an underscore, then
    /// trims spaces and underscores from both ends, e.g. "/Live/" becomes "Live". Blank input
    /// returns an empty string, which the caller uses to leave out the artist segment.
    /// </summary>
    private static string SanitizeFileSegment(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }
        var invalid = Path.GetInvalidFileNameChars();
        var chars = value.Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray();
        return new string(chars).Trim(' ', '_');
    }
}
