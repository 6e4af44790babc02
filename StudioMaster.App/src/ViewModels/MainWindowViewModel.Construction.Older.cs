/*
 * Drives the main mastering screen. Every rack edit funnels into OnAnyParamChanged, which sends
 * BuildParams to the engine to get a fresh EQ curve. It then restarts two debounce timers: one
 * records a history state 420 ms after the last edit, and one runs a preview analysis 180 ms after
 * it when audio is loaded. Undo, redo and snapshot slots return parameter sets from the shared
 * history service, which are applied through ApplyParamsToProperties with history recording off,
 * so a restore never logs itself. Playback commands push listen mode and loop range to the engine
 * before Play. With a null engine the object still builds, but engine-dependent commands return
 * early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.App.Localization;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Ai;
using StudioMaster.Core.Album;
using StudioMaster.Core.Export;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.Core.Sessions;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Holds the undo/redo stack and the four snapshot slots; the constructor initializes it before
    /// any command or CanUndo/IsSlotNActive query reads it.
    /// </summary>
    private readonly RackHistoryService _history = new();
    /// <summary>
    /// A semaphore with a single slot, so at most one holder can be inside at a time.
    /// </summary>
    private readonly SemaphoreSlim _previewGate = new(1, 1);
    /// <summary>
    /// Both start at -1, below any non-negative whole-second value.
    /// </summary>
    private long _lastTimePosSec = -1;
    private long _lastTimeDurSec = -1;

    /// <summary>
    /// The engine may be null; engineInitError is only read on that path, where it goes into the
    /// status message.
    /// </summary>
    public MainWindowViewModel(
        IMasteringEngine engine,
        ISessionProjectRepository sessionRepo,
        IUserPresetRepository presetRepo,
        IUserPreferencesRepository prefsRepo,
        ILocalizationService localization,
        ILicenseService licenseService,
        ILicenseFeatureGate featureGate,
        IExternalLinkOpener linkOpener,
        string? engineInitError = null)
    {
        _engine = engine;
        // No export service exists without an engine, matching the album service below.
        _exportService = engine is null ? null : new DistributionExportService(engine);
        _prefsRepo = prefsRepo;
        _localization = localization;
        Loc = new LocalizationProxy(_localization);
        AvailableLanguages = _localization.AvailableLanguages;
        _selectedLanguage = _localization.CurrentDescriptor;
        _loadedFileName = Loc["Status.NoFile"];
        _referenceFileName = Loc["Status.NoRef"];
        _activeListenBadge = Loc["Split.ListenActiveMaster"];

        // Child view models get a callback that writes StatusMessage, so they all report through
        // this one status line.
        Licensing = new LicensingViewModel(licenseService, featureGate, _localization, linkOpener, msg => StatusMessage = msg);
        Metrology = new MetrologyViewModel(_localization);
        Ai = new AiAssistantViewModel(_localization);
        Sessions = new SessionPresetsViewModel(sessionRepo, presetRepo, prefsRepo);

        Presets = PlatformPresets.All;
        // Picks the first entry; indexing with [0] requires the list to be non-empty, otherwise
        // construction throws.
        SelectedPreset = Presets[0];

        Genres = GenreProfiles.All;
        SelectedGenre = Genres[0];

        Characters = new ObservableCollection<CharacterProfile>(CharacterProfiles.GetLocalized(_localization.CurrentLanguage));
        SelectedCharacter = Characters[0];

        IsFfmpegAvailable = OptionalMp3Transcoder.IsFfmpegAvailable();

        AudioDevices = new ObservableCollection<AudioOutputDevice>();
        if (_engine is not null)
        {
            try
            {
                foreach (var dev in _engine.ListAudioDevices())
                {
                    AudioDevices.Add(dev);
                }
                // Prefers the device flagged as default, then the first listed, then null when
                // none were enumerated.
                _selectedAudioDevice = AudioDevices.FirstOrDefault(d => d.IsDefault) ?? AudioDevices.FirstOrDefault();
            }
            catch { /* fallback to no device enumerated */ }
        }

        // The tour callback clears album mode before setting split mode, so the two view flags are
        // never both true and IsConsoleMode stays consistent.
        Tour = new GuidedTourViewModel(
            prefsRepo,
            (splitMode, tabIndex) =>
            {
                if (splitMode.HasValue)
                {
                    IsAlbumBatchMode = false;
                    IsSplitCompareMode = splitMode.Value;
                }

                if (tabIndex.HasValue)
                {
                    SelectedRackTabIndex = tabIndex.Value;
                }
            },
            msg => StatusMessage = msg);

        // The parameterless OnAnyParamChanged is passed, so edits in these panels record history
        // like rack edits do.
        Multiband = new MultibandViewModel(OnAnyParamChanged);
        Stems = new StemRebalanceViewModel(OnAnyParamChanged);
        _onnxPackStatusText = Loc.Format("Header.OnnxStatus", Stems.InstalledOnnxPackCount);

        var albumService = _engine is not null ? new AlbumBatchService(_engine) : null;
        // BuildParams is passed as a delegate, so batch processing reads the rack as it stands
        // when it runs, not as it was here.
        Album = new AlbumBatchViewModel(
            albumService,
            BuildParams,
            msg => StatusMessage = msg,
            _localization,
            busy => IsBusy = busy,
            RestoreConsoleEngineAfterBatchAsync);

        MasteringParams initialParams = SelectedPreset.CreateBaseParams();
        // EqBands must exist before SyncEqBandsCollection runs; selecting [0] assumes the preset
        // supplies at least one band.
        EqBands = [];
        SyncEqBandsCollection(initialParams.EqBands);
        SelectedEqBand = EqBands[0];
        if (_engine is not null)
        {
            ApplyParamsToProperties(initialParams);

            // History is seeded from BuildParams after the properties are applied, so the baseline
            // equals what later edits will be compared against.
            _history.Initialize(BuildParams());
            RefreshEqCurveOnly();
            StatusMessage = Loc["Status.Ready"];
        }
        else
        {
            // Without an engine, properties are never applied, so history starts from the raw
            // preset parameters.
            _history.Initialize(initialParams);
            StatusMessage = $"Native engine initialization error: {engineInitError ?? "unknown"}";
        }

        _meterTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(33)
        };
        _meterTimer.Tick += OnMeterTick;
        _meterTimer.Start();

        _analysisDebounceTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(180)
        };
        _analysisDebounceTimer.Tick += async (_, _) =>
        {
            // Stopping first makes the one-shot fire once per burst of edits.
            _analysisDebounceTimer.Stop();
            await RunPreviewAnalysisAsync();
        };

        _historyDebounceTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(420)
        };
        _historyDebounceTimer.Tick += (_, _) =>
        {
            _historyDebounceTimer.Stop();
            // RecordState returns false when nothing was recorded, and the bindings are only
            // refreshed when it returns true.
            if (_history.RecordState(BuildParams()))
            {
                NotifyHistoryStateChanged();
            }
        };
    }

    public LocalizationProxy Loc { get; }

    public IReadOnlyList<StudioMaster.Core.Localization.LanguageDescriptor> AvailableLanguages { get; }

    public LicensingViewModel Licensing { get; }

    public MetrologyViewModel Metrology { get; }

    public AiAssistantViewModel Ai { get; }

    public SessionPresetsViewModel Sessions { get; }

    public GuidedTourViewModel Tour { get; }

    public MultibandViewModel Multiband { get; }

    public StemRebalanceViewModel Stems { get; }

    public AlbumBatchViewModel Album { get; }

    public IReadOnlyList<PlatformPreset> Presets { get; }

    public IReadOnlyList<GenreProfile> Genres { get; }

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

    public IReadOnlyList<string> SampleRateOptions { get; } =
    [
        "Native",
        "44100 Hz",
        "48000 Hz",
        "88200 Hz",
        "96000 Hz"
    ];

    public IReadOnlyList<uint> OversamplingOptions { get; } = [4, 8];

    public ObservableCollection<EqBandViewModel> EqBands { get; }

    public bool CanExport => HasAudio && !IsBusy;

    public bool CanMatchReference => HasAudio && HasReference && !IsBusy;

    public bool IsConsoleMode => !IsSplitCompareMode && !IsAlbumBatchMode;

    public bool CanUndo => _history.CanUndo;

    public bool CanRedo => _history.CanRedo;

    public bool IsSlot0Active => _history.ActiveSlotIndex == 0;

    public bool IsSlot1Active => _history.ActiveSlotIndex == 1;

    public bool IsSlot2Active => _history.ActiveSlotIndex == 2;

    public bool IsSlot3Active => _history.ActiveSlotIndex == 3;

    public bool IsFfmpegAvailable { get; }

    public bool IsCodecActive => CodecSimulation != CodecSimulationMode.Off;

    /// <summary>Last folder the user opened.</summary>
    public string LastOpenedFolder => Sessions.LastOpenedFolder;

    /// <summary>Remembers a file's directory.</summary>
    public void RememberFolder(string fileOrFolderPath) => Sessions.RememberFolder(fileOrFolderPath);

    public void SetLanguageByCode(string code)
    {
        // Matching ignores case, so "EN" and "en" both select the same language; an unknown code
        // leaves the selection unchanged.
        var match = AvailableLanguages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
        if (match is not null)
        {
            SelectedLanguage = match;
        }
    }

    private void SyncListenModeToEngine()
    {
        // Reference wins only when one is loaded, then bypass selects Original, otherwise Master.
        // For example, IsListeningReference true with no reference loaded and bypass off yields
        // Master.
        ListenSourceMode mode = IsListeningReference && HasReference
            ? ListenSourceMode.Reference
            : IsBypassed
                ? ListenSourceMode.Original
                : ListenSourceMode.Master;

        _engine?.SetListenMode(mode, IsLoudnessMatched);
    }

    /// <summary>
    /// These properties are computed from _history and have no setters, so their change events must
    /// be raised by hand after every history operation.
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

    [RelayCommand]
    private void UndoRack()
    {
        // A pending edit is recorded first, so undo steps back from it; stopping the timer keeps a
        // debounced tick from firing after the restore and logging it as a new state.
        if (_historyDebounceTimer.IsEnabled) _history.RecordState(BuildParams());
        _historyDebounceTimer.Stop();
        MasteringParams? prev = _history.Undo();
        if (prev is null)
        {
            return;
        }

        ApplyParamsToProperties(prev);
        // recordHistory false still updates the engine curve and schedules analysis, but leaves
        // the history timer alone.
        OnAnyParamChanged(recordHistory: false);
        NotifyHistoryStateChanged();
        StatusMessage = Loc["Status.Undone"];
    }

    [RelayCommand]
    private void RedoRack()
    {
        if (_historyDebounceTimer.IsEnabled) _history.RecordState(BuildParams());
        _historyDebounceTimer.Stop();
        MasteringParams? next = _history.Redo();
        if (next is null)
        {
            return;
        }

        ApplyParamsToProperties(next);
        OnAnyParamChanged(recordHistory: false);
        NotifyHistoryStateChanged();
        StatusMessage = Loc["Status.Redone"];
    }

    [RelayCommand]
    private void SwitchSnapshotSlot(string slotArg)
    {
        // Only "0" to "3" are accepted, parsed invariantly; anything else is ignored. The status
        // shows the slot one-based, so "2" displays as 3.
        if (!int.TryParse(slotArg, System.Globalization.CultureInfo.InvariantCulture, out int targetSlot) || targetSlot < 0 || targetSlot >= 4)
        {
            return;
        }

        _historyDebounceTimer.Stop();
        // The current rack state is handed over with the target index, and the returned parameters
        // become the active rack.
        MasteringParams restored = _history.SwitchSlot(targetSlot, BuildParams());
        ApplyParamsToProperties(restored);
        OnAnyParamChanged(recordHistory: false);
        NotifyHistoryStateChanged();
        StatusMessage = Loc.Format("Status.SlotSwitched", targetSlot + 1);
    }

    [RelayCommand]
    private void LoopChorus()
    {
        // Chorus ratios are fractions of the track length, so with a 200 s track a start ratio of
        // 0.4 is shown as the time for 80 s.
        if (!HasDetectedChorus || DurationSecs <= 0.0)
        {
            return;
        }

        // The loop range is set before seeking, so the seek lands inside the new loop.
        SetLoopRange(ChorusStartRatio, ChorusEndRatio);
        SeekRatio(ChorusStartRatio);
        StatusMessage = Loc.Format("Status.ChorusLooped", FormatTime(ChorusStartRatio * DurationSecs), FormatTime(ChorusEndRatio * DurationSecs));
    }

    public void ImportOnnxStemPack(string filePath)
    {
        try
        {
            InstalledStemModelState state = Stems.ImportCustomOnnxPack(filePath);
            OnnxPackStatusText = Loc.Format("Header.OnnxStatus", Stems.InstalledOnnxPackCount);
            // Shows only the first 12 hex characters of the hash. When the hash is null, the
            // ?[..12] yields null and the interpolation prints nothing in its place.
            StatusMessage = $"{state.Pack.DisplayName} (SHA-256: {state.ActualSha256Hex?[..12]}…)";
        }
        catch (Exception ex)
        {
            // Any failure from the import or the formatting ends up as the status text instead of
            // propagating.
            StatusMessage = ex.Message;
        }
    }

    private void UpdateSplitVisualHighlights()
    {
        // Uses the same precedence as SyncListenModeToEngine, so the badge and highlighted pane
        // always match what the engine plays.
        if (IsListeningReference && HasReference)
        {
            ActiveListenBadge = Loc["Split.ListenActiveReference"];
            BeforePaneBorderBrush = new SolidColorBrush(Color.Parse("#252E40"), 1);
            AfterPaneBorderBrush = new SolidColorBrush(Color.Parse("#E879F9"), 1);
            BeforePaneOpacity = 0.72;
            AfterPaneOpacity = 0.85;
            return;
        }

        if (IsBypassed)
        {
            ActiveListenBadge = Loc["Split.ListenActiveOriginal"];
            BeforePaneBorderBrush = new SolidColorBrush(Color.Parse("#F59E0B"), 1);
            AfterPaneBorderBrush = new SolidColorBrush(Color.Parse("#252E40"), 1);
            BeforePaneOpacity = 1.0;
            AfterPaneOpacity = 0.72;
            return;
        }

        ActiveListenBadge = Loc["Split.ListenActiveMaster"];
        BeforePaneBorderBrush = new SolidColorBrush(Color.Parse("#252E40"), 1);
        AfterPaneBorderBrush = new SolidColorBrush(Color.Parse("#38BDF8"), 1);
        BeforePaneOpacity = 0.72;
        AfterPaneOpacity = 1.0;
    }

    [RelayCommand]
    private void ShowConsoleView()
    {
        // Both flags cleared gives console mode, since IsConsoleMode is true only when neither is
        // set.
        IsSplitCompareMode = false;
        IsAlbumBatchMode = false;
    }

    [RelayCommand]
    private void ShowSplitCompareView()
    {
        // The other flag is cleared before this one is set, so listeners never see both views
        // active at once.
        IsAlbumBatchMode = false;
        IsSplitCompareMode = true;
    }

    [RelayCommand]
    private void ShowAlbumBatchView()
    {
        IsSplitCompareMode = false;
        IsAlbumBatchMode = true;
    }

    [RelayCommand]
    private void ToggleAbMode()
    {
        if (!HasAudio)
        {
            return;
        }

        // Toggling A/B always leaves reference listening and flips between Original and Master.
        IsListeningReference = false;
        IsBypassed = !IsBypassed;
    }

    [RelayCommand]
    private void JumpToStart()
    {
        SeekRatio(0.0);
    }

    public async Task LoadReferenceFileAsync(string path)
    {
        if (_engine is null || string.IsNullOrWhiteSpace(path)) return;

        IsBusy = true;
        StatusMessage = $"Analyse de la piste de référence {Path.GetFileName(path)}...";

        try
        {
            // Loading runs on the thread pool; the await resumes on the caller's context before
            // the bound properties are set.
            AnalysisReport report = await Task.Run(() => _engine.LoadReference(path));
            HasReference = true;
            ReferenceFileName = Path.GetFileName(path);
            // Values print to one decimal, so -14.03 LUFS and -1.04 dBTP give "-14.0 LUFS • -1.0
            // dBTP".
            ReferenceBadgeText = $"{report.IntegratedLufs:F1} LUFS • {report.TruePeakDbtp:F1} dBTP";
            ReferenceSpectrumDb = report.SpectrumDb;
            StatusMessage = $"Référence chargée : {ReferenceFileName} ({ReferenceBadgeText}). Basculez A/B/C ou cliquez sur Aligner Réf.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Impossible de charger la référence : {ex.Message}";
        }
        finally
        {
            // IsBusy is cleared whether the load succeeded or threw.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void ClearReference()
    {
        // Reference listening is turned off first, so the listen state never points at a reference
        // that has been cleared.
        IsListeningReference = false;
        _engine?.ClearReference();
        HasReference = false;
        ReferenceFileName = Loc["Status.NoRef"];
        ReferenceBadgeText = "—";
        ReferenceSpectrumDb = null;
        StatusMessage = Loc["Status.NoRef"];
    }

    [RelayCommand]
    private async Task RunReferenceMatchAsync()
    {
        if (_engine is null || !HasAudio || !HasReference) return;

        IsBusy = true;
        StatusMessage = $"Alignement tonal, stéréo & loudness sur {ReferenceFileName} ({ReferenceMatchAmount:P0})...";

        try
        {
            // The amount is copied before the background call, so the match uses the value at the
            // moment of the click even if the slider moves meanwhile.
            var amt = ReferenceMatchAmount;
            // The engine first gets the current rack, export settings included.
            _engine.UpdateParams(BuildParams());
            ReferenceMatchSuggestion suggestion = await Task.Run(() => _engine.MatchReference(amt));
            ApplyParamsToProperties(suggestion.Params);

            // The match is recorded at once rather than through the debounce timer, making it a
            // single undo step.
            if (_history.RecordState(BuildParams()))
            {
                NotifyHistoryStateChanged();
            }

            Ai.SetRawAutoMasterNotes(suggestion.Notes);
            // Calling UpdateParams directly, instead of OnAnyParamChanged, avoids a second
            // debounced history entry on top of the one just recorded. Analysis is then awaited
            // directly.
            EqCurve = _engine.UpdateParams(BuildParams());
            await RunPreviewAnalysisAsync();
            StatusMessage = $"Reference Match ({amt:P0}) appliqué depuis {ReferenceFileName} (Réf. {suggestion.ReferenceLufs:F1} LUFS).";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Échec Reference Match : {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void ListenOriginal()
    {
        if (_engine is null || !HasAudio)
        {
            return;
        }

        // Sets bypass and starts playback only if paused; it never pauses audio that is already
        // playing.
        IsBypassed = true;
        if (!IsPlaying)
        {
            TogglePlayPause();
        }
    }

    [RelayCommand]
    private void ListenMaster()
    {
        if (_engine is null || !HasAudio)
        {
            return;
        }

        IsBypassed = false;
        if (!IsPlaying)
        {
            TogglePlayPause();
        }
    }

    [RelayCommand]
    private void TogglePlayPause()
    {
        if (_engine is null || !HasAudio)
        {
            return;
        }

        try
        {
            if (IsPlaying)
            {
                _engine.Pause();
                IsPlaying = false;
            }
            else
            {
                // Listen mode and loop range are pushed before Play, so playback starts with the
                // current A/B state and loop rather than stale engine values.
                SyncListenModeToEngine();
                SyncLoopToEngine();
                _engine.Play();
                IsPlaying = true;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Lecture audio indisponible : {ex.Message}";
            // A failed play or pause leaves IsPlaying false, so the transport shows stopped.
            IsPlaying = false;
        }
    }

    [RelayCommand]
    private void StopPlayback()
    {
        _engine?.Stop();
        IsPlaying = false;
        // Stop rewinds the playhead to the start and shows zero elapsed time against the full
        // duration.
        PositionRatio = 0.0;
        TimeDisplay = $"00:00 / {FormatTime(DurationSecs)}";
    }

    [RelayCommand]
    private void ResetRack()
    {
        // Solo is cleared before the preset is reapplied, so a soloed band does not persist across
        // the reset.
        SoloSelectedBand = false;
        ApplyParamsToProperties(SelectedPreset.CreateBaseParams());
        Ai.SetRawAutoMasterNotes([]);
        // Unlike undo or slot switching, a reset records history, so it can be undone.
        OnAnyParamChanged();
        StatusMessage = "Paramètres du rack réinitialisés sur le preset sélectionné.";
    }

    [RelayCommand]
    private void AddEqBand()
    {
        AddEqBandAt(freqHz: 1000.0, gainDb: 0.0);
    }

    [RelayCommand]
    private void RemoveSelectedEqBand()
    {
        // At least one band is always kept.
        if (EqBands.Count <= 1 || SelectedEqBand is null)
        {
            return;
        }

        int removedIndex = EqBands.IndexOf(SelectedEqBand);
        if (removedIndex < 0)
        {
            return;
        }

        SoloSelectedBand = false;
        EqBands.RemoveAt(removedIndex);
        ReindexEqBands();
        // Selects the band before the removed one. Removing index 3 selects index 2; removing
        // index 0 clamps -1 to 0 and selects the new first band.
        SelectedEqBand = EqBands[Math.Clamp(removedIndex - 1, 0, EqBands.Count - 1)];
        OnAnyParamChanged();
    }

    public void SelectEqBandByIndex(int index)
    {
        if (index >= 0 && index < EqBands.Count)
        {
            SelectedEqBand = EqBands[index];
        }
    }

    public void MoveEqBand(int index, double freqHz, double gainDb)
    {
        if (index < 0 || index >= EqBands.Count)
        {
            return;
        }

        EqBandViewModel band = EqBands[index];
        // While this flag is set, OnAnyParamChanged returns at once, so callbacks raised by the
        // writes below do nothing; a single update follows once it is cleared.
        _suppressLiveUpdates = true;
        SelectedEqBand = band;
        band.FreqHz = Math.Clamp(freqHz, 20.0, 20000.0);
        // Highpass, lowpass and notch bands keep their gain, so dragging them changes only
        // frequency.
        if (band.FilterType is not (EqFilterType.Highpass or EqFilterType.Lowpass or EqFilterType.Notch))
        {
            band.GainDb = Math.Clamp(gainDb, -12.0, 12.0);
        }

        _suppressLiveUpdates = false;
        OnAnyParamChanged();
    }

    public void AdjustEqBandQ(int index, double deltaQ)
    {
        if (index < 0 || index >= EqBands.Count)
        {
            return;
        }

        EqBandViewModel band = EqBands[index];
        // Q stays within 0.25 to 24 and is rounded to two decimals, so 1.4 plus 0.333 becomes
        // 1.73.
        band.Q = Math.Round(Math.Clamp(band.Q + deltaQ, 0.25, 24.0), 2);
    }

    public void AddEqBandAt(double freqHz, double gainDb)
    {
        // At most 12 bands; further adds are ignored.
        if (EqBands.Count >= 12)
        {
            return;
        }

        var config = new EqBandConfig
        {
            Enabled = true,
            FilterType = EqFilterType.Peaking,
            ChannelMode = ChannelMode.Stereo,
            Slope = FilterSlope.Db12,
            FreqHz = Math.Clamp(Math.Round(freqHz), 20.0, 20000.0),
            GainDb = Math.Clamp(Math.Round(gainDb, 1), -12.0, 12.0),
            Q = 1.4
        };

        // The new band gets a one-based index and a "Custom" label. ReindexEqBands later gives
        // positions below DefaultBandNames.Length their default names.
        int index = EqBands.Count + 1;
        var vm = new EqBandViewModel(index, $"B{index} Custom", config, OnAnyParamChanged);
        EqBands.Add(vm);
        SelectedEqBand = vm;
        OnAnyParamChanged();
    }

    private void ReindexEqBands()
    {
        for (int i = 0; i < EqBands.Count; i++)
        {
            EqBands[i].Index = i + 1;
            EqBands[i].Label = i < DefaultBandNames.Length ? DefaultBandNames[i] : $"B{i + 1} Custom";
        }
    }

    private void SyncEqBandsCollection(List<EqBandConfig> configs)
    {
        // If the selected band is not in the collection, IndexOf gives -1, which is clamped to 0
        // below.
        int selIdx = SelectedEqBand != null ? EqBands.IndexOf(SelectedEqBand) : 0;

        // With equal counts, the existing band view models are reloaded in place, so the objects
        // and the selection survive.
        if (EqBands.Count == configs.Count)
        {
            for (int i = 0; i < configs.Count; i++)
            {
                EqBands[i].LoadFrom(configs[i]);
            }
            return;
        }

        // With differing counts, the collection is rebuilt and the selection is restored by its
        // old position, clamped to the new range.
        EqBands.Clear();
        for (int i = 0; i < configs.Count; i++)
        {
            string label = i < DefaultBandNames.Length ? DefaultBandNames[i] : $"B{i + 1} Custom";
            EqBands.Add(new EqBandViewModel(i + 1, label, configs[i], OnAnyParamChanged));
        }

        if (EqBands.Count > 0)
        {
            SelectedEqBand = EqBands[Math.Clamp(selIdx, 0, EqBands.Count - 1)];
        }
    }

    /// <summary>
    /// This overload fits the Action callbacks handed to child view models and always records
    /// history.
    /// </summary>
    private void OnAnyParamChanged()
    {
        OnAnyParamChanged(recordHistory: true);
    }

    private void OnAnyParamChanged(bool recordHistory)
    {
        // When suppressed or without an engine, nothing happens: no curve update, no history, no
        // analysis.
        if (_suppressLiveUpdates || _engine is null)
        {
            return;
        }

        try
        {
            EqCurve = _engine.UpdateParams(BuildParams());

            if (recordHistory)
            {
                // Stop then Start restarts the interval, so edits 100 ms apart keep postponing the
                // record until 420 ms after the last one.
                _historyDebounceTimer.Stop();
                _historyDebounceTimer.Start();
            }

            // Analysis is only scheduled with audio loaded; rack edits without a track just
            // refresh the curve.
            if (HasAudio)
            {
                _analysisDebounceTimer.Stop();
                _analysisDebounceTimer.Start();
            }
        }
        catch (Exception ex)
        {
            // If UpdateParams throws, neither timer is restarted for this edit, and the error
            // shows in the status line.
            StatusMessage = $"Erreur mise à jour DSP : {ex.Message}";
        }
    }

    private void RefreshEqCurveOnly()
    {
        if (_engine is null)
        {
            return;
        }

        // Recomputes the EQ curve only, without touching either debounce timer or history.
        EqCurve = _engine.UpdateParams(BuildParams());
    }
}
