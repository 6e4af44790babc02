/*
 * One editable row of the album track list. It holds per-track title, ISRC, loudness offset, fades
 * and the silence gap after the track, and bound views edit these values. ToSpec copies the
 * current values into an AlbumTrackSpec.
 */
using System.Globalization;
using System.IO;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using StudioMaster.Core.Album;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Qc;

namespace StudioMaster.App.ViewModels;

public sealed partial class AlbumTrackRowViewModel : ObservableObject
{
    [ObservableProperty]
    private int _trackNumber;

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _isrc = string.Empty;

    [ObservableProperty]
    private double _loudnessOffsetDb;

    [ObservableProperty]
    private double _fadeInMs;

    [ObservableProperty]
    private double _fadeOutMs;

    /// <summary>
    /// The gap after each track defaults to 1500 ms.
    /// </summary>
    [ObservableProperty]
    private double _postGapSilenceMs = 1500;

    [ObservableProperty]
    private string _statusText = "En attente";

    [ObservableProperty]
    private string _measuredSummary = "—";

    public AlbumTrackRowViewModel(int trackNumber, string filePath, string? pendingStatus = null)
    {
        TrackNumber = trackNumber;
        FilePath = filePath;
        FileName = Path.GetFileName(filePath);
        // The title starts as the file name without its extension.
        Title = Path.GetFileNameWithoutExtension(filePath);
        if (!string.IsNullOrWhiteSpace(pendingStatus))
        {
            // Assigns the backing field during construction, so no change notification fires.
            _statusText = pendingStatus!;
        }
    }

    public string FilePath { get; }
    public string FileName { get; }

    /// <summary>
    /// Pads to two digits: track 7 shows "07", while 123 stays "123".
    /// </summary>
    public string TrackBadge => TrackNumber.ToString("D2", CultureInfo.InvariantCulture);

    /// <summary>
    /// TrackBadge is computed from TrackNumber, so its change is raised by hand here.
    /// </summary>
    partial void OnTrackNumberChanged(int value) => OnPropertyChanged(nameof(TrackBadge));

    public AlbumTrackSpec ToSpec()
    {
        // A snapshot of the current values. Later edits to the row do not change a spec that has
        // already been built.
        return new AlbumTrackSpec
        {
            TrackNumber = TrackNumber,
            FilePath = FilePath,
            Title = Title,
            Isrc = Isrc,
            LoudnessOffsetDb = LoudnessOffsetDb,
            FadeInMs = FadeInMs,
            FadeOutMs = FadeOutMs,
            PostGapSilenceMs = PostGapSilenceMs,
        };
    }
}
