/*
 * Holds the main window's bindable state as source-generated observable properties, so each
 * assignment that changes a value notifies bound Avalonia views through PropertyChanged from
 * ObservableObject. The flags HasAudio, IsBusy and HasReference also announce the computed
 * CanExport and CanMatchReference, so controls that depend on those refresh together.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The toolkit generates each property body from the attribute: it stores the value and raises
    /// PropertyChanged only when the new value differs from the current one under default equality.
    /// </summary>
    [ObservableProperty]
    public partial AudioOutputDevice SelectedAudioDevice { get; set; }

    [ObservableProperty]
    public partial string OnnxPackStatusText { get; set; }

    [ObservableProperty]
    public partial double ChorusStartRatio { get; set; }

    [ObservableProperty]
    public partial double ChorusEndRatio { get; set; }

    [ObservableProperty]
    public partial bool HasDetectedChorus { get; set; }

    /// <summary>
    /// A change here also raises PropertyChanged for CanExport and CanMatchReference, so their
    /// bindings are re-read when audio is loaded or cleared.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanExport))]
    [NotifyPropertyChangedFor(nameof(CanMatchReference))]
    public partial bool HasAudio { get; set; }

    /// <summary>
    /// Going busy or idle announces the same two properties as HasAudio, so bindings re-read them
    /// at both transitions.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanExport))]
    [NotifyPropertyChangedFor(nameof(CanMatchReference))]
    public partial bool IsBusy { get; set; }

    [ObservableProperty]
    public partial bool IsSplitCompareMode { get; set; }

    [ObservableProperty]
    public partial bool IsAlbumBatchMode { get; set; }

    [ObservableProperty]
    public partial int SelectedRackTabIndex { get; set; }

    /// <summary>
    /// Only CanMatchReference is announced here; CanExport does not get a change notification from
    /// this flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMatchReference))]
    public partial bool HasReference { get; set; }

    [ObservableProperty]
    public partial string ReferenceFileName { get; set; }

    [ObservableProperty]
    public partial string ReferenceBadgeText { get; set; }

    [ObservableProperty]
    public partial string StatusMessage { get; set; }

    [ObservableProperty]
    public partial string LoadedFileName { get; set; }

    [ObservableProperty]
    public partial string SourceSpecBadge { get; set; }

    [ObservableProperty]
    public partial PlatformPreset SelectedPreset { get; set; }

    [ObservableProperty]
    public partial GenreProfile SelectedGenre { get; set; }

    [ObservableProperty]
    public partial CharacterProfile SelectedCharacter { get; set; }

    [ObservableProperty]
    public partial double AutoMasterIntensity { get; set; }

    [ObservableProperty]
    public partial EqBandViewModel SelectedEqBand { get; set; }

    /// <summary>
    /// Notification fires only when a different list is assigned; changing the arrays inside the
    /// current list raises nothing.
    /// </summary>
    [ObservableProperty]
    public partial IReadOnlyList<float[]> AfterWaveformPeaks { get; set; }

    [ObservableProperty]
    public partial double SplitCurtainRatio { get; set; }

    [ObservableProperty]
    public partial string ActiveListenBadge { get; set; }

    [ObservableProperty]
    public partial IBrush BeforePaneBorderBrush { get; set; }

    [ObservableProperty]
    public partial IBrush AfterPaneBorderBrush { get; set; }

    [ObservableProperty]
    public partial double BeforePaneOpacity { get; set; }

    [ObservableProperty]
    public partial double AfterPaneOpacity { get; set; }

    [ObservableProperty]
    public partial bool IsPlaying { get; set; }

    [ObservableProperty]
    public partial bool IsBypassed { get; set; }

    [ObservableProperty]
    public partial bool IsListeningReference { get; set; }

    [ObservableProperty]
    public partial bool IsLoudnessMatched { get; set; }
}
