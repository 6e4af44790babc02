/*
 * Drives the main mastering screen: the constructor wires child view models, picks the first
 * localized preset, genre and character, seeds undo history and starts three dispatcher timers
 * (meters, a 180 ms analysis debounce and a 420 ms history debounce). Parameter edits go through
 * OnAnyParamChanged and ScheduleHistoryRecord, which restarts the history timer so a burst of
 * edits becomes one snapshot; undo, redo and slot switches flush that pending snapshot first. The
 * _suppressLiveUpdates flag brackets bulk property changes so they do not each schedule history.
 * What the user hears (reference, original or master) is derived from IsListeningReference,
 * HasReference and IsBypassed, both for the engine and for the split-view highlights. With a null
 * engine the view model still builds, but engine-dependent work returns early.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.App.Services;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.Core.Sessions;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The engine can arrive as null, in which case engineInitError feeds the status text and the
    /// export and album batch services stay null; telemetry falls back to a NullAppTelemetryService
    /// when not supplied.
    /// </summary>
    public MainWindowViewModel(
        IMasteringEngine engine,
        ISessionProjectRepository sessionRepo,
        IUserPresetRepository presetRepo,
        IUserPreferencesRepository prefsRepo,
        ILocalizationService localization,
        StudioMaster.Core.Licensing.ILicenseService licenseService,
        StudioMaster.Core.Licensing.ILicenseFeatureGate featureGate,
        IExternalLinkOpener linkOpener,
        string? engineInitError = null,
        IAppTelemetryService? telemetry = null,
        StudioMaster.Core.Licensing.ITrialStateService? trialService = null)
    {
        _engine = engine;
        _exportService = engine is not null
            ? new StudioMaster.Core.Export.DistributionExportService(engine, localization)
            : null;
        _prefsRepo = prefsRepo;
        _localization = localization;
        _linkOpener = linkOpener;
        _telemetry = telemetry ?? new NullAppTelemetryService();
        Loc = new StudioMaster.App.Localization.LocalizationProxy(_localization);
        AvailableLanguages = _localization.AvailableLanguages;
        _selectedLanguage = _localization.CurrentDescriptor;
        // The placeholder texts are localized here so the headers read correctly before any file
        // or reference is loaded.
        _loadedFileName = Loc["Status.NoFile"];
        _referenceFileName = Loc["Status.NoRef"];
        _activeListenBadge = Loc["Split.ListenActiveMaster"];
        UpdateSplitVisualHighlights();

        Licensing = new LicensingViewModel(licenseService, featureGate, _localization, linkOpener, SetStatus, _ => Stems.RefreshTrialBadge());
        Metrology = new MetrologyViewModel(_localization);
        Ai = new AiAssistantViewModel(_localization);
        Sessions = new SessionPresetsViewModel(sessionRepo, presetRepo, prefsRepo);
        WhatsNew = new WhatsNewViewModel(_localization);
        // Presets[0], Genres[0] and Characters[0] below require the localized lists to be
        // non-empty; indexing an empty collection throws.
        Presets = new ObservableCollection<PlatformPreset>(PlatformPresets.GetLocalized(_localization.CurrentLanguage));
        _selectedPreset = Presets[0];
        Genres = new ObservableCollection<GenreProfile>(GenreProfiles.GetLocalized(_localization.CurrentLanguage));
        SelectedGenre = Genres[0];
        Characters = new ObservableCollection<CharacterProfile>(CharacterProfiles.GetLocalized(_localization.CurrentLanguage));
        SelectedCharacter = Characters[0];
        IsFfmpegAvailable = StudioMaster.Core.Export.OptionalMp3Transcoder.IsFfmpegAvailable();
        // Read before the meter timer is created at the end of the constructor, which picks its
        // interval from this flag.
        _isLowGpuMode = prefsRepo.Load().LowGpuMode;

        AudioDevices = new ObservableCollection<AudioOutputDevice>();
        // Silent refresh: no status message, and it returns at once when the engine is null.
        RefreshAudioDevicesInternal(silent: true);

        Tour = new GuidedTourViewModel(prefsRepo, SetUiState, SetStatus);

        // A stored mode that does not parse, case-insensitively, falls back to AnalyticRealtime;
        // onEngineModeChanged below writes the enum name back so this parse round-trips on the next
        // start.
        var stemMode = Enum.TryParse<StudioMaster.Core.Ai.StemEngineMode>(prefsRepo.Load().PreferredStemEngineMode, ignoreCase: true, out var m)
            ? m
            : StudioMaster.Core.Ai.StemEngineMode.AnalyticRealtime;
        Multiband = new MultibandViewModel(OnAnyParamChanged);
        Stems = new StemRebalanceViewModel(
            OnAnyParamChanged,
            trialService: trialService,
            isProUnlocked: () => Licensing.IsProUnlocked,
            onStemTrialExhausted: () => Licensing.OpenProModalCommand.Execute(null),
            initialEngineMode: stemMode,
            initialLanguage: _localization.CurrentLanguage,
            onEngineModeChanged: value =>
            {
                var p = _prefsRepo.Load();
                p.PreferredStemEngineMode = value.ToString();
                _prefsRepo.Save(p);
            });
        _onnxPackStatusText = Loc.Format("Header.OnnxStatus", Stems.InstalledOnnxPackCount);

        // Like the export service, the album batch service exists only when the engine does;
        // AlbumBatchViewModel receives null otherwise.
        var albumBatch = engine is not null
            ? new StudioMaster.Core.Album.AlbumBatchService(engine)
            : null;
        Album = new AlbumBatchViewModel(
            albumBatch,
            getBaseRack: BuildParams,
            setGlobalStatus: msg => StatusMessage = msg,
            localization: _localization,
            busy => IsBusy = busy,
            restoreConsoleEngineAsync: RestoreConsoleEngineAfterBatchAsync);

        // The first platform preset supplies the starting rack parameters, including the EQ bands
        // synced below.
        var initialParams = SelectedPreset.CreateBaseParams();
        EqBands = new ObservableCollection<EqBandViewModel>();
        SyncEqBandsCollection(initialParams.EqBands);
        // Assumes the preset produced at least one EQ band; an empty list would throw here.
        SelectedEqBand = EqBands[0];

        if (_engine is not null)
        {
            // Properties are filled without recording history, and the history is then seeded from
            // BuildParams so the first snapshot matches what the properties now hold rather than
            // the raw preset.
            ApplyParamsToProperties(initialParams);
            _history.Initialize(BuildParams());
            RefreshEqCurveOnly();
            StatusMessage = Loc["Status.Ready"];
        }
        else
        {
            // Without an engine the raw preset parameters seed the history directly, since no
            // property round trip is run.
            _history.Initialize(initialParams);
            StatusMessage = $"Native engine initialization error: {engineInitError ?? "unknown"}";
        }

        // 33 ms normally, 66 ms in low-GPU mode; UpdateMeterTimerCadence later moves it between
        // these and 250 ms.
        _meterTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(_isLowGpuMode ? 66 : 33) };
        _meterTimer.Tick += OnMeterTick;
        _meterTimer.Start();
        _analysisDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(180) };
        // Each tick stops the debounce timer and runs the preview analysis once.
        _analysisDebounceTimer.Tick += OnAnalysisDebounceTimerTick;
        _historyDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(420) };
        // FlushPendingHistory stops this timer, so each burst of edits yields a single tick and at
        // most one snapshot.
        _historyDebounceTimer.Tick += (_, _) => FlushPendingHistory();
    }

    public StudioMaster.App.Localization.LocalizationProxy Loc { get; }
    public IReadOnlyList<LanguageDescriptor> AvailableLanguages { get; }
    public LicensingViewModel Licensing { get; }
    public MetrologyViewModel Metrology { get; }
    public AiAssistantViewModel Ai { get; }
    public SessionPresetsViewModel Sessions { get; }
    public WhatsNewViewModel WhatsNew { get; }
    public GuidedTourViewModel Tour { get; }
    public MultibandViewModel Multiband { get; }
    public StemRebalanceViewModel Stems { get; }
    public AlbumBatchViewModel Album { get; }

    public ObservableCollection<PlatformPreset> Presets { get; }
    public ObservableCollection<GenreProfile> Genres { get; }
    public ObservableCollection<CharacterProfile> Characters { get; }
    public ObservableCollection<AudioOutputDevice> AudioDevices { get; }
    public IReadOnlyList<EqFilterType> EqFilterTypes { get; } = Enum.GetValues<EqFilterType>();
    public IReadOnlyList<FilterSlope> FilterSlopes { get; } = Enum.GetValues<FilterSlope>();
    public IReadOnlyList<ChannelMode> ChannelModes { get; } = Enum.GetValues<ChannelMode>();
    public IReadOnlyList<SaturationMode> SaturationModes { get; } = Enum.GetValues<SaturationMode>();
    public IReadOnlyList<LimiterStyle> LimiterStyles { get; } = Enum.GetValues<LimiterStyle>();
    public IReadOnlyList<CodecSimulationMode> CodecSimulationModes { get; } = Enum.GetValues<CodecSimulationMode>();
    public IReadOnlyList<MonitorMode> MonitorModes { get; } = Enum.GetValues<MonitorMode>();
    public IReadOnlyList<BitDepth> BitDepthOptions { get; } = Enum.GetValues<BitDepth>();
    public IReadOnlyList<DitherMode> DitherModes { get; } = Enum.GetValues<DitherMode>();
    public IReadOnlyList<ExportFormat> ExportFormats { get; } = Enum.GetValues<ExportFormat>();
    public IReadOnlyList<string> SampleRateOptions { get; } = ["Native", "44100 Hz", "48000 Hz", "88200 Hz", "96000 Hz"];
    public IReadOnlyList<uint> OversamplingOptions { get; } = [4u, 8u];
    public ObservableCollection<EqBandViewModel> EqBands { get; }

    /// <summary>
    /// Export needs a loaded track and no running job; reference matching also needs a reference.
    /// </summary>
    public bool CanExport => HasAudio && !IsBusy;
    public bool CanMatchReference => HasAudio && HasReference && !IsBusy;
    /// <summary>
    /// Console is the fallback view, true only when neither split-compare nor album batch is on.
    /// </summary>
    public bool IsConsoleMode => !IsSplitCompareMode && !IsAlbumBatchMode;

    /// <summary>
    /// Undo stays enabled while a debounced snapshot is pending.
    /// Finalize+record occurs on Undo/slot switch so the just-touched slider is
    /// not lost when the user immediately reaches for the Undo button.
    /// </summary>
    public bool CanUndo => _history.CanUndo || _historyDebounceTimer.IsEnabled;

    public bool CanRedo => _history.CanRedo;
    /// <summary>
    /// The four slot flags mirror the history's active index and are raised together by
    /// NotifyHistoryStateChanged.
    /// </summary>
    public bool IsSlot0Active => _history.ActiveSlotIndex == 0;
    public bool IsSlot1Active => _history.ActiveSlotIndex == 1;
    public bool IsSlot2Active => _history.ActiveSlotIndex == 2;
    public bool IsSlot3Active => _history.ActiveSlotIndex == 3;

    public bool IsFfmpegAvailable { get; }
    public bool IsCodecActive => CodecSimulation != CodecSimulationMode.Off;
    /// <summary>
    /// When nothing is playing and metrology reports idle, the meter timer
    /// relaxes to 250 ms; otherwise it runs at 33 ms, or 66 ms in low-GPU mode.
    /// </summary>
    private void UpdateMeterTimerCadence()
    {
        // Returns when the timer does not exist yet, which covers anything that runs before the
        // constructor's final steps.
        if (_meterTimer is null) return;
        var wanted = IsPlaying || !Metrology.IsIdle
            ? (IsLowGpuMode ? TimeSpan.FromMilliseconds(66) : TimeSpan.FromMilliseconds(33))
            : TimeSpan.FromMilliseconds(250);
        // The interval is only assigned when it actually differs from the wanted cadence.
        if (_meterTimer.Interval != wanted) _meterTimer.Interval = wanted;
    }

    /// <summary>
    /// Re-reads licensing state from disk and the stem trial badge, both of which can change
    /// outside this view model.
    /// </summary>
    public void SyncSharedExternalState()
    {
        Licensing.RefreshFromDisk();
        Stems.RefreshTrialBadge();
    }

    [RelayCommand]
    private void RefreshAudioDevices()
    {
        RefreshAudioDevicesInternal(silent: false);
    }

    private void RefreshAudioDevicesInternal(bool silent)
    {
        if (_engine is null) return;
        try
        {
            // The previous device name is captured before the list is cleared so the same device
            // can be reselected.
            var prevName = SelectedAudioDevice?.Name;
            var devices = _engine.ListAudioDevices();
            // Clearing and refilling the list changes the selection; the flag keeps those changes
            // from scheduling a history snapshot.
            _suppressLiveUpdates = true;
            try
            {
                AudioDevices.Clear();
                foreach (var d in devices) AudioDevices.Add(d);
                // Selection order is the previous device by case-insensitive name, then the system
                // default, then the first device; an empty list leaves the selection null.
                var pick = AudioDevices.FirstOrDefault(d => string.Equals(d.Name, prevName, StringComparison.OrdinalIgnoreCase))
                           ?? AudioDevices.FirstOrDefault(d => d.IsDefault)
                           ?? AudioDevices.FirstOrDefault();
                SelectedAudioDevice = pick;
            }
            finally
            {
                _suppressLiveUpdates = false;
            }
            if (!silent) StatusMessage = Loc.Format("Status.AudioDevicesRefreshed", AudioDevices.Count);
        }
        catch (Exception ex) { if (!silent) StatusMessage = ex.Message; }
    }

    [RelayCommand]
    private void ToggleMonoMonitor()
    {
        // Any mode other than MonoSum, not just Studio, switches to MonoSum.
        MonitorMode = MonitorMode == MonitorMode.MonoSum
            ? MonitorMode.Studio
            : MonitorMode.MonoSum;
    }

    [RelayCommand]
    private async Task ApplyMixDoctorFixesAsync()
    {
        // Needs an engine, a loaded track and a finished AI analysis whose issue codes drive the
        // fixes.
        if (_engine is null || !HasAudio || Ai.LastAiAnalysis is null) return;

        // HealthyMix is not a problem code, so a result with only that code reports a clean mix
        // and changes nothing.
        var codes = Ai.LastAiAnalysis.Issues
            .Select(i => i.Code)
            .Where(c => !string.Equals(c, "HealthyMix", StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (codes.Count == 0)
        {
            StatusMessage = Loc["Ai.CleanMix"];
            return;
        }

        // applied counts recognized codes only; unknown codes are skipped, and a repeated code
        // applies its fix again and counts twice.
        int applied = 0;
        // The setters below would each schedule history; suppression lets a single
        // OnAnyParamChanged afterwards record the whole set of fixes as one change.
        _suppressLiveUpdates = true;
        try
        {
            foreach (var code in codes)
            {
                switch (code)
                {
                    case "SubExcess":
                        HpfEnabled = true;
                        // Raises the high-pass cutoff to at least 32 Hz but never lowers a higher
                        // setting.
                        HpfFreqHz = Math.Max(HpfFreqHz, 32);
                        applied++;
                        break;
                    case "MudBuildup":
                        EqEnabled = true;
                        // Works on the second EQ band only if it exists; the fix is counted even
                        // when the band is missing, with only EqEnabled changed.
                        if (EqBands.Count > 1)
                        {
                            var band = EqBands[1];
                            band.Enabled = true;
                            band.DynamicEnabled = true;
                            band.DynamicThresholdDb = -18;
                            // Range is pushed to at least -3 dB deep: -1 becomes -3, while -6
                            // stays. Gain drops 1.2 dB within ±6 dB, so 0 becomes -1.2 and -5.5
                            // clamps to -6.
                            band.DynamicRangeDb = Math.Min(band.DynamicRangeDb, -3);
                            band.GainDb = Math.Clamp(band.GainDb - 1.2, -6, 6);
                        }
                        applied++;
                        break;
                    case "HarshSibilance":
                        EqEnabled = true;
                        // Same dynamic cut as the mud fix, applied to the fifth band when it
                        // exists.
                        if (EqBands.Count > 4)
                        {
                            var band = EqBands[4];
                            band.Enabled = true;
                            band.DynamicEnabled = true;
                            band.DynamicThresholdDb = -18;
                            band.DynamicRangeDb = Math.Min(band.DynamicRangeDb, -3);
                            band.GainDb = Math.Clamp(band.GainDb - 1.2, -6, 6);
                        }
                        applied++;
                        break;
                    case "PhaseRisk":
                        StereoEnabled = true;
                        // Mono-maker cutoff goes to at least 125 Hz and stereo width is capped at
                        // 1.05; settings already past these are kept.
                        MonoMakerHz = Math.Max(MonoMakerHz, 125);
                        StereoWidth = Math.Min(StereoWidth, 1.05);
                        applied++;
                        break;
                    case "ClippedSource":
                        // Pulls input trim down 2 dB inside ±12 dB, so -11 becomes -12.
                        InputTrimDb = Math.Clamp(InputTrimDb - 2.0, -12, 12);
                        applied++;
                        break;
                    case "OverCompressed":
                        // Compressor mix is halved and capped at 0.45: 1.0 becomes 0.45 and 0.6
                        // becomes 0.3. Limiter drive drops 1 dB but not below 0.
                        CompMix = Math.Clamp(CompMix * 0.5, 0, 0.45);
                        LimiterStyle = LimiterStyle.Dynamic;
                        LimiterDriveDb = Math.Max(0, LimiterDriveDb - 1.0);
                        applied++;
                        break;
                }
            }
        }
        finally
        {
            _suppressLiveUpdates = false;
        }

        if (applied > 0)
        {
            // Bypass is cleared so the fixed master is what plays, and OnAnyParamChanged runs with
            // its default arguments, unlike undo and redo, which pass recordHistory: false.
            IsBypassed = false;
            OnAnyParamChanged();
            // Analysis runs right away instead of waiting for the debounce timer, so the
            // diagnostics reflect the fixes before the status is shown.
            await RunPreviewAnalysisAsync();
            StatusMessage = Loc.Format("Status.MixDoctorFixed", applied);
        }
    }

    public string LastOpenedFolder => Sessions.LastOpenedFolder;

    public void RememberFolder(string fileOrFolderPath)
    {
        Sessions.RememberFolder(fileOrFolderPath);
    }

    public void SetLanguageByCode(string code)
    {
        // A code matching no available language is ignored and the current language stays.
        var desc = AvailableLanguages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
        if (desc is not null) SelectedLanguage = desc;
    }

    private void SyncListenModeToEngine()
    {
        // Reference wins only when one is loaded, then bypass selects the original, else the
        // master; the loudness-match flag is passed with whichever mode is chosen.
        var mode = IsListeningReference && HasReference
            ? ListenSourceMode.Reference
            : IsBypassed
                ? ListenSourceMode.Original
                : ListenSourceMode.Master;
        _engine?.SetListenMode(mode, IsLoudnessMatched);
    }

    private void ScheduleHistoryRecord()
    {
        // Bulk updates under suppression never start the timer; their caller is responsible for
        // recording.
        if (_suppressLiveUpdates) return;
        // Stop then Start restarts the 420 ms countdown, so a slider dragged for two seconds
        // records once, 420 ms after its last move.
        _historyDebounceTimer.Stop();
        _historyDebounceTimer.Start();
    }

    /// <summary>
    /// CanUndo also depends on whether the debounce timer is running, so all history-derived
    /// properties are raised together whenever the history or the timer state changes.
    /// </summary>
    private void NotifyHistoryStateChanged()
    {
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        OnPropertyChanged(nameof(IsSlot0Active));
        OnPropertyChanged(nameof(IsSlot1Active));
        OnPropertyChanged(nameof(IsSlot2Active));
        OnPropertyChanged(nameof(IsSlot3Active));
    }

    private void FlushPendingHistory()
    {
        // A stopped timer means no edit is pending, so nothing is recorded.
        if (!_historyDebounceTimer.IsEnabled) return;
        _historyDebounceTimer.Stop();
        // CanUndo reads the stopped timer too, so the notifications follow even when RecordState
        // records nothing.
        _history.RecordState(BuildParams());
        NotifyHistoryStateChanged();
    }

    [RelayCommand]
    private void UndoRack()
    {
        FlushPendingHistory();
        var prev = _history.Undo();
        // Null means there is nothing to undo; the properties are left untouched.
        if (prev is null) return;
        // The restored state is applied and pushed without recordHistory so undoing does not
        // itself create a new history entry.
        ApplyParamsToProperties(prev);
        OnAnyParamChanged(recordHistory: false);
        NotifyHistoryStateChanged();
        StatusMessage = Loc["Status.Undone"];
    }

    [RelayCommand]
    private void RedoRack()
    {
        FlushPendingHistory();
        var next = _history.Redo();
        if (next is null) return;
        ApplyParamsToProperties(next);
        OnAnyParamChanged(recordHistory: false);
        NotifyHistoryStateChanged();
        StatusMessage = Loc["Status.Redone"];
    }

    [RelayCommand]
    private void SwitchSnapshotSlot(string slotArg)
    {
        // The command parameter is a string, parsed with the invariant culture; anything but 0 to
        // 3 is ignored. The status shows it 1-based, so "2" reports slot 3.
        if (!int.TryParse(slotArg, NumberStyles.Integer, CultureInfo.InvariantCulture, out var slot) || slot < 0 || slot >= 4) return;
        FlushPendingHistory();
        // The current parameters, with any pending edit already flushed, are handed to SwitchSlot
        // along with the target index.
        var loaded = _history.SwitchSlot(slot, BuildParams());
        ApplyParamsToProperties(loaded);
        OnAnyParamChanged(recordHistory: false);
        NotifyHistoryStateChanged();
        StatusMessage = Loc.Format("Status.SlotSwitched", slot + 1);
    }

    [RelayCommand]
    private void LoopChorus()
    {
        // Needs a detected chorus and a positive duration, since the ratios are turned into
        // seconds by multiplying with DurationSecs, e.g. 0.25 of 240 s is 60 s.
        if (!HasDetectedChorus || DurationSecs <= 0) return;
        SetLoopRange(ChorusStartRatio, ChorusEndRatio);
        SeekRatio(ChorusStartRatio);
        StatusMessage = Loc.Format("Status.ChorusLooped",
            FormatTime(ChorusStartRatio * DurationSecs),
            FormatTime(ChorusEndRatio * DurationSecs));
    }

    public void ImportOnnxStemPack(string filePath)
    {
        // Importing is gated behind the neural stem extraction Pro feature; a failed check returns
        // without touching the stem packs.
        if (!TryCheckProFeature(StudioMaster.Core.Licensing.ProFeature.NeuralStemPacks))
            return;

        try
        {
            var state = Stems.ImportCustomOnnxPack(filePath);
            OnnxPackStatusText = Loc.Format("Header.OnnxStatus", Stems.InstalledOnnxPackCount);
            // Only the first 12 hex characters of the hash are shown; any failure during import or
            // formatting lands in the catch and shows the exception message.
            StatusMessage = $"{state.Pack.DisplayName} (SHA-256: {state.ActualSha256Hex?[..12]}…)";
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Follows the same priority as SyncListenModeToEngine, so the highlighted pane always matches
    /// the audible source; the active pane gets the accent border and the higher opacity.
    /// </summary>
    private void UpdateSplitVisualHighlights()
    {
        if (IsListeningReference && HasReference)
        {
            ActiveListenBadge = Loc["Split.ListenActiveReference"];
            BeforePaneBorderBrush = new SolidColorBrush(Color.Parse("#252E40"), 1);
            AfterPaneBorderBrush = new SolidColorBrush(Color.Parse("#E879F9"), 1);
            BeforePaneOpacity = 0.72;
            AfterPaneOpacity = 0.85;
        }
        else if (IsBypassed)
        {
            ActiveListenBadge = Loc["Split.ListenActiveOriginal"];
            BeforePaneBorderBrush = new SolidColorBrush(Color.Parse("#F59E0B"), 1);
            AfterPaneBorderBrush = new SolidColorBrush(Color.Parse("#252E40"), 1);
            BeforePaneOpacity = 1.0;
            AfterPaneOpacity = 0.72;
        }
        else
        {
            ActiveListenBadge = Loc["Split.ListenActiveMaster"];
            BeforePaneBorderBrush = new SolidColorBrush(Color.Parse("#252E40"), 1);
            AfterPaneBorderBrush = new SolidColorBrush(Color.Parse("#38BDF8"), 1);
            BeforePaneOpacity = 0.72;
            AfterPaneOpacity = 1.0;
        }
    }

    [RelayCommand]
    private void ShowConsoleView()
    {
        // The other mode is cleared before this one is set, and IsConsoleMode is raised by hand
        // because it is computed from the two flags.
        IsSplitCompareMode = false;
        IsAlbumBatchMode = false;
        OnPropertyChanged(nameof(IsConsoleMode));
        OnPropertyChanged(nameof(IsSplitCompareMode));
        OnPropertyChanged(nameof(IsAlbumBatchMode));
    }

    [RelayCommand]
    private void ShowSplitCompareView()
    {
        IsAlbumBatchMode = false;
        IsSplitCompareMode = true;
        OnPropertyChanged(nameof(IsConsoleMode));
        OnPropertyChanged(nameof(IsSplitCompareMode));
        OnPropertyChanged(nameof(IsAlbumBatchMode));
    }

    [RelayCommand]
    private void ShowAlbumBatchView()
    {
        IsSplitCompareMode = false;
        IsAlbumBatchMode = true;
        OnPropertyChanged(nameof(IsConsoleMode));
        OnPropertyChanged(nameof(IsSplitCompareMode));
        OnPropertyChanged(nameof(IsAlbumBatchMode));
    }

    [RelayCommand]
    private void ToggleAbMode()
    {
        // Reference listening is cleared first because it takes priority over bypass; without
        // this, toggling bypass would not change what is heard.
        if (HasAudio)
        {
            IsListeningReference = false;
            IsBypassed = !IsBypassed;
        }
    }

    [RelayCommand]
    private void JumpToStart()
    {
        SeekRatio(0.0);
    }

    public async Task LoadReferenceFileAsync(string path)
    {
        // IsBusy blocks a second concurrent load and other busy work; an empty or whitespace path
        // is ignored.
        if (_engine is null || IsBusy || string.IsNullOrWhiteSpace(path)) return;
        IsBusy = true;
        StatusMessage = Loc.Format("Status.RefAnalyzing", System.IO.Path.GetFileName(path));

        try
        {
            // Reference analysis runs on the thread pool and the rest continues after the await.
            var analysis = await Task.Run(() => _engine.LoadReference(path));
            HasReference = true;
            ReferenceFileName = System.IO.Path.GetFileName(path);
            ReferenceBadgeText = $"{analysis.IntegratedLufs:F1} LUFS • {analysis.TruePeakDbtp:F1} dBTP";
            // Frequency bins from the reference are adopted only when none exist yet, so an axis
            // already set is kept.
            if (SpectrumFreqs is null || SpectrumFreqs.Count == 0)
                SpectrumFreqs = analysis.SpectrumFreqsHz;
            ReferenceSpectrumDb = analysis.SpectrumDb;
            StatusMessage = Loc.Format("Status.RefLoaded", ReferenceFileName, ReferenceBadgeText);
        }
        catch (Exception ex)
        {
            StatusMessage = Loc.Format("Status.RefLoadError", ex.Message);
        }
        finally
        {
            // Busy is cleared even when loading fails, so the UI is not left locked.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void ClearReference()
    {
        // Reference listening is turned off before the engine clears the reference, so the listen
        // mode falls back to master or original.
        IsListeningReference = false;
        _engine?.ClearReference();
        HasReference = false;
        ReferenceFileName = Loc["Status.NoRef"];
        ReferenceBadgeText = "-";
        ReferenceSpectrumDb = null;
        StatusMessage = Loc["Status.NoRef"];
    }
}
