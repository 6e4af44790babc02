/*
 * Builds the user-facing text for mastering results. FormatMixIssue turns one diagnostic into a
 * line with an icon prefix, FormatAutoMasterNotes builds an ordered list of notes about the chosen
 * settings, and FormatSourceWarning maps free-text warnings onto catalog entries. Every template
 * is looked up through the supplied ILocalizationService, whose Format fills placeholders using
 * the current culture, so numbers follow the selected language. The optional pre-analysis report
 * supplies measured values; when it is null, fixed defaults are passed instead, so each template
 * still receives all of its arguments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Localization;

public static class DspTextLocalizer
{
    public static string FormatMixIssue(MixDiagnosticIssue issue, AnalysisReport? beforeReport, ILocalizationService loc)
    {
        ArgumentNullException.ThrowIfNull(issue);
        ArgumentNullException.ThrowIfNull(loc);

        // Any severity other than "critical" or "warn", including null, gets the info icon.
        var icon = issue.Severity switch
        {
            "critical" => "[!]",
            "warn" => "[~]",
            _ => "[i]",
        };

        // Each known code maps to one catalog key, and the argument order must match that
        // template's placeholders. Unknown codes fall back to the issue's own untranslated Detail.
        // For MudBuildup the shown amount is the issue value plus 2.5, so a missing value gives
        // 1.5 + 2.5 = 4.0. For a clipped source the peak prefers the issue value, then the
        // report's true peak, then zero.
        var detail = issue.Code switch
        {
            "ClippedSource" => loc.Format(
                "Ai.Issue.ClippedSource",
                beforeReport?.ClippedSamples ?? 0,
                issue.ValueDb ?? beforeReport?.TruePeakDbtp ?? 0.0),
            "PhaseRisk" => loc.Format(
                "Ai.Issue.PhaseRisk",
                beforeReport?.StereoCorrelation ?? 0.0,
                issue.FreqHz ?? 120.0),
            "MudBuildup" => loc.Format(
                "Ai.Issue.MudBuildup",
                issue.FreqHz ?? 270.0,
                (issue.ValueDb ?? 1.5) + 2.5),
            "HarshSibilance" => loc.GetString("Ai.Issue.HarshSibilance"),
            "SubExcess" => loc.GetString("Ai.Issue.SubExcess"),
            "OverCompressed" => loc.Format(
                "Ai.Issue.OverCompressed",
                issue.ValueDb ?? beforeReport?.CrestFactorDb ?? 6.5),
            "HealthyMix" => loc.Format(
                "Ai.Issue.HealthyMix",
                beforeReport?.CrestFactorDb ?? 10.0,
                beforeReport?.LoudnessRangeLu ?? 6.0,
                beforeReport?.StereoCorrelation ?? 0.80),
            _ => issue.Detail,
        };

        return $"{icon} {detail}";
    }

    /// <summary>
    /// The Profile and Platform notes always come first. The other six are appended in a fixed
    /// order only when their condition holds, so the list holds between 2 and 8 entries.
    /// </summary>
    public static IReadOnlyList<string> FormatAutoMasterNotes(
        AutoMasterSuggestion suggestion,
        AnalysisReport? beforeReport,
        string genreName,
        string characterName,
        string platformName,
        double intensity,
        ILocalizationService loc)
    {
        ArgumentNullException.ThrowIfNull(suggestion);
        ArgumentNullException.ThrowIfNull(loc);

        var notes = new List<string>(8);
        var p = suggestion.Params;

        // Intensity is a fraction scaled to a percentage, so 0.75 is shown as 75.
        notes.Add(loc.Format(
            "AutoNote.Profile",
            genreName,
            characterName,
            intensity * 100.0));

        // The sample rate defaults to 48000 when the suggestion leaves it unset.
        notes.Add(loc.Format(
            "AutoNote.Platform",
            platformName,
            p.LimiterCeilingDbtp,
            p.TargetSampleRate ?? 48000u));

        // The chorus note needs a region longer than half a second. Equal or reversed start and
        // end times skip it.
        if (beforeReport is not null && beforeReport.ChorusEndSecs > beforeReport.ChorusStartSecs + 0.5)
        {
            notes.Add(loc.Format(
                "AutoNote.Chorus",
                FormatTime(beforeReport.ChorusStartSecs),
                FormatTime(beforeReport.ChorusEndSecs),
                beforeReport.ChorusLufs));
        }

        // The note appears only if at least one enabled dynamic band moves more than 0.1 dB in
        // either direction.
        if (p.EqBands.Any(b => b.DynamicEnabled && Math.Abs(b.DynamicRangeDb) > 0.1))
        {
            notes.Add(loc.GetString("AutoNote.DynEq"));
        }

        // The count check guards the fixed indices 0, 1, 3 and 6 read below. With fewer than seven
        // bands the summary is skipped.
        if (p.EqBands.Count >= 7)
        {
            notes.Add(loc.Format(
                "AutoNote.EqSummary",
                p.EqBands.Count,
                p.EqBands[0].GainDb,
                p.EqBands[1].GainDb,
                p.EqBands[3].GainDb,
                p.EqBands[6].GainDb));
        }

        if (p.CompressorEnabled)
        {
            notes.Add(loc.Format(
                "AutoNote.Glue",
                p.CompRatio,
                p.CompAttackMs,
                p.CompSidechainHpfHz,
                p.CompMix * 100.0));
        }

        if (p.SaturationEnabled)
        {
            notes.Add(loc.Format(
                "AutoNote.Saturation",
                p.SaturationMode.ToString(),
                p.SaturationDriveDb,
                p.SaturationMix * 100.0));
        }

        if (p.PreClipperEnabled)
        {
            notes.Add(loc.Format(
                "AutoNote.PreClipper",
                p.PreClipperThresholdDb,
                p.PreClipperMix * 100.0));
        }

        return notes;
    }

    public static string FormatSourceWarning(string? rawWarning, ILocalizationService loc)
    {
        if (string.IsNullOrWhiteSpace(rawWarning))
        {
            return string.Empty;
        }

        // Matching is a case-insensitive substring search tested in order. A warning that mentions
        // both "lossy" and "mono" yields only the lossy message, and a warning with no match is
        // returned unchanged.
        var lower = rawWarning.ToLowerInvariant();

        if (lower.Contains("lossy"))
        {
            return loc.GetString("Warn.LossySource");
        }

        if (lower.Contains("low source sample rate") || lower.Contains("sample rate"))
        {
            return loc.GetString("Warn.LowSampleRate");
        }

        if (lower.Contains("mono source") || lower.Contains("mono"))
        {
            return loc.GetString("Warn.MonoSource");
        }

        return rawWarning;
    }

    private static string FormatTime(double seconds)
    {
        // Negative times clamp to zero. Minutes come from the total rather than wrapping, so 4530
        // seconds shows as 75:30. Invariant culture keeps the format fixed whatever language is
        // selected.
        var ts = TimeSpan.FromSeconds(Math.Max(0.0, seconds));
        return string.Create(
            CultureInfo.InvariantCulture,
            $"{(int)ts.TotalMinutes:00}:{ts.Seconds:00}");
    }
}
