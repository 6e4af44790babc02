/*
 * Holds the main window's state as private fields, most tagged with CommunityToolkit.Mvvm's
 * ObservableProperty attribute, so the generator adds a public PascalCase property for each that
 * raises change notifications the Avalonia view can bind to. The first untagged fields keep the
 * service and timer references, a one-slot semaphore and counters and caches that no binding sees.
 * Tagged fields cover the loaded and reference tracks, playback, loop and compare view, waveforms
 * and spectra, each processing stage's settings, and export format and metadata. Changes to
 * HasAudio, IsBusy and HasReference also raise notifications for CanExport and CanMatchReference.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media;
using Avalonia.Threading;
using StudioMaster.Core.Presets;
using StudioMaster.Core.Models;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Export;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Sessions;
using StudioMaster.Core.Ai;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Being readonly, these references can be assigned only during construction and are never
    /// swapped afterwards.
    /// </summary>
    private readonly IMasteringEngine _engine;
    private readonly DistributionExportService _exportService;
    private readonly IUserPreferencesRepository _prefsRepo;
    private readonly ILocalizationService _localization;
    private readonly IExternalLinkOpener _linkOpener;
    private readonly IAppTelemetryService _telemetry;
    private readonly RackHistoryService _history = new();
    /// <summary>
    /// DispatcherTimer ticks run on the Avalonia UI thread, so handlers attached to these three
    /// timers may touch bound properties directly.
    /// </summary>
    private readonly DispatcherTimer _meterTimer;
    private readonly DispatcherTimer _analysisDebounceTimer;
    private readonly DispatcherTimer _historyDebounceTimer;
    /// <summary>
    /// Initial and maximum count are both 1, so at most one caller holds the gate at a time; a
    /// Release with no matching Wait throws SemaphoreFullException.
    /// </summary>
    private readonly SemaphoreSlim _previewGate = new(1, 1);
    private int _previewVersion;
    private bool _suppressLiveUpdates;
    private bool _disposed;
    private string? _loadedFilePath;
    private string? _autoPopulatedMetaTitle;
    /// <summary>
    /// Both start at -1, which no non-negative whole-second count equals.
    /// </summary>
    private int _lastTimePosSec = -1;
    private int _lastTimeDurSec = -1;
    /// <summary>
    /// Null until a report is assigned, so readers must check for null.
    /// </summary>
    private ExportReport? _lastExportReport;

    /// <summary>
    /// The generated setter raises PropertyChanging and PropertyChanged only when the new value
    /// differs under the type's default equality, and calls the partial OnSelectedLanguageChanging
    /// and OnSelectedLanguageChanged hooks if they are implemented; the same holds for every tagged
    /// field below.
    /// </summary>
    [ObservableProperty]
    private LanguageDescriptor? _selectedLanguage;

    [ObservableProperty]
    private AudioOutputDevice? _selectedAudioDevice;

    [ObservableProperty]
    private string _onnxPackStatusText = string.Empty;

    [ObservableProperty]
    private double _chorusStartRatio;

    [ObservableProperty]
    private double _chorusEndRatio;

    [ObservableProperty]
    private bool _hasDetectedChorus;

    /// <summary>
    /// Besides HasAudio's own notification, each change also raises PropertyChanged for CanExport
    /// and CanMatchReference, so views bound to those refresh their read.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanExport))]
    [NotifyPropertyChangedFor(nameof(CanMatchReference))]
    private bool _hasAudio;

    /// <summary>
    /// Same pairing as HasAudio: any change to IsBusy also re-notifies CanExport and
    /// CanMatchReference.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanExport))]
    [NotifyPropertyChangedFor(nameof(CanMatchReference))]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isSplitCompareMode;

    [ObservableProperty]
    private bool _isAlbumBatchMode;

    [ObservableProperty]
    private int _selectedRackTabIndex;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private string _loadedFileName = string.Empty;

    [ObservableProperty]
    private string _sourceSpecBadge = string.Empty;

    [ObservableProperty]
    private PlatformPreset? _selectedPreset;

    [ObservableProperty]
    private GenreProfile? _selectedGenre;

    [ObservableProperty]
    private CharacterProfile? _selectedCharacter;

    [ObservableProperty]
    private double _autoMasterIntensity = 0.72;

    [ObservableProperty]
    private EqBandViewModel? _selectedEqBand;

    /// <summary>
    /// The collection expression gives an empty list, so bindings never start with null. Equality
    /// here is by reference, so filling the same list or arrays in place and assigning it again
    /// raises nothing; only a new instance notifies.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<float[]> _afterWaveformPeaks = [];

    [ObservableProperty]
    private double _splitCurtainRatio = 0.5;

    [ObservableProperty]
    private string _activeListenBadge = string.Empty;

    [ObservableProperty]
    private IBrush? _beforePaneBorderBrush;

    [ObservableProperty]
    private IBrush? _afterPaneBorderBrush;

    [ObservableProperty]
    private double _beforePaneOpacity;

    [ObservableProperty]
    private double _afterPaneOpacity;

    [ObservableProperty]
    private bool _isPlaying;

    [ObservableProperty]
    private bool _isBypassed;

    [ObservableProperty]
    private bool _isListeningReference;

    [ObservableProperty]
    private bool _isLoudnessMatched;

    /// <summary>
    /// A change re-notifies only CanMatchReference, not CanExport.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMatchReference))]
    private bool _hasReference;

    /// <summary>
    /// These starting texts are fixed English literals rather than values read through
    /// _localization.
    /// </summary>
    [ObservableProperty]
    private string _referenceFileName = "No reference loaded";

    [ObservableProperty]
    private string _referenceBadgeText = "REF idle";

    /// <summary>
    /// Starts at 0.82 while the other ratio-named fields start at 0.
    /// </summary>
    [ObservableProperty]
    private double _referenceMatchAmount = 0.82;

    [ObservableProperty]
    private IReadOnlyList<float> _referenceSpectrumDb = [];

    [ObservableProperty]
    private bool _loopEnabled;

    [ObservableProperty]
    private double _loopStartRatio;

    [ObservableProperty]
    private double _loopEndRatio;

    [ObservableProperty]
    private double _positionRatio;

    [ObservableProperty]
    private double _durationSecs;

    /// <summary>
    /// The starting text shows a zero position and duration in minutes:seconds form.
    /// </summary>
    [ObservableProperty]
    private string _timeDisplay = "0:00 / 0:00";

    /// <summary>
    /// Like AfterWaveformPeaks, these lists start empty and notify only when a different instance
    /// is assigned.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<float[]> _waveformPeaks = [];

    [ObservableProperty]
    private IReadOnlyList<float> _spectrumFreqs = [];

    [ObservableProperty]
    private IReadOnlyList<float> _beforeSpectrumDb = [];

    [ObservableProperty]
    private IReadOnlyList<float> _afterSpectrumDb = [];

    [ObservableProperty]
    private EqCurveResponse? _eqCurve;

    [ObservableProperty]
    private double _inputTrimDb;

    /// <summary>
    /// Out of the box only DC offset removal, EQ with anti-cramping and the limiter are switched
    /// on; HPF, compressor, stereo, saturation and pre-clipper start off.
    /// </summary>
    [ObservableProperty]
    private bool _dcOffsetRemoval = true;

    [ObservableProperty]
    private bool _hpfEnabled;

    [ObservableProperty]
    private double _hpfFreqHz = 30;

    [ObservableProperty]
    private FilterSlope _hpfSlope = FilterSlope.Db24;

    [ObservableProperty]
    private bool _eqEnabled = true;

    [ObservableProperty]
    private bool _eqAntiCramping = true;

    [ObservableProperty]
    private bool _eqLinearPhase;

    [ObservableProperty]
    private bool _soloSelectedBand;

    [ObservableProperty]
    private bool _compressorEnabled;

    /// <summary>
    /// Compressor starting values: threshold -18, ratio 4, attack 5, release 120, knee 6, sidechain
    /// HPF 120, mix 1, detector 0.5 and stereo link 1, with makeup gain at 0.
    /// </summary>
    [ObservableProperty]
    private double _compThresholdDb = -18;

    [ObservableProperty]
    private double _compRatio = 4;

    [ObservableProperty]
    private double _compAttackMs = 5;

    [ObservableProperty]
    private double _compReleaseMs = 120;

    [ObservableProperty]
    private double _compKneeDb = 6;

    [ObservableProperty]
    private double _compSidechainHpfHz = 120;

    [ObservableProperty]
    private double _compMakeupDb;

    [ObservableProperty]
    private double _compMix = 1;

    [ObservableProperty]
    private bool _compAutoRelease;

    [ObservableProperty]
    private double _compDetectorRms = 0.5;

    [ObservableProperty]
    private double _compStereoLink = 1;

    [ObservableProperty]
    private bool _stereoEnabled;

    /// <summary>
    /// Mono maker, unmask and de-harsh all start at 0 while width starts at 1.
    /// </summary>
    [ObservableProperty]
    private double _monoMakerHz;

    [ObservableProperty]
    private double _stereoWidth = 1;

    [ObservableProperty]
    private double _unmaskAmount;

    [ObservableProperty]
    private double _deharshAmount;

    [ObservableProperty]
    private bool _saturationEnabled;

    [ObservableProperty]
    private SaturationMode _saturationMode = SaturationMode.Tube;

    [ObservableProperty]
    private double _saturationDriveDb;

    [ObservableProperty]
    private double _saturationMix = 1;

    [ObservableProperty]
    private bool _preClipperEnabled;

    /// <summary>
    /// Pre-clipper starts at threshold -1.5 with knee and mix at 1.0, though the stage itself
    /// starts disabled.
    /// </summary>
    [ObservableProperty]
    private double _preClipperThresholdDb = -1.5;

    [ObservableProperty]
    private double _preClipperKneeDb = 1.0;

    [ObservableProperty]
    private double _preClipperMix = 1.0;

    [ObservableProperty]
    private bool _limiterEnabled = true;

    [ObservableProperty]
    private bool _useTargetLufsLock;

    /// <summary>
    /// Limiter target starts at -14 and ceiling at -1, with the target lock off.
    /// </summary>
    [ObservableProperty]
    private double _limiterTargetLufs = -14;

    [ObservableProperty]
    private double _limiterCeilingDbtp = -1;

    [ObservableProperty]
    private double _limiterDriveDb;

    [ObservableProperty]
    private double _limiterReleaseMs = 80;

    [ObservableProperty]
    private double _limiterLookaheadMs = 5;

    /// <summary>
    /// Declared uint, so it can never hold a negative value; it starts at 4.
    /// </summary>
    [ObservableProperty]
    private uint _limiterOversampling = 4;

    [ObservableProperty]
    private LimiterStyle _limiterStyle = LimiterStyle.Transparent;

    [ObservableProperty]
    private double _limiterStereoLink = 1;

    /// <summary>
    /// Held as text rather than a number, so any numeric use has to parse it first.
    /// </summary>
    [ObservableProperty]
    private string _selectedSampleRateOption = "44100";

    /// <summary>
    /// Export starts as a Float32 WAV with TPDF dither, codec simulation off and studio monitoring.
    /// </summary>
    [ObservableProperty]
    private BitDepth _exportBitDepth = BitDepth.Float32;

    [ObservableProperty]
    private DitherMode _ditherMode = DitherMode.Tpdf;

    [ObservableProperty]
    private ExportFormat _exportFormat = ExportFormat.Wav;

    [ObservableProperty]
    private CodecSimulationMode _codecSimulation = CodecSimulationMode.Off;

    [ObservableProperty]
    private bool _codecDeltaOnly;

    [ObservableProperty]
    private MonitorMode _monitorMode = MonitorMode.Studio;

    /// <summary>
    /// The metadata fields start empty; _autoPopulatedMetaTitle is a separate nullable field, so an
    /// empty MetaTitle and a null auto-filled title are distinct states.
    /// </summary>
    [ObservableProperty]
    private string _metaTitle = string.Empty;

    [ObservableProperty]
    private string _metaArtist = string.Empty;

    [ObservableProperty]
    private string _metaAlbum = string.Empty;

    [ObservableProperty]
    private string _metaYear = string.Empty;

    [ObservableProperty]
    private string _metaIsrc = string.Empty;

    /// <summary>
    /// Both extra exports start off.
    /// </summary>
    [ObservableProperty]
    private bool _alsoExportPromoMp3;

    [ObservableProperty]
    private bool _alsoExportQcReport;

    /// <summary>
    /// Starts false like every other bool here that has no explicit initializer.
    /// </summary>
    [ObservableProperty]
    private bool _isLowGpuMode;
}
