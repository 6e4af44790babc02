/*
 * Holds the main window's view state in fields that the CommunityToolkit generator turns into
 * public properties. The properties are for binding, and each generated setter raises
 * PropertyChanged only when the new value differs from the old one. Other parts of this partial
 * class write these values, and views read them. The only link between fields is that a change to
 * HasReference also notifies CanMatchReference.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.App.Services;
using StudioMaster.Core.Models;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The null! only silences the nullable warning. The field still starts null, so nothing may
    /// read SelectedEqBand before it is assigned.
    /// </summary>
    [ObservableProperty]
    private EqBandViewModel _selectedEqBand = null!;

    /// <summary>
    /// Starts null, so bound views receive null until peak data is assigned.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<float[]>? _afterWaveformPeaks;

    [ObservableProperty]
    private double _splitCurtainRatio = 0.5;

    [ObservableProperty]
    private string _activeListenBadge = DictionaryText("Listen.None");

    [ObservableProperty]
    private IBrush _beforePaneBorderBrush = IBrushOf("EditorAccentBrush");

    [ObservableProperty]
    private IBrush _afterPaneBorderBrush = IBrushOf("EditorAccentBrush");

    [ObservableProperty]
    private double _beforePaneOpacity = 1.0;

    [ObservableProperty]
    private double _afterPaneOpacity = 1.0;

    [ObservableProperty]
    private bool _isPlaying;

    [ObservableProperty]
    private bool _isBypassed;

    [ObservableProperty]
    private bool _isListeningReference;

    [ObservableProperty]
    private bool _isLoudnessMatched;

    /// <summary>
    /// Flipping HasReference also raises PropertyChanged for CanMatchReference, so bindings to that
    /// property re-read it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMatchReference))]
    private bool _hasReference;

    [ObservableProperty]
    private string _referenceFileName = DictionaryText("Reference.None");

    [ObservableProperty]
    private string _referenceBadgeText = DictionaryText("Reference.Empty");

    [ObservableProperty]
    private double _referenceMatchAmount;

    [ObservableProperty]
    private IReadOnlyList<float>? _referenceSpectrumDb;

    [ObservableProperty]
    private bool _loopEnabled;

    /// <summary>
    /// Together with LoopEndRatio, the defaults of 0.0 and 1.0 span the whole ratio range until
    /// they are changed.
    /// </summary>
    [ObservableProperty]
    private double _loopStartRatio = 0.0;

    [ObservableProperty]
    private double _loopEndRatio = 1.0;

    [ObservableProperty]
    private double _positionRatio;

    [ObservableProperty]
    private double _durationSecs;

    /// <summary>
    /// This text is shown until TimeDisplay is first set.
    /// </summary>
    [ObservableProperty]
    private string _timeDisplay = "0:00.00 / 0:00.00";

    [ObservableProperty]
    private IReadOnlyList<float[]>? _waveformPeaks;

    [ObservableProperty]
    private IReadOnlyList<float>? _spectrumFreqs;

    [ObservableProperty]
    private IReadOnlyList<float>? _beforeSpectrumDb;

    [ObservableProperty]
    private IReadOnlyList<float>? _afterSpectrumDb;

    [ObservableProperty]
    private EqCurveResponse _eqCurve = AudioDefaults.Curve(48000);

    [ObservableProperty]
    private double _inputTrimDb;

    [ObservableProperty]
    private bool _dcOffsetRemoval;

    [ObservableProperty]
    private bool _hpfEnabled;

    [ObservableProperty]
    private double _hpfFreqHz = 80;

    [ObservableProperty]
    private FilterSlope _hpfSlope = FilterSlope.Db24;

    [ObservableProperty]
    private bool _eqEnabled;
}
