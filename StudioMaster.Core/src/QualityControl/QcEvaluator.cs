/*
 * Runs a fixed set of delivery checks over one loudness analysis and renders the results, with a
 * before/after comparison, as a Markdown quality report. Evaluate calls one private rule per
 * platform group, and each rule returns exactly one item: its branches run in order and the first
 * that matches wins, so a lower-priority issue is hidden while a higher one stands. The overall
 * failure and warning flags are computed from those items. BuildMarkdownReport takes that result
 * with an export report and only formats it, so Evaluate must run first.
 */
using System.Globalization;
using System.Text;
using StudioMaster.Core.Models;
using StudioMaster.Core.Localization;

namespace StudioMaster.Core.QualityControl;

public sealed record QcCheckItem(string Platform, QcStatus Status, string Summary, string Detail);
public sealed record QcEvaluationResult(IReadOnlyList<QcCheckItem> Checks, bool HasFailures, bool HasWarnings);

public static class QcEvaluator
{
    /// <summary>
    /// Built once and shared by every call that passes no localization service, so all such calls
    /// format text through the same "fr" instance.
    /// </summary>
    private static readonly JsonLocalizationService DefaultFr = new JsonLocalizationService("fr", null);

    public static QcEvaluationResult Evaluate(AnalysisReport report, uint sampleRate, BitDepth bitDepth, ILocalizationService? localization = null)
    {
        ArgumentNullException.ThrowIfNull(report);
        var loc = localization ?? DefaultFr;
        // The list order is the order in which items appear in the Markdown report.
        var checks = new List<QcCheckItem>
        {
            EvaluateSpotify(report, loc),
            EvaluateAppleDigitalMasters(report, sampleRate, bitDepth, loc),
            EvaluateYouTubeTidal(report, loc),
            EvaluateCdDistributor(report, sampleRate, loc),
            EvaluatePhaseAndDynamics(report, loc)
        };

        // The two flags are independent: one failing platform and another warning platform set
        // both to true.
        return new QcEvaluationResult(checks, checks.Any(c => c.Status == QcStatus.Fail), checks.Any(c => c.Status == QcStatus.Warning));
    }

    private static QcCheckItem EvaluateSpotify(AnalysisReport r, ILocalizationService loc)
    {
        // A loud master needs more true-peak headroom. At -10 LUFS the target is -2.0 dBTP. At
        // exactly -13.0 LUFS the comparison is false, so the target is -1.0.
        var targetTp = r.IntegratedLufs > -13.0 ? -2.0 : -1.0;
        // The 0.15 dB tolerance means a target of -2.0 fails only above -1.85 dBTP. For example,
        // -12 LUFS with a true peak of -1.5 dBTP fails.
        if (r.TruePeakDbtp > targetTp + 0.15)
        {
            return new QcCheckItem("Spotify", QcStatus.Fail,
                loc.Format("Qc.Spotify.FailSummary", r.TruePeakDbtp),
                loc.Format("Qc.Spotify.FailDetail", targetTp));
        }
        // This is reached only when the peak check passed, so a loud master above -8 LUFS gets
        // here only with a true peak at or below -1.85 dBTP.
        if (r.IntegratedLufs < -18.0 || r.IntegratedLufs > -8.0)
        {
            return new QcCheckItem("Spotify", QcStatus.Warning,
                loc.Format("Qc.Spotify.WarnSummary", r.IntegratedLufs),
                loc.GetString("Qc.Spotify.WarnDetail"));
        }
        // Penalty is how far the level sits above -14 LUFS, floored at 0. At -11 LUFS it is 3.0,
        // which is above 0.3, so the penalty text is used. At -14.2 LUFS it is 0, so the aligned
        // text is used.
        var penalty = Math.Max(0, r.IntegratedLufs - (-14.0));
        var detail = penalty > 0.3
            ? loc.Format("Qc.Spotify.PassPenalty", penalty, r.TruePeakDbtp)
            : loc.Format("Qc.Spotify.PassAligned", r.IntegratedLufs, r.TruePeakDbtp);
        return new QcCheckItem("Spotify", QcStatus.Pass, loc.GetString("Qc.Spotify.PassSummary"), detail);
    }

    private static QcCheckItem EvaluateAppleDigitalMasters(AnalysisReport r, uint sr, BitDepth bitDepth, ILocalizationService loc)
    {
        if (r.TruePeakDbtp > -0.95)
        {
            return new QcCheckItem("Apple Music", QcStatus.Fail,
                loc.Format("Qc.Apple.FailSummary", r.TruePeakDbtp),
                loc.GetString("Qc.Apple.FailDetail"));
        }
        // A 16-bit master gets this warning even when it is too loud, so the loudness warning
        // below shows only for other bit depths.
        if (bitDepth == BitDepth.Pcm16)
        {
            return new QcCheckItem("Apple Music", QcStatus.Warning,
                loc.GetString("Qc.Apple.Warn16Summary"),
                loc.Format("Qc.Apple.Warn16Detail", r.TruePeakDbtp, sr));
        }
        if (r.IntegratedLufs > -12.0)
        {
            return new QcCheckItem("Apple Music", QcStatus.Warning,
                loc.Format("Qc.Apple.WarnLoudSummary", r.IntegratedLufs),
                loc.GetString("Qc.Apple.WarnLoudDetail"));
        }
        return new QcCheckItem("Apple Music", QcStatus.Pass,
            loc.GetString("Qc.Apple.PassSummary"),
            loc.Format("Qc.Apple.PassDetail", r.IntegratedLufs, r.TruePeakDbtp, sr));
    }

    private static QcCheckItem EvaluateYouTubeTidal(AnalysisReport r, ILocalizationService loc)
    {
        if (r.TruePeakDbtp > -0.95)
        {
            return new QcCheckItem("YouTube / Tidal", QcStatus.Fail,
                loc.Format("Qc.Youtube.FailSummary", r.TruePeakDbtp),
                loc.GetString("Qc.Youtube.FailDetail"));
        }
        return new QcCheckItem("YouTube / Tidal", QcStatus.Pass,
            loc.GetString("Qc.Youtube.PassSummary"),
            loc.Format("Qc.Youtube.PassDetail", r.IntegratedLufs, r.TruePeakDbtp));
    }

    /// <summary>
    /// The platform label comes from localization, unlike the fixed platform names in the other
    /// rules.
    /// </summary>
    private static QcCheckItem EvaluateCdDistributor(AnalysisReport r, uint sr, ILocalizationService loc)
    {
        var platform = loc.GetString("Qc.Platform.Distributors");
        // A single clipped sample fails the check, whatever the true peak is. The peak ceiling of
        // -0.1 dBTP is looser than the -0.95 used for the streaming checks.
        if (r.ClippedSamples > 0 || r.TruePeakDbtp > -0.1)
        {
            return new QcCheckItem(platform, QcStatus.Fail,
                loc.Format("Qc.Dist.FailSummary", r.ClippedSamples),
                loc.GetString("Qc.Dist.FailDetail"));
        }
        // Any rate outside this set is only a warning, never a failure. For example, 192000 Hz
        // gives a warning.
        if (sr != 44100 && sr != 48000 && sr != 88200 && sr != 96000)
        {
            return new QcCheckItem(platform, QcStatus.Warning,
                loc.Format("Qc.Dist.WarnSrSummary", sr),
                loc.GetString("Qc.Dist.WarnSrDetail"));
        }
        return new QcCheckItem(platform, QcStatus.Pass,
            loc.GetString("Qc.Dist.PassSummary"),
            loc.Format("Qc.Dist.PassDetail", sr, r.TruePeakDbtp));
    }

    private static QcCheckItem EvaluatePhaseAndDynamics(AnalysisReport r, ILocalizationService loc)
    {
        var platform = loc.GetString("Qc.Platform.PhaseDynamics");
        // Negative correlation fails. A value from 0 up to, but not including, 0.25 only warns.
        if (r.StereoCorrelation < 0.0)
        {
            return new QcCheckItem(platform, QcStatus.Fail,
                loc.Format("Qc.Phase.FailSummary", r.StereoCorrelation),
                loc.GetString("Qc.Phase.FailDetail"));
        }
        if (r.StereoCorrelation < 0.25)
        {
            return new QcCheckItem(platform, QcStatus.Warning,
                loc.Format("Qc.Phase.WarnCorrSummary", r.StereoCorrelation),
                loc.GetString("Qc.Phase.WarnCorrDetail"));
        }
        // The crest warning is skipped when integrated loudness is at or below -40 LUFS, so very
        // quiet material with little crest factor is not flagged.
        if (r.CrestFactorDb < 5.0 && r.IntegratedLufs > -40.0)
        {
            return new QcCheckItem(platform, QcStatus.Warning,
                loc.Format("Qc.Phase.WarnCrestSummary", r.CrestFactorDb),
                loc.GetString("Qc.Phase.WarnCrestDetail"));
        }
        return new QcCheckItem(platform, QcStatus.Pass,
            loc.GetString("Qc.Phase.PassSummary"),
            loc.Format("Qc.Phase.PassDetail", r.StereoCorrelation, r.LoudnessRangeLu, r.CrestFactorDb));
    }

    public static string BuildMarkdownReport(ExportReport exportReport, QcEvaluationResult qc)
    {
        ArgumentNullException.ThrowIfNull(exportReport);
        ArgumentNullException.ThrowIfNull(qc);

        // Numbers are written with the invariant culture, so decimals always use a point whatever
        // the user's locale.
        var inv = CultureInfo.InvariantCulture;
        var sb = new StringBuilder();
        sb.AppendLine("# LufsForge — Rapport Qualité (QC)");
        sb.AppendLine();
        // Uses local time with its UTC offset, not UTC.
        sb.AppendLine(inv, $"- **Date** : {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz}");
        // A missing SourceInfo or FilePath is shown as N/A instead of failing.
        sb.AppendLine(inv, $"- **Source** : `{exportReport.Before.SourceInfo?.FilePath ?? "N/A"}`");
        sb.AppendLine(inv, $"- **Master exporté** : `{exportReport.OutputPath}`");
        sb.AppendLine(inv, $"- **Format de sortie** : `{exportReport.OutputFormat}` / `{exportReport.OutputBitDepth}` / `{exportReport.OutputSampleRate} Hz`");
        // The three-part format gives positive drive an explicit plus sign, so 1.5 shows as +1.50,
        // -0.25 shows as -0.25, and 0 shows as 0.00.
        sb.AppendLine(inv, $"- **Drive limiteur calibré** : `{exportReport.AppliedLimiterDriveDb:+0.00;-0.00;0.00} dB` (Safety trim : `{exportReport.AppliedSafetyTrimDb:0.00} dB`)");
        sb.AppendLine();
        sb.AppendLine("## Comparaison Avant / Après (ITU-R BS.1770-4 / EBU R128)");
        sb.AppendLine();
        sb.AppendLine("| Métrique | Mix Source | Master Final |");
        sb.AppendLine("| :--- | ---: | ---: |");
        sb.AppendLine(inv, $"| Integrated Loudness | {exportReport.Before.IntegratedLufs:F2} LUFS | **{exportReport.After.IntegratedLufs:F2} LUFS** |");
        sb.AppendLine(inv, $"| Short-Term Max | {exportReport.Before.ShortTermMaxLufs:F2} LUFS | {exportReport.After.ShortTermMaxLufs:F2} LUFS |");
        sb.AppendLine(inv, $"| Loudness Range (LRA) | {exportReport.Before.LoudnessRangeLu:F2} LU | {exportReport.After.LoudnessRangeLu:F2} LU |");
        sb.AppendLine(inv, $"| True Peak (4x) | {exportReport.Before.TruePeakDbtp:F2} dBTP | **{exportReport.After.TruePeakDbtp:F2} dBTP** |");
        sb.AppendLine(inv, $"| Sample Peak | {exportReport.Before.SamplePeakDbfs:F2} dBFS | {exportReport.After.SamplePeakDbfs:F2} dBFS |");
        sb.AppendLine(inv, $"| Crest Factor | {exportReport.Before.CrestFactorDb:F2} dB | {exportReport.After.CrestFactorDb:F2} dB |");
        sb.AppendLine(inv, $"| Corrélation Stéréo | {exportReport.Before.StereoCorrelation:F2} | {exportReport.After.StereoCorrelation:F2} |");
        sb.AppendLine(inv, $"| Échantillons écrêtés | {exportReport.Before.ClippedSamples} | {exportReport.After.ClippedSamples} |");
        sb.AppendLine();
        sb.AppendLine("## Conformité Plateformes de Distribution");
        sb.AppendLine();
        foreach (var check in qc.Checks)
        {
            // Any status other than Pass or Warning is shown as [FAIL].
            var icon = check.Status == QcStatus.Pass ? "[OK]" : check.Status == QcStatus.Warning ? "[WARN]" : "[FAIL]";
            sb.AppendLine(inv, $"- {icon} **{check.Platform}** — {check.Summary} : {check.Detail}");
        }
        return sb.ToString();
    }
}
