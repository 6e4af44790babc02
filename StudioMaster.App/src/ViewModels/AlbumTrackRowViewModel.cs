/*
 * Holds one album track's editable settings, starting from its file path: the file name is shown,
 * and the title defaults to the name without extension. The generated observable properties bind
 * to the row's editors. TrackBadge is derived from TrackNumber and is re-announced whenever the
 * number changes. ToSpec copies the current values into an AlbumTrackSpec.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using StudioMaster.Core.Album;
using System.Globalization;

namespace StudioMaster.App.ViewModels;

/// <summary>One row in the batch album sequencer.</summary>
public sealed partial class AlbumTrackRowViewModel : ObservableObject
{
    public AlbumTrackRowViewModel(int trackNumber, string filePath, string? pendingStatus = null)
    {
        TrackNumber = trackNumber;
        FilePath = filePath;
        FileName = Path.GetFileName(filePath);
        Title = Path.GetFileNameWithoutExtension(filePath);
        if (!string.IsNullOrWhiteSpace(pendingStatus))
        {
            // A blank pendingStatus keeps the default status. The backing field is set directly,
            // so no change notification fires during construction.
            _statusText = pendingStatus;
        }
    }

    public string FilePath { get; }
    public string FileName { get; }
    /// <summary>
    /// Pads to two digits: 3 gives "03", 12 gives "12" and 123 gives "123".
    /// </summary>
    public string TrackBadge => TrackNumber.ToString("D2", CultureInfo.InvariantCulture);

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

    [ObservableProperty]
    private double _postGapSilenceMs = 1500.0;

    [ObservableProperty]
    private string _statusText = "En attente";

    [ObservableProperty]
    private string _measuredSummary = "—";

    /// <summary>
    /// TrackBadge has no backing field, so its change must be raised by hand here or the badge
    /// would show the old number.
    /// </summary>
    partial void OnTrackNumberChanged(int value) =>
        OnPropertyChanged(nameof(TrackBadge));

    /// <summary>
    /// FileName, StatusText and MeasuredSummary are display-only and not copied into the spec.
    /// </summary>
    public AlbumTrackSpec ToSpec() => new()
    {
        TrackNumber = TrackNumber,
        FilePath = FilePath,
        Title = Title,
        Isrc = Isrc,
        LoudnessOffsetDb = LoudnessOffsetDb,
        FadeInMs = FadeInMs,
        FadeOutMs = FadeOutMs,
        PostGapSilenceMs = PostGapSilenceMs
    };
}
