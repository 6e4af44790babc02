/*
 * Holds the latest AI mix analysis, auto-master suggestion and pre-master analysis report, and
 * turns them into localized text and lists for the UI to bind. Each setter stores its input and
 * then rebuilds the matching display text. RefreshLocalizedText rebuilds both outputs from the
 * cached inputs, so switching language needs no new analysis. The before-report is read while
 * issues and notes are formatted, so it should be set before the others, or a refresh run
 * afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;

namespace StudioMaster.App.ViewModels;

public sealed partial class AiAssistantViewModel : ObservableObject
{
    private readonly ILocalizationService _localization;

    /// <summary>
    /// Cached inputs. The refresh methods rebuild all displayed text from these fields and the
    /// localization service.
    /// </summary>
    private AiMixAnalysis? _lastAiAnalysis;
    private AutoMasterSuggestion? _lastAutoMasterSuggestion;
    private AnalysisReport? _beforeReport;

    [ObservableProperty]
    private string _aiGenreSummary;

    [ObservableProperty]
    private bool _hasAiAnalysis;

    // Mémoire pour re-calculer l'autre langue instantanément lors du switch
    private string _lastGenreName = string.Empty;
    private string _lastCharacterName = string.Empty;
    private string _lastPlatformName = string.Empty;
    private double _lastIntensity = 0.72;

    public ObservableCollection<string> AiDiagnosticIssues { get; } = new();
    public ObservableCollection<string> AutoMasterNotes { get; } = new();
    public ObservableCollection<string> SourceWarnings { get; } = new();

    public AiAssistantViewModel(ILocalizationService localization)
    {
        _localization = localization;
        // Assigns the backing field directly during construction, so no change notification fires
        // and the initial summary is in the current language.
        _aiGenreSummary = _localization.GetString("Ai.NoAnalysis");
    }

    public AiMixAnalysis? LastAiAnalysis => _lastAiAnalysis;

    public void SetBeforeReport(AnalysisReport? report)
    {
        _beforeReport = report;
        SourceWarnings.Clear();
        // A null report or one without source info leaves the warnings list empty rather than
        // keeping the old entries.
        if (report?.SourceInfo is not null)
        {
            foreach (var warning in report.SourceInfo.Warnings)
            {
                SourceWarnings.Add(warning);
            }
        }
    }

    public void SetAiAnalysis(AiMixAnalysis? analysis)
    {
        _lastAiAnalysis = analysis;
        HasAiAnalysis = analysis is not null;
        RefreshAiSummaryText();
    }

    public void SetAutoMasterSuggestion(AutoMasterSuggestion? suggestion, string genreName, string characterName, string platformName, double intensity)
    {
        _lastAutoMasterSuggestion = suggestion;
        _lastGenreName = genreName;
        _lastCharacterName = characterName;
        _lastPlatformName = platformName;
        _lastIntensity = intensity;
        RefreshAutoMasterNotes();
    }

    public void SetRawAutoMasterNotes(IEnumerable<string> notes)
    {
        // Dropping the suggestion makes later language refreshes leave these raw notes untouched,
        // because RefreshAutoMasterNotes returns early when there is no suggestion.
        _lastAutoMasterSuggestion = null;
        AutoMasterNotes.Clear();
        foreach (var note in notes)
        {
            AutoMasterNotes.Add(note);
        }
    }

    public void RefreshLocalizedText(string? updatedCharacterName = null)
    {
        // A null or blank name keeps the previously stored character name.
        if (!string.IsNullOrWhiteSpace(updatedCharacterName))
        {
            _lastCharacterName = updatedCharacterName;
        }
        RefreshAiSummaryText();
        RefreshAutoMasterNotes();
    }

    private void RefreshAiSummaryText()
    {
        AiDiagnosticIssues.Clear();
        if (_lastAiAnalysis is null)
        {
            AiGenreSummary = _localization.GetString("Ai.NoAnalysis");
            return;
        }

        AiGenreSummary = _localization.Format(
            "Ai.DetectedSummary",
            _lastAiAnalysis.DetectedGenreName,
            _lastAiAnalysis.Confidence,
            FormatTime(_lastAiAnalysis.ChorusStartSecs),
            FormatTime(_lastAiAnalysis.ChorusEndSecs),
            _lastAiAnalysis.ChorusLufs);

        // An analysis with no issues shows a single clean-mix line instead of an empty list.
        if (_lastAiAnalysis.Issues.Count == 0)
        {
            AiDiagnosticIssues.Add(_localization.GetString("Ai.CleanMix"));
            return;
        }

        foreach (var issue in _lastAiAnalysis.Issues)
        {
            AiDiagnosticIssues.Add(DspTextLocalizer.FormatMixIssue(issue, _beforeReport, _localization));
        }
    }

    private void RefreshAutoMasterNotes()
    {
        // Returns before clearing, so raw notes or earlier notes stay visible when there is no
        // suggestion.
        if (_lastAutoMasterSuggestion is null) return;

        AutoMasterNotes.Clear();
        var formattedNotes = DspTextLocalizer.FormatAutoMasterNotes(
            _lastAutoMasterSuggestion,
            _beforeReport,
            _lastGenreName,
            _lastCharacterName,
            _lastPlatformName,
            _lastIntensity,
            _localization);

        foreach (var note in formattedNotes)
        {
            AutoMasterNotes.Add(note);
        }
    }

    private static string FormatTime(double secs)
    {
        // NaN, infinite or negative times display as "00:00".
        if (double.IsNaN(secs) || double.IsInfinity(secs) || secs < 0)
        {
            return "00:00";
        }

        var ts = TimeSpan.FromSeconds(secs);
        // Minutes are not wrapped at 60. For example, 125.7 s becomes "02:05" and 3725 s becomes
        // "62:05".
        return string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{(int)ts.TotalMinutes:00}:{ts.Seconds:00}");
    }
}
