using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using StudioMaster.Core.Album;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;

namespace StudioMaster.App.ViewModels;

public sealed partial class AlbumBatchViewModel : ObservableObject
{
    private readonly AlbumBatchService _batchService;
    /// <summary>
    /// Called only when an export starts, so the export uses the rack settings as they are at that
    /// moment.
    /// </summary>
    private readonly Func<MasteringParams> _getBaseRack;
    private readonly Action<string> _setGlobalStatus;
    private readonly ILocalizationService? _localization;
    private readonly Action<bool>? _setGlobalBusy;
    private readonly Func<Task>? _restoreConsoleEngineAsync;

    /// <summary>
    /// Holds the default title last applied. A language switch replaces AlbumTitle only while it
    /// still equals this value, so a title the user typed is kept.
    /// </summary>
    private string _lastDefaultAlbumTitle = "Mon Album Masterisé";
    private string _lastDefaultProgressHint = string.Empty;

    public ObservableCollection<AlbumTrackRowViewModel> Tracks { get; } = new();

    public IReadOnlyList<ExportFormat> ExportFormats { get; } = Enum.GetValues<ExportFormat>();

    public IReadOnlyList<BitDepth> BitDepthOptions { get; } = Enum.GetValues<BitDepth>();

    public IReadOnlyList<DitherMode> DitherModes { get; } = Enum.GetValues<DitherMode>();

    /// <summary>
    /// These strings must match the cases in ExportAlbumAsync exactly; "Native" falls through to a
    /// null sample rate there.
    /// </summary>
    public IReadOnlyList<string> SampleRateOptions { get; } = new[] { "44100 Hz", "48000 Hz", "88200 Hz", "96000 Hz", "Native" };

    [ObservableProperty]
    private string _albumTitle = "Mon Album Masterisé";

    [ObservableProperty]
    private string _artist = string.Empty;

    [ObservableProperty]
    private string _year = DateTime.Now.Year.ToString(CultureInfo.InvariantCulture);

    [ObservableProperty]
    private double _baseTargetLufs = -14.0;

    [ObservableProperty]
    private double _ceilingDbtp = -1.0;

    [ObservableProperty]
    private AlbumTrackRowViewModel? _selectedTrack;

    [ObservableProperty]
    private ExportFormat _exportFormat = ExportFormat.Wav;

    [ObservableProperty]
    private BitDepth _exportBitDepth = BitDepth.Pcm24;

    [ObservableProperty]
    private DitherMode _ditherMode = DitherMode.Tpdf;

    [ObservableProperty]
    private string _selectedSampleRateOption = "44100 Hz";

    [ObservableProperty]
    private bool _isExporting;

    [ObservableProperty]
    private string _progressText = "Ajoutez les pistes de votre EP ou Album (.wav, .flac, .mp3) pour homogénéiser le loudness et embarquer les métadonnées ISRC / BWF.";

    public AlbumBatchViewModel(
        AlbumBatchService batchService,
        Func<MasteringParams> getBaseRack,
        Action<string> setGlobalStatus,
        ILocalizationService? localization = null,
        Action<bool>? setGlobalBusy = null,
        Func<Task>? restoreConsoleEngineAsync = null)
    {
        _batchService = batchService;
        _getBaseRack = getBaseRack;
        _setGlobalStatus = setGlobalStatus;
        _localization = localization;
        _setGlobalBusy = setGlobalBusy;
        _restoreConsoleEngineAsync = restoreConsoleEngineAsync;

        if (_localization is not null)
        {
            _lastDefaultAlbumTitle = _localization.GetString("Album.DefaultTitle");
            _lastDefaultProgressHint = _localization.GetString("Album.ProgressHint");
            // Assigns the backing fields, not the generated properties, so no change notification
            // is raised while the object is still being built.
            _albumTitle = _lastDefaultAlbumTitle;
            _progressText = _lastDefaultProgressHint;
            _localization.LanguageChanged += OnLanguageChanged;
        }
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        if (_localization is null)
            return;

        var newDefault = _localization.GetString("Album.DefaultTitle");
        // Ordinal comparison: a title that differs only in case counts as edited and is kept.
        if (string.Equals(AlbumTitle, _lastDefaultAlbumTitle, StringComparison.Ordinal))
            AlbumTitle = newDefault;

        _lastDefaultAlbumTitle = newDefault;

        var newHint = _localization.GetString("Album.ProgressHint");
        // The hint is replaced only while the queue is empty and the text is still the old default
        // or blank, so progress or result messages are never overwritten.
        if (Tracks.Count == 0)
        {
            if (string.Equals(ProgressText, _lastDefaultProgressHint, StringComparison.Ordinal) ||
                string.IsNullOrWhiteSpace(ProgressText))
            {
                ProgressText = newHint;
            }
        }

        _lastDefaultProgressHint = newHint;
    }

    public bool HasTracks => Tracks.Count > 0;

    public bool HasSelectedTrack => SelectedTrack != null;

    public bool CanEditQueue => !IsExporting;

    public bool CanExportAlbum => HasTracks && !IsExporting;

    public bool CanEditSelectedTrack => HasSelectedTrack && !IsExporting;

    private string T(string key, string fallback)
    {
        // The fallback is used when there is no localization service, or when GetString returns
        // null.
        return _localization?.GetString(key) ?? fallback;
    }

    private string Tf(string key, string fallbackFmt, params object[] args)
    {
        // Without a service, the fallback pattern is formatted with the current culture; with one,
        // the key alone decides the pattern.
        if (_localization is null)
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, fallbackFmt, args);

        return _localization.Format(key, args);
    }

    public void AddAudioFiles(IEnumerable<string> filePaths)
    {
        // Returns without a message while an export runs, so the queue handed to the service
        // cannot change under it.
        if (IsExporting) return;

        var added = 0;
        var pendingStatus = T("Album.StatusPending", "En attente");
        foreach (var path in filePaths)
        {
            if (string.IsNullOrWhiteSpace(path)) continue;
            if (!File.Exists(path)) continue;
            // Paths that differ only in letter case count as duplicates, whether they repeat an
            // existing row or an earlier path in the same call.
            if (Tracks.Any(t => string.Equals(t.FilePath, path, StringComparison.OrdinalIgnoreCase))) continue;

            var row = new AlbumTrackRowViewModel(
                Tracks.Count + 1,
                path,
                pendingStatus);

            Tracks.Add(row);
            // Selects the first row added only when nothing is selected yet; an existing selection
            // is kept.
            SelectedTrack ??= row;
            added++;
        }

        ReindexTracks();
        OnPropertyChanged(nameof(HasTracks));
        OnPropertyChanged(nameof(CanExportAlbum));
        // The message changes only when at least one file was accepted; a call where every path
        // was skipped leaves it as it was.
        if (added > 0)
        {
            ProgressText = Tf("Album.ProgressCount", "{0} piste(s) dans la file d'album — prêt pour le mastering homogénéisé ({1:F1} LUFS).", Tracks.Count, BaseTargetLufs);
        }
    }

    [RelayCommand]
    private void RemoveSelectedTrack()
    {
        if (IsExporting || SelectedTrack is null) return;

        var index = Tracks.IndexOf(SelectedTrack);
        if (index < 0) return;

        Tracks.RemoveAt(index);
        ReindexTracks();
        // Selection moves to the row before the removed one. Removing index 0 of three rows gives
        // Clamp(-1, 0, 1) = 0, the new first row; removing index 2 gives index 1.
        SelectedTrack = Tracks.Count > 0 ? Tracks[Math.Clamp(index - 1, 0, Tracks.Count - 1)] : null;
        OnPropertyChanged(nameof(HasTracks));
        OnPropertyChanged(nameof(CanExportAlbum));
    }

    [RelayCommand]
    private void MoveSelectedUp()
    {
        if (IsExporting || SelectedTrack is null) return;

        var index = Tracks.IndexOf(SelectedTrack);
        // Also covers IndexOf returning -1, when the selected row is not in the queue.
        if (index <= 0) return;

        Tracks.Move(index, index - 1);
        ReindexTracks();
    }

    [RelayCommand]
    private void MoveSelectedDown()
    {
        if (IsExporting || SelectedTrack is null) return;

        var index = Tracks.IndexOf(SelectedTrack);
        if (index < 0 || index >= Tracks.Count - 1) return;

        Tracks.Move(index, index + 1);
        ReindexTracks();
    }

    [RelayCommand]
    private void AutoAssignIsrc()
    {
        if (IsExporting) return;

        // Uses the last two characters of Year, so "2025" gives "25"; a Year shorter than two
        // characters falls back to the fixed literal.
        var yearPart = Year.Length >= 2 ? Year[^2..] : "26";
        for (var i = 0; i < Tracks.Count; i++)
        {
            // Only blank codes are filled, so codes the user typed survive repeated runs.
            if (string.IsNullOrWhiteSpace(Tracks[i].Isrc))
            {
                // The serial is the queue position, padded to five digits: the third row gets
                // "00003" after the prefix and year part.
                Tracks[i].Isrc = $"FRSM1{yearPart}{(i + 1):D5}";
            }
        }

        ProgressText = T("Album.IsrcFilled", "Codes ISRC séquentiels pré-remplis (modifiables par piste avant export).");
    }

    [RelayCommand]
    private void ClearQueue()
    {
        if (IsExporting) return;

        // No reindex is needed after clearing; the selection is reset because it would point to a
        // row that has been removed.
        Tracks.Clear();
        SelectedTrack = null;
        OnPropertyChanged(nameof(HasTracks));
        OnPropertyChanged(nameof(CanExportAlbum));
        ProgressText = T("Album.QueueCleared", "File d'album vidée.");
    }

    public async Task ExportAlbumAsync(string outputDirectory)
    {
        if (IsExporting || _batchService is null || Tracks.Count == 0 || string.IsNullOrWhiteSpace(outputDirectory))
            return;

        // Setting this runs OnIsExportingChanged, which turns off the queue and edit flags for the
        // whole export.
        IsExporting = true;
        _setGlobalBusy?.Invoke(true);

        Exception? fatal = null;

        try
        {
            // The inner catch handles every export failure with a message. The outer catch only
            // sees exceptions thrown from that handler itself, and those are rethrown after
            // cleanup.
            try
            {
                // Any option other than the four rates, including "Native", gives null.
                uint? targetSampleRate = SelectedSampleRateOption switch
                {
                    "44100 Hz" => 44100,
                    "48000 Hz" => 48000,
                    "88200 Hz" => 88200,
                    "96000 Hz" => 96000,
                    _ => null
                };

                var options = new AlbumExportOptions(
                    OutputDirectory: outputDirectory,
                    AlbumTitle: string.IsNullOrWhiteSpace(AlbumTitle) ? "Album_Master" : AlbumTitle.Trim(),
                    Artist: Artist.Trim(),
                    Year: Year.Trim(),
                    BaseTargetLufs: BaseTargetLufs,
                    CeilingDbtp: CeilingDbtp,
                    TargetSampleRate: targetSampleRate,
                    ExportFormat: ExportFormat,
                    BitDepth: ExportBitDepth,
                    DitherMode: DitherMode,
                    WriteQcReports: true);

                // Takes a snapshot in the current order, so the report's rows line up with the
                // queue by index.
                var tracks = Tracks.Select(t => t.ToSpec()).ToList();

                // Progress<T> runs its callback on the synchronization context captured when it is
                // created, here the caller's, so ProgressText is set on that context.
                var progress = new Progress<(int CurrentIndex, int Total, string FileName)>(p =>
                {
                    ProgressText = Tf("Album.ProgressTrack", "Mastering piste {0}/{1} : {2}...",
                        Math.Min(p.CurrentIndex + 1, p.Total), p.Total, p.FileName);
                });

                var report = await _batchService.ExportAlbumAsync(tracks, _getBaseRack(), options, progress);

                var reviewLabel = T("Album.StatusReview", "À VÉRIFIER");
                // Pairs report entries with rows by position and stops at the shorter of the two
                // lists.
                for (var i = 0; i < report.Tracks.Count && i < Tracks.Count; i++)
                {
                    var tr = report.Tracks[i];
                    Tracks[i].StatusText = tr.Passed ? "OK (PASS)" : reviewLabel;
                    Tracks[i].MeasuredSummary = $"{tr.Report.After.IntegratedLufs:F1} LUFS • {tr.Report.After.TruePeakDbtp:F2} dBTP";
                }

                var doneText = Tf("Album.ExportDone", "Album exporté ({0} pistes + ALBUM_QC_REPORT.md + album_manifest.json) dans : {1}", report.Tracks.Count, report.OutputDirectory);
                ProgressText = doneText;
                _setGlobalStatus(doneText);
            }
            catch (Exception ex)
            {
                ProgressText = Tf("Album.ExportFailed", "Échec export Album : {0}", ex.Message);
                _setGlobalStatus(ProgressText);
            }
        }
        catch (Exception ex)
        {
            fatal = ex;
        }

        // Runs on both success and failure, before the flags are cleared. Errors from the restore
        // are discarded so they cannot hide the export outcome.
        if (_restoreConsoleEngineAsync is not null)
        {
            try { await _restoreConsoleEngineAsync(); } catch { }
        }

        IsExporting = false;
        _setGlobalBusy?.Invoke(false);

        // Rethrows with the original stack trace only after the busy state has been reset.
        if (fatal is not null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(fatal).Throw();
    }

    /// <summary>
    /// Keeps each row's TrackNumber equal to its 1-based position after any add, remove or move.
    /// </summary>
    private void ReindexTracks()
    {
        for (var i = 0; i < Tracks.Count; i++)
        {
            Tracks[i].TrackNumber = i + 1;
        }
    }

    /// <summary>
    /// Generated hook, run when SelectedTrack changes, that refreshes the flags that depend on it.
    /// </summary>
    partial void OnSelectedTrackChanged(AlbumTrackRowViewModel? value)
    {
        OnPropertyChanged(nameof(HasSelectedTrack));
        OnPropertyChanged(nameof(CanEditSelectedTrack));
    }

    /// <summary>
    /// Generated hook, run when IsExporting flips, that refreshes every flag the export lock
    /// affects.
    /// </summary>
    partial void OnIsExportingChanged(bool value)
    {
        OnPropertyChanged(nameof(CanEditQueue));
        OnPropertyChanged(nameof(CanExportAlbum));
        OnPropertyChanged(nameof(CanEditSelectedTrack));
    }
}
