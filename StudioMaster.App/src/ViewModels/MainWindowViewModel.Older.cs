/*
 * Holds the main mastering window's bindable state as observable fields. The CommunityToolkit
 * generator turns each into a public property that raises change notifications, so the view binds
 * to track info, transport and compare, rack module settings, export options and tag metadata
 * without hand-written setters. The class is partial so the generator can add those properties to
 * it. Service references stay fixed for the object's life, alongside three UI-thread timers and a
 * single-slot semaphore. It implements IDisposable and tracks disposal with a flag.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Export;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.Core.Sessions;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Media;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The readonly service references are set once and cannot be swapped later, so every command
    /// uses the same engine, exporter, preferences store, localizer and history service.
    /// </summary>
    private readonly IMasteringEngine _engine;
    private readonly DistributionExportService _exportService;
    private readonly IUserPreferencesRepository _prefsRepo;
    private readonly ILocalizationService _localization;
    private readonly RackHistoryService _history;
    /// <summary>
    /// A DispatcherTimer raises Tick on the Avalonia UI thread, so a handler can set bound
    /// properties directly without marshalling back to the dispatcher.
    /// </summary>
    private readonly DispatcherTimer _meterTimer;
    private readonly DispatcherTimer _analysisDebounceTimer;
    private readonly DispatcherTimer _historyDebounceTimer;
    /// <summary>
    /// Created with an initial and maximum count of one, the gate lets only one holder in at a
    /// time. A second WaitAsync waits until the first caller calls Release.
    /// </summary>
    private readonly SemaphoreSlim _previewGate = new(1, 1);
    /// <summary>
    /// A plain int starting at zero; an int can be changed atomically with Interlocked if callers
    /// on several threads share it.
    /// </summary>
    private int _previewVersion;
    /// <summary>
    /// Both flags start false, the default for bool fields.
    /// </summary>
    private bool _suppressLiveUpdates;
    private bool _disposed;

    private string? _loadedFilePath;
    private string? _autoPopulatedMetaTitle;
    /// <summary>
    /// The position and duration caches start at -1, a value no whole-second count of zero or more
    /// can equal. A real 0 seconds is therefore still seen as a change from the starting value.
    /// </summary>
    private int _lastTimePosSec = -1;
    private int _lastTimeDurSec = -1;
    /// <summary>
    /// Null until an export report is assigned.
    /// </summary>
    private ExportReport? _lastExportReport;

    [ObservableProperty] private LanguageDescriptor _selectedLanguage;
    [ObservableProperty] private AudioOutputDevice? _selectedAudioDevice;
    [ObservableProperty] private string _onnxPackStatusText = string.Empty;
    [ObservableProperty] private double _chorusStartRatio;
    [ObservableProperty] private double _chorusEndRatio;
    [ObservableProperty] private bool _hasDetectedChorus;
    /// <summary>
    /// The NotifyPropertyChangedFor attribute makes a change to HasAudio also raise PropertyChanged
    /// for CanExport and CanMatchReference. Bindings on those derived properties are then re-read
    /// even though nothing sets them directly.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanExport), nameof(CanMatchReference))] private bool _hasAudio;
    /// <summary>
    /// The same chained notification as HasAudio applies here. Flipping IsBusy true or false makes
    /// the view re-evaluate CanExport and CanMatchReference at once.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanExport), nameof(CanMatchReference))] private bool _isBusy;
    [ObservableProperty] private bool _isSplitCompareMode;
    [ObservableProperty] private bool _isAlbumBatchMode;
    [ObservableProperty] private int _selectedRackTabIndex;
    /// <summary>
    /// These initial strings are what the view shows before any track has been loaded.
    /// </summary>
    [ObservableProperty] private string _statusMessage = "Load audio to begin.";
    [ObservableProperty] private string _loadedFileName = "No file loaded";
    [ObservableProperty] private string _sourceSpecBadge = "Waiting for audio";
    [ObservableProperty] private PlatformPreset _selectedPreset;
    [ObservableProperty] private GenreProfile _selectedGenre;
    [ObservableProperty] private CharacterProfile _selectedCharacter;
    [ObservableProperty]   private double        _autoMasterIntensity;
    /// <summary>
    /// The null-forgiving initializer leaves the field null while still satisfying the non-nullable
    /// type, so reading SelectedEqBand before anything assigns it returns null.
    /// </summary>
    [ObservableProperty]   private EqBandViewModel _selectedEqBand = null!;
    [ObservableProperty]   private IReadOnlyList<float[]>? _afterWaveformPeaks;
    [ObservableProperty]   private double _splitCurtainRatio;
    [ObservableProperty]   private string _activeListenBadge = "ORIGINAL";
    [ObservableProperty]   private IBrush? _beforePaneBorderBrush;
    [ObservableProperty]   private IBrush? _afterPaneBorderBrush;
    [ObservableProperty]   private double _beforePaneOpacity;
    [ObservableProperty]   private double _afterPaneOpacity;
    [ObservableProperty]   private bool _isPlaying;
    [ObservableProperty]   private bool _isBypassed;
    [ObservableProperty]   private bool _isListeningReference;
    [ObservableProperty]   private bool _isLoudnessMatched;
    /// <summary>
    /// Only CanMatchReference is chained here, since a reference file alone does not change whether
    /// export is possible.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanMatchReference))]   private bool _hasReference;
    [ObservableProperty]   private string? _referenceFileName;
    [ObservableProperty]   private string _referenceBadgeText = "No reference";
    [ObservableProperty]   private double _referenceMatchAmount;
    [ObservableProperty]   private IReadOnlyList<float>? _referenceSpectrumDb;
    [ObservableProperty]   private bool _loopEnabled;
    [ObservableProperty]   private double _loopStartRatio;
    [ObservableProperty]   private double _loopEndRatio;
    [ObservableProperty]   private double _positionRatio;
    [ObservableProperty]   private double _durationSecs;
    /// <summary>
    /// Uses dashes as the placeholder for both the position and duration halves until real times
    /// are shown.
    /// </summary>
    [ObservableProperty]   private string _timeDisplay = "--:-- / --:--";
    [ObservableProperty]   private IReadOnlyList<float[]>? _waveformPeaks;
    [ObservableProperty]   private IReadOnlyList<float>? _spectrumFreqs;
    [ObservableProperty]   private IReadOnlyList<float>?  _beforeSpectrumDb;
    [ObservableProperty]   private IReadOnlyList<float>?  _afterSpectrumDb;
    [ObservableProperty]   private EqCurveResponse? _eqCurve;
    [ObservableProperty]   private double _inputTrimDb;
    [ObservableProperty]   private bool   _dcOffsetRemoval;
    [ObservableProperty]   private bool   _hpfEnabled;
    [ObservableProperty]   private double _hpfFreqHz;
    [ObservableProperty]   private FilterSlope _hpfSlope;
    [ObservableProperty]   private bool   _eqEnabled;
    [ObservableProperty]   private bool   _eqAntiCramping;
    [ObservableProperty]   private bool   _eqLinearPhase;
    [ObservableProperty]   private bool   _soloSelectedBand;
    [ObservableProperty]   private bool   _compressorEnabled;
    [ObservableProperty]   private double _compThresholdDb;
    [ObservableProperty]   private double _compRatio;
    [ObservableProperty]   private double _compAttackMs;
    [ObservableProperty]   private double _compReleaseMs;
    [ObservableProperty]   private double _compKneeDb;
    [ObservableProperty]   private double _compSidechainHpfHz;
    [ObservableProperty]   private double _compMakeupDb;
    [ObservableProperty]   private double _compMix;
    [ObservableProperty]   private bool   _compAutoRelease;
    [ObservableProperty]   private double _compDetectorRms;
    [ObservableProperty]   private double _compStereoLink;
    [ObservableProperty]   private bool   _stereoEnabled;
    [ObservableProperty]   private double _monoMakerHz;
    [ObservableProperty]   private double _stereoWidth;
    [ObservableProperty]   private bool   _saturationEnabled;
    [ObservableProperty]   private SaturationMode _saturationMode;
    [ObservableProperty]   private double _saturationDriveDb;
    [ObservableProperty]   private double _saturationMix;
    [ObservableProperty]   private bool   _preClipperEnabled;
    [ObservableProperty]   private double _preClipperThresholdDb;
    [ObservableProperty]   private double _preClipperKneeDb;
    [ObservableProperty]   private double _preClipperMix;
    [ObservableProperty]   private bool   _limiterEnabled;
    [ObservableProperty]   private bool   _useTargetLufsLock;
    [ObservableProperty]   private double _limiterTargetLufs;
    [ObservableProperty]   private double _limiterCeilingDbtp;
    [ObservableProperty]   private double _limiterDriveDb;
    [ObservableProperty]   private double _limiterReleaseMs;
    [ObservableProperty]   private double _limiterLookaheadMs;
    /// <summary>
    /// Declared uint, so the oversampling factor can never hold a negative value.
    /// </summary>
    [ObservableProperty]   private uint   _limiterOversampling;
    [ObservableProperty]   private LimiterStyle _limiterStyle;
    [ObservableProperty]   private double _limiterStereoLink;
    /// <summary>
    /// A nullable string, so no sample rate option is selected until one is assigned.
    /// </summary>
    [ObservableProperty]   private string? _selectedSampleRateOption;
    [ObservableProperty]   private BitDepth _exportBitDepth;
    [ObservableProperty]   private DitherMode _ditherMode;
    [ObservableProperty]   private ExportFormat _exportFormat;
    [ObservableProperty]   private CodecSimulationMode _codecSimulation;
    [ObservableProperty]   private bool _codecDeltaOnly;
    [ObservableProperty]   private MonitorMode _monitorMode;
    [ObservableProperty]   private string? _metaTitle;
    [ObservableProperty]   private string? _metaArtist;
    [ObservableProperty]   private string? _metaAlbum;
    [ObservableProperty]   private string? _metaYear;
    [ObservableProperty]   private string? _metaIsrc;
    /// <summary>
    /// Both export extras start enabled through their initializers, while every other bool in the
    /// class starts false.
    /// </summary>
    [ObservableProperty]   private bool _alsoExportPromoMp3 = true;
    [ObservableProperty]   private bool _alsoExportQcReport = true;
}
