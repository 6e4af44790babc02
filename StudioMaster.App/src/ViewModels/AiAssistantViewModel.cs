/*
 * Keeps the latest mix analysis, source report and auto-master suggestion, and rebuilds the bound
 * text lists, genre summary and banner from them through the localization service. Each setter
 * stores its input and then calls the matching refresh. RefreshLocalizedText reruns every refresh
 * after a language change and looks up the genre and platform names again from their ids.
 * SetBeforeReport refreshes only the source warnings, so issue lines and notes that also read the
 * report are rebuilt only by their own setters or by RefreshLocalizedText.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using System.Collections.ObjectModel;
using System.Globalization;

namespace StudioMaster.App.ViewModels;

/// <summary>AI Assistant: Mix Doctor, AutoMaster, localized issue lists.</summary>
public sealed partial class AiAssistantViewModel : ObservableObject
{
    private readonly ILocalizationService _localization;
    /// <summary>
    /// An empty id means the name passed in stays fixed across language changes instead of being
    /// looked up again.
    /// </summary>
    private string _lastGenreId = string.Empty;
    private string _lastGenreName = string.Empty;
    private string _lastCharacterName = string.Empty;
    private string _lastPlatformId = string.Empty;
    private string _lastPlatformName = string.Empty;
    private double _lastIntensity = 0.72;
    private AiMixAnalysis? _lastAiAnalysis;
    private AutoMasterSuggestion? _lastAutoMasterSuggestion;
    private AnalysisReport? _beforeReport;

    public AiAssistantViewModel(ILocalizationService localization)
    {
        _localization = localization;
        // Both texts start as the no-analysis message, so the view shows it before any analysis
        // arrives.
        _aiGenreSummary = _localization.GetString("Ai.NoAnalysis");
        _mixDoctorBannerText = _localization.GetString("Ai.NoAnalysis");
    }

    public ObservableCollection<string> AiDiagnosticIssues { get; } = new();
    public ObservableCollection<string> AutoMasterNotes { get; } = new();
    public ObservableCollection<string> SourceWarnings { get; } = new();

    [ObservableProperty]
    private string _aiGenreSummary = string.Empty;

    [ObservableProperty]
    private bool _hasAiAnalysis;

    [ObservableProperty]
    private bool _hasFixableIssues;

    [ObservableProperty]
    private string _mixDoctorBannerText = string.Empty;

    public AiMixAnalysis? LastAiAnalysis => _lastAiAnalysis;

    public void SetBeforeReport(AnalysisReport? report)
    {
        _beforeReport = report;
        RefreshSourceWarnings();
    }

    public void SetAiAnalysis(AiMixAnalysis? analysis)
    {
        _lastAiAnalysis = analysis;
        HasAiAnalysis = analysis is not null;
        RefreshAiSummaryText();
    }

    /// <summary>
    /// Without genreId and platformId, the names given here are shown as they are and never
    /// re-localized.
    /// </summary>
    public void SetAutoMasterSuggestion(
        AutoMasterSuggestion suggestion,
        string genreName,
        string characterName,
        string platformName,
        double intensity,
        string? genreId = null,
        string? platformId = null)
    {
        _lastAutoMasterSuggestion = suggestion;
        _lastGenreId = genreId ?? string.Empty;
        _lastGenreName = genreName;
        _lastCharacterName = characterName;
        _lastPlatformId = platformId ?? string.Empty;
        _lastPlatformName = platformName;
        _lastIntensity = intensity;
        RefreshAutoMasterNotes();
    }

    public void SetRawAutoMasterNotes(IEnumerable<string> notes)
    {
        // Clearing the suggestion makes RefreshAutoMasterNotes return early, so a later language
        // refresh leaves these raw notes in place.
        _lastAutoMasterSuggestion = null;
        AutoMasterNotes.Clear();
        foreach (string n in notes)
        {
            AutoMasterNotes.Add(n);
        }
    }

    public void RefreshLocalizedText(string? updatedCharacterName = null)
    {
        // A blank name keeps the previous character name.
        if (!string.IsNullOrWhiteSpace(updatedCharacterName))
        {
            _lastCharacterName = updatedCharacterName;
        }

        if (!string.IsNullOrWhiteSpace(_lastGenreId))
        {
            _lastGenreName = GenreProfiles.GetById(_lastGenreId, _localization.CurrentLanguage).Name;
        }

        if (!string.IsNullOrWhiteSpace(_lastPlatformId))
        {
            _lastPlatformName = PlatformPresets.GetById(_lastPlatformId, _localization.CurrentLanguage).Name;
        }

        RefreshSourceWarnings();
        RefreshAiSummaryText();
        RefreshAutoMasterNotes();
    }

    private void RefreshSourceWarnings()
    {
        SourceWarnings.Clear();
        if (_beforeReport?.SourceInfo is not null)
        {
            foreach (string w in _beforeReport.SourceInfo.Warnings)
            {
                SourceWarnings.Add(
                    DspTextLocalizer.FormatSourceWarning(w, _localization));
            }
        }
    }

    private void RefreshAiSummaryText()
    {
        AiDiagnosticIssues.Clear();

        if (_lastAiAnalysis is null)
        {
            AiGenreSummary = _localization.GetString("Ai.NoAnalysis");
            HasFixableIssues = false;
            MixDoctorBannerText = _localization.GetString("Ai.NoAnalysis");
            return;
        }

        // The id is preferred so the genre name follows the current language; the stored name is
        // used only when no id was detected.
        string genreDisplay = !string.IsNullOrWhiteSpace(_lastAiAnalysis.DetectedGenreId)
            ? GenreProfiles.GetById(_lastAiAnalysis.DetectedGenreId, _localization.CurrentLanguage).Name
            : _lastAiAnalysis.DetectedGenreName;

        AiGenreSummary = _localization.Format(
            "Ai.DetectedSummary",
            genreDisplay,
            _lastAiAnalysis.Confidence,
            FormatTime(_lastAiAnalysis.ChorusStartSecs),
            FormatTime(_lastAiAnalysis.ChorusEndSecs),
            _lastAiAnalysis.ChorusLufs);

        // HasFixableIssues ignores the HealthyMix code in any letter case, so Issues =
        // [HealthyMix] gives false even though the list still shows that issue's formatted line.
        List<MixDiagnosticIssue> actionable = _lastAiAnalysis.Issues
            .Where(i => !string.Equals(i.Code, "HealthyMix", StringComparison.OrdinalIgnoreCase))
            .ToList();

        HasFixableIssues = actionable.Count > 0;

        // An empty issue list gets the clean-mix message as its single line and in the banner.
        if (_lastAiAnalysis.Issues.Count == 0)
        {
            string healthy = _localization.GetString("Ai.CleanMix");
            AiDiagnosticIssues.Add(healthy);
            // Confidence is a fraction shown as a whole percent, for example 0.874 gives "87%".
            MixDoctorBannerText = $"{genreDisplay} ({_lastAiAnalysis.Confidence * 100:F0}%) · {healthy}";
            return;
        }

        foreach (MixDiagnosticIssue issue in _lastAiAnalysis.Issues)
        {
            AiDiagnosticIssues.Add(
                DspTextLocalizer.FormatMixIssue(issue, _beforeReport, _localization));
        }

        // Issues is not empty here, so at least one line was added and the banner shows the first
        // one.
        string firstLine = AiDiagnosticIssues.FirstOrDefault() ?? string.Empty;
        MixDoctorBannerText = $"{genreDisplay} ({_lastAiAnalysis.Confidence * 100:F0}%) · {firstLine}";
    }

    private void RefreshAutoMasterNotes()
    {
        // A null suggestion leaves the current notes untouched rather than clearing them.
        if (_lastAutoMasterSuggestion is null)
        {
            return;
        }

        AutoMasterNotes.Clear();
        foreach (string n in DspTextLocalizer.FormatAutoMasterNotes(
                     _lastAutoMasterSuggestion,
                     _beforeReport,
                     _lastGenreName,
                     _lastCharacterName,
                     _lastPlatformName,
                     _lastIntensity,
                     _localization))
        {
            AutoMasterNotes.Add(n);
        }
    }

    /// <summary>
    /// Produces minutes:seconds with invariant digits. NaN, infinite or negative input gives
    /// "00:00". Minutes are total minutes and seconds are truncated, so 125.7 gives "02:05" and
    /// 3725 gives "62:05" with no hour field.
    /// </summary>
    private static string FormatTime(double secs)
    {
        if (double.IsNaN(secs) || double.IsInfinity(secs) || secs < 0)
        {
            return "00:00";
        }

        TimeSpan ts = TimeSpan.FromSeconds(secs);
        return string.Create(CultureInfo.InvariantCulture, $"{(int)ts.TotalMinutes:00}:{ts.Seconds:00}");
    }
}
