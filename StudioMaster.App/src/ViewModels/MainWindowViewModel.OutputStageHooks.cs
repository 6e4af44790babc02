/*
 * Reacts to the change hooks that the toolkit's generated observable-property setters call once a
 * value has changed. Every saturation, clipper, limiter, codec and monitor setting funnels into
 * OnAnyParamChanged, so one path refreshes the processed sound. Sample rate and bit depth also
 * re-run quality checks from the after report, and all export settings schedule an undo-history
 * record. Codec and monitor hooks post localized status messages unless the shared
 * _suppressLiveUpdates flag is set.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using StudioMaster.Core.Models;

namespace StudioMaster.App.ViewModels;

/// <summary>
/// Main view model for the Studio Master window.
/// Manages audio file, EQ settings, and spectrum data.
/// </summary>
public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Eight default labels in band order, B1 through B8.
    /// </summary>
    private static readonly string[] DefaultBandNames =
    {
        "B1 Low", "B2 Mud", "B3 Mid", "B4 Pres", "B5 De-Harsh", "B6 Side Air", "B7 Air", "B8 Tilt"
    };

    private static readonly string[] VariationCharacterIds = { "punchy", "analog", "balanced" };

    partial void OnSaturationModeChanged(SaturationMode value) => OnAnyParamChanged();

    partial void OnSaturationDriveDbChanged(double value) => OnAnyParamChanged();

    partial void OnSaturationMixChanged(double value) => OnAnyParamChanged();

    partial void OnPreClipperEnabledChanged(bool value) => OnAnyParamChanged();

    partial void OnPreClipperThresholdDbChanged(double value) => OnAnyParamChanged();

    partial void OnPreClipperKneeDbChanged(double value) => OnAnyParamChanged();

    partial void OnPreClipperMixChanged(double value) => OnAnyParamChanged();

    partial void OnLimiterEnabledChanged(bool value) => OnAnyParamChanged();

    partial void OnUseTargetLufsLockChanged(bool value) => OnAnyParamChanged();

    partial void OnLimiterTargetLufsChanged(double value) => OnAnyParamChanged();

    partial void OnLimiterCeilingDbtpChanged(double value) => OnAnyParamChanged();

    partial void OnLimiterDriveDbChanged(double value) => OnAnyParamChanged();

    partial void OnLimiterReleaseMsChanged(double value) => OnAnyParamChanged();

    partial void OnLimiterLookaheadMsChanged(double value) => OnAnyParamChanged();

    partial void OnLimiterOversamplingChanged(uint value) => OnAnyParamChanged();

    partial void OnLimiterStyleChanged(LimiterStyle value) => OnAnyParamChanged();

    partial void OnLimiterStereoLinkChanged(double value) => OnAnyParamChanged();

    /// <summary>
    /// Sample rate and bit depth affect quality-check results, so the checks are refreshed before
    /// the history record is scheduled.
    /// </summary>
    partial void OnSelectedSampleRateOptionChanged(string value)
    {
        UpdateQcFromAfterReport();
        ScheduleHistoryRecord();
    }

    partial void OnExportBitDepthChanged(BitDepth value)
    {
        UpdateQcFromAfterReport();
        ScheduleHistoryRecord();
    }

    /// <summary>
    /// Dither and format changes only record history; they do not re-run quality checks.
    /// </summary>
    partial void OnDitherModeChanged(DitherMode value) => ScheduleHistoryRecord();

    partial void OnExportFormatChanged(ExportFormat value) => ScheduleHistoryRecord();

    partial void OnCodecSimulationChanged(CodecSimulationMode value)
    {
        OnPropertyChanged(nameof(IsCodecActive));

        // Turning the codec off also clears delta-only mode, so delta listening never outlives its
        // codec.
        if (value == CodecSimulationMode.Off && CodecDeltaOnly)
        {
            // The previous flag value is restored rather than false, so any suppression from an
            // outer caller stays in effect.
            var previousSuppress = _suppressLiveUpdates;
            _suppressLiveUpdates = true;
            CodecDeltaOnly = false;
            _suppressLiveUpdates = previousSuppress;
        }

        OnAnyParamChanged();

        if (!_suppressLiveUpdates)
        {
            // CodecDeltaOnly has already been cleared when the mode is Off, so only an active
            // codec can show the delta tag.
            StatusMessage = value == CodecSimulationMode.Off
                ? Loc["Status.CodecOff"]
                : Loc.Format("Status.CodecActive", value, CodecDeltaOnly ? " [DELTA ARTEFACTS]" : string.Empty);
        }
    }

    partial void OnCodecDeltaOnlyChanged(bool value) => OnAnyParamChanged();

    partial void OnMonitorModeChanged(MonitorMode value)
    {
        OnAnyParamChanged();

        if (!_suppressLiveUpdates)
        {
            StatusMessage = Loc.Format("Status.MonitorChanged", value.ToString());
        }
    }

    partial void OnIsLowGpuModeChanged(bool value)
    {
        // Loading the full preferences before saving keeps all other stored settings intact.
        var prefs = _prefsRepo.Load();
        prefs.LowGpuMode = value;
        try
        {
            _prefsRepo.Save(prefs);
        }
        catch
        {
        }

        // The meter timer's rate is updated after the saved preference, whether or not the save
        // succeeded.
        UpdateMeterTimerCadence();
        StatusMessage = Loc[value ? "Status.LowGpuEnabled" : "Status.LowGpuDisabled"];
    }
}
