/*
 * Holds the main window's bindable state and turns each signal-chain setting into an edit message
 * for the audio engine. Each setting is a CommunityToolkit observable property. Its generated
 * partial change hook wraps the new value in an AudioEdit record and raises EditRequested, which
 * is the only way the engine hears about a change. The hooks run only when a setter stores a value
 * different from the current one. Field initializers bypass them, so the starting values are never
 * sent when the object is built. Spectra, waveform peaks, the EQ curve and playback position are
 * observable state with no hook, filled in from outside and read by the view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.App.Models;
using StudioMaster.App.Services;
using StudioMaster.Core.Models;
using StudioMaster.Core.Services;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    // ------------------------------------------------------------------
    // Reference track
    // ------------------------------------------------------------------
    [ObservableProperty] private double _referenceMatchAmount;
    [ObservableProperty] private IReadOnlyList<float>? _referenceSpectrumDb;

    // ------------------------------------------------------------------
    // Loop controls
    // ------------------------------------------------------------------
    [ObservableProperty] private bool _loopEnabled;
    /// <summary>
    /// Runs after the generated setter has stored the field. The null-conditional invoke means a
    /// toggle made while nothing is subscribed is dropped, not queued.
    /// </summary>
    partial void OnLoopEnabledChanged(bool value)
    {
        EditRequested?.Invoke(new AudioEdit.SetLooping(value));
    }
    /// <summary>
    /// The loop range starts as the whole 0-to-1.0 span. Neither bound has a change hook, so moving
    /// them raises no edit from this class.
    /// </summary>
    [ObservableProperty] private double _loopStartRatio;
    [ObservableProperty] private double _loopEndRatio = 1.0;

    [ObservableProperty] private double _positionRatio;
    [ObservableProperty] private double _durationSecs;
    /// <summary>
    /// Both halves start at zero, so the clock shows a well-formed position and duration before any
    /// time has been reported.
    /// </summary>
    [ObservableProperty] private string _timeDisplay = "0:00.00 / 0:00.00";

    // ------------------------------------------------------------------
    // Waveform data
    // ------------------------------------------------------------------
    [ObservableProperty] private IReadOnlyList<float[]>? _waveformPeaks;

    // ------------------------------------------------------------------
    // EQ spectrum
    // ------------------------------------------------------------------
    [ObservableProperty] private IReadOnlyList<float>? _spectrumFreqs;

    // ------------------------------------------------------------------
    // Before/after spectrum overlay
    // ------------------------------------------------------------------
    [ObservableProperty] private IReadOnlyList<float>? _beforeSpectrumDb;
    [ObservableProperty] private IReadOnlyList<float>? _afterSpectrumDb;

    [ObservableProperty] private EqCurveResponse? _eqCurve;

    // ------------------------------------------------------------------
    // Signal chain toggles and parameters
    // ------------------------------------------------------------------
    [ObservableProperty] private double _inputTrimDb;
    /// <summary>
    /// The value is forwarded as-is. No clamping, rounding or unit conversion happens in this
    /// class, so whatever range the bound control allows reaches the engine.
    /// </summary>
    partial void OnInputTrimDbChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetTrimDb(value));
    }

    [ObservableProperty] private bool _dcOffsetRemoval;
    partial void OnDcOffsetRemovalChanged(bool value)
    {
        EditRequested?.Invoke(new AudioEdit.SetDcRemoval(value));
    }

    [ObservableProperty] private bool _hpfEnabled;
    partial void OnHpfEnabledChanged(bool value)
    {
        EditRequested?.Invoke(new AudioEdit.SetHpfEnabled(value));
    }

    [ObservableProperty] private double _hpfFreqHz;
    partial void OnHpfFreqHzChanged(double value)
    {
        // Frequency and slope travel together in one SetHpfParams edit, so the new frequency is
        // paired with the current HpfSlope. For example, moving the frequency to 30 while the
        // slope is Oct24 sends (30, Oct24).
        EditRequested?.Invoke(new AudioEdit.SetHpfParams(value, HpfSlope));
    }

    /// <summary>
    /// Oct24 is only the field's starting value. Because initializers skip the hook, the engine
    /// receives a slope only after HpfSlope or HpfFreqHz is set to a different value.
    /// </summary>
    [ObservableProperty] private FilterSlope _hpfSlope = FilterSlope.Oct24;
    partial void OnHpfSlopeChanged(FilterSlope value)
    {
        // Mirrors the frequency hook: the new slope is sent with the current HpfFreqHz, so every
        // HPF edit carries both parameters even when only one changed.
        EditRequested?.Invoke(new AudioEdit.SetHpfParams(HpfFreqHz, value));
    }

    [ObservableProperty] private bool _eqEnabled;
    partial void OnEqEnabledChanged(bool value)
    {
        EditRequested?.Invoke(new AudioEdit.SetEqEnabled(value));
    }

    [ObservableProperty] private bool _eqAntiCramping;
    partial void OnEqAntiCrampingChanged(bool value)
    {
        EditRequested?.Invoke(new AudioEdit.SetEqAntiCramping(value));
    }

    [ObservableProperty] private bool _eqLinearPhase;
    partial void OnEqLinearPhaseChanged(bool value)
    {
        EditRequested?.Invoke(new AudioEdit.SetEqLinearPhase(value));
    }

    [ObservableProperty] private bool _soloSelectedBand;
    partial void OnSoloSelectedBandChanged(bool value)
    {
        EditRequested?.Invoke(new AudioEdit.SetEqSolo(value));
    }

    [ObservableProperty] private bool _compressorEnabled;
    partial void OnCompressorEnabledChanged(bool value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompEnabled(value));
    }

    /// <summary>
    /// These compressor defaults exist only on this side until a setter changes them. Setting a
    /// property to the value it already holds raises no edit, so re-applying a default sends
    /// nothing.
    /// </summary>
    [ObservableProperty] private double _compThresholdDb = -18.0;
    partial void OnCompThresholdDbChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompThreshold(value));
    }

    [ObservableProperty] private double _compRatio = 2.0;
    partial void OnCompRatioChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompRatio(value));
    }

    [ObservableProperty] private double _compAttackMs = 10.0;
    partial void OnCompAttackMsChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompAttack(value));
    }

    [ObservableProperty] private double _compReleaseMs = 400.0;
    partial void OnCompReleaseMsChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompRelease(value));
    }

    [ObservableProperty] private double _compKneeDb = 12.0;
    partial void OnCompKneeDbChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompKnee(value));
    }

    [ObservableProperty] private double _compSidechainHpfHz = 80.0;
    partial void OnCompSidechainHpfHzChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompSidechainHpf(value));
    }

    [ObservableProperty] private double _compMakeupDb;
    partial void OnCompMakeupDbChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompMakeup(value));
    }

    [ObservableProperty] private double _compMix = 1.0;
    /// <summary>
    /// Like every hook here, this fires once per distinct value. A slider dragged across many
    /// positions raises one edit for each position it lands on.
    /// </summary>
    partial void OnCompMixChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompMix(value));
    }

    [ObservableProperty] private bool _compAutoRelease;
    partial void OnCompAutoReleaseChanged(bool value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompAutoRelease(value));
    }

    [ObservableProperty] private double _compDetectorRms = 0.1;
    partial void OnCompDetectorRmsChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompDetectorRms(value));
    }

    [ObservableProperty] private double _compStereoLink = 1.0;
    partial void OnCompStereoLinkChanged(double value)
    {
        EditRequested?.Invoke(new AudioEdit.SetCompStereoLink(value));
    }

    [ObservableProperty] private bool _stereoEnabled;
    partial void OnStereoEnabledChanged(bool value)
    {
        // The stereo toggle follows the same pattern as the other switches: one SetStereoEnabled
        // edit per actual change, with nothing sent while no handler is attached.
        EditRequested?.Invoke(new AudioEdit.SetStereoEnabled(value));
    }
}
