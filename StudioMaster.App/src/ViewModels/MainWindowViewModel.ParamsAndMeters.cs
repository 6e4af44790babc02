/*
 * Turns the mastering controls into a MasteringParams object and back, polls the audio engine on a
 * timer to drive the transport clock and live meters, and recomputes quality checks for the chosen
 * export format. BuildParams and ApplyParamsToProperties mirror each other. The sample-rate option
 * text, the solo band index and the target-LUFS lock are encoded in one and decoded in the other,
 * so a change to one must be matched in the other. Link commands pick a page by UI language and
 * fall back to showing the address in the status bar. Dispose runs once and stops the timers
 * before releasing telemetry and the engine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Models;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Runs on each meter timer tick and does nothing until an engine exists and audio is loaded.
    /// </summary>
    private void OnMeterTick(object? sender, EventArgs e)
    {
        if (_engine is null || !HasAudio) return;
        var meters = _engine.GetLiveMeters();
        IsPlaying = meters.IsPlaying;
        // Transport : ratio de progression + horloge temps réel.
        if (meters.DurationSecs > 0.0)
        {
            // Progress is position over duration, clamped to 0..1: 30 s into a 120 s track gives
            // 0.25.
            PositionRatio = Math.Clamp(meters.PositionSecs / meters.DurationSecs, 0.0, 1.0);
            var posFloor = (int)Math.Floor(Math.Max(0.0, meters.PositionSecs));
            var durFloor = (int)Math.Floor(Math.Max(0.0, meters.DurationSecs));
            // TimeDisplay is rebuilt only when the whole-second position or duration changes. At
            // 12.3 s and 12.9 s both floor to 12, so no new string or change notification is
            // raised on every tick.
            if (posFloor != _lastTimePosSec || durFloor != _lastTimeDurSec)
            {
                _lastTimePosSec = posFloor;
                _lastTimeDurSec = durFloor;
                TimeDisplay = FormatTime(meters.PositionSecs) + " / " + FormatTime(meters.DurationSecs);
            }
        }
        if (meters.IsPlaying)
        {
            // Vectorscope samples are read only while playing, into the scratch buffer owned by
            // Metrology.
            var samples = _engine.GetVectorscopeSamples(Metrology.VectorscopeScratchBuffer);
            Metrology.ApplyLiveMeters(meters, samples);
        }
        else if (!Metrology.IsIdle)
        {
            Metrology.DecayLiveMeters();
        }

        // Called last so the cadence is based on the playing and meter state set above.
        UpdateMeterTimerCadence();
    }

    private MasteringParams BuildParams()
    {
        // Only these four texts map to a rate; "Native" or any other text gives null.
        // ApplyParamsToProperties writes "{rate} Hz", so a stored rate outside this list does not
        // round-trip and comes back as null.
        uint? sampleRate = SelectedSampleRateOption switch
        {
            "44100 Hz" => 44_100u,
            "48000 Hz" => 48_000u,
            "88200 Hz" => 88_200u,
            "96000 Hz" => 96_000u,
            _ => null,
        };

        // The solo band is sent as its position in EqBands. It stays null unless solo is on and
        // the selected band is still in the collection.
        uint? soloEqBand = null;
        if (SoloSelectedBand && SelectedEqBand is not null)
        {
            var idx = EqBands.IndexOf(SelectedEqBand);
            if (idx >= 0) soloEqBand = (uint)idx;
        }

        // Text fields are trimmed and the ISRC is upper-cased with invariant culture. The comment
        // text is always fixed.
        var meta = new TrackMetadata
        {
            Title = MetaTitle.Trim(),
            Artist = MetaArtist.Trim(),
            Album = MetaAlbum.Trim(),
            Year = MetaYear.Trim(),
            Isrc = MetaIsrc.Trim().ToUpperInvariant(),
            Comment = "Mastered with LufsForge V2",
        };

        // The target loudness is sent only when the LUFS lock is on. Metadata is sent as null
        // whenever meta.IsEmpty reports true.
        return new MasteringParams
        {
            InputTrimDb = InputTrimDb,
            DcOffsetRemoval = DcOffsetRemoval,
            HpfEnabled = HpfEnabled,
            HpfFreqHz = HpfFreqHz,
            HpfSlope = HpfSlope,
            StemRebalance = Stems.ToConfig(),
            EqEnabled = EqEnabled,
            EqAntiCramping = EqAntiCramping,
            EqPhaseMode = EqLinearPhase ? EqPhaseMode.LinearPhase : EqPhaseMode.MinimumPhase,
            SoloEqBand = soloEqBand,
            EqBands = EqBands.Select(b => b.ToConfig()).ToList(),
            UnmaskAmount = UnmaskAmount,
            DeharshAmount = DeharshAmount,
            Multiband = Multiband.ToConfig(),
            CompressorEnabled = CompressorEnabled,
            CompThresholdDb = CompThresholdDb,
            CompRatio = CompRatio,
            CompAttackMs = CompAttackMs,
            CompReleaseMs = CompReleaseMs,
            CompKneeDb = CompKneeDb,
            CompSidechainHpfHz = CompSidechainHpfHz,
            CompMakeupDb = CompMakeupDb,
            CompMix = CompMix,
            CompAutoRelease = CompAutoRelease,
            CompDetectorRms = CompDetectorRms,
            CompStereoLink = CompStereoLink,
            StereoEnabled = StereoEnabled,
            MonoMakerHz = MonoMakerHz,
            StereoWidth = StereoWidth,
            SaturationEnabled = SaturationEnabled,
            SaturationMode = SaturationMode,
            SaturationDriveDb = SaturationDriveDb,
            SaturationMix = SaturationMix,
            PreClipperEnabled = PreClipperEnabled,
            PreClipperThresholdDb = PreClipperThresholdDb,
            PreClipperKneeDb = PreClipperKneeDb,
            PreClipperMix = PreClipperMix,
            LimiterEnabled = LimiterEnabled,
            LimiterCeilingDbtp = LimiterCeilingDbtp,
            LimiterTargetLufs = UseTargetLufsLock ? LimiterTargetLufs : null,
            LimiterDriveDb = LimiterDriveDb,
            LimiterReleaseMs = LimiterReleaseMs,
            LimiterLookaheadMs = LimiterLookaheadMs,
            LimiterOversampling = LimiterOversampling,
            LimiterStyle = LimiterStyle,
            LimiterStereoLink = LimiterStereoLink,
            TargetSampleRate = sampleRate,
            ExportBitDepth = ExportBitDepth,
            DitherMode = DitherMode,
            ExportFormat = ExportFormat,
            CodecSimulation = CodecSimulation,
            CodecDeltaOnly = CodecDeltaOnly,
            MonitorMode = MonitorMode,
            Metadata = meta.IsEmpty ? null : meta,
        };
    }

    private void ApplyParamsToProperties(MasteringParams p, bool applyMetadata = false)
    {
        // Set before the bulk assignment and cleared in finally, so live updates are re-enabled
        // even if an assignment throws partway through.
        _suppressLiveUpdates = true;
        try
        {
            InputTrimDb = p.InputTrimDb;
            DcOffsetRemoval = p.DcOffsetRemoval;
            HpfEnabled = p.HpfEnabled;
            HpfFreqHz = p.HpfFreqHz;
            HpfSlope = p.HpfSlope;
            Stems.LoadFrom(p.StemRebalance);
            EqEnabled = p.EqEnabled;
            EqAntiCramping = p.EqAntiCramping;
            EqLinearPhase = p.EqPhaseMode == EqPhaseMode.LinearPhase;
            // A null band list is treated as empty. The collection must be synced before the solo
            // index below is checked against it.
            SyncEqBandsCollection(p.EqBands ?? new List<EqBandConfig>());
            // Solo is restored only if the index falls inside the synced bands; index 5 with 4
            // bands turns solo off.
            if (p.SoloEqBand is { } idx && idx < (uint)EqBands.Count)
            {
                SelectedEqBand = EqBands[(int)idx];
                SoloSelectedBand = true;
            }
            else
            {
                SoloSelectedBand = false;
            }

            // A null multiband config leaves the current multiband settings unchanged.
            if (p.Multiband is not null)
                Multiband.LoadFrom(p.Multiband);
            CompressorEnabled = p.CompressorEnabled;
            CompThresholdDb = p.CompThresholdDb;
            CompRatio = p.CompRatio;
            CompAttackMs = p.CompAttackMs;
            CompReleaseMs = p.CompReleaseMs;
            CompKneeDb = p.CompKneeDb;
            CompSidechainHpfHz = p.CompSidechainHpfHz;
            CompMakeupDb = p.CompMakeupDb;
            CompMix = p.CompMix;
            CompAutoRelease = p.CompAutoRelease;
            CompDetectorRms = p.CompDetectorRms;
            CompStereoLink = p.CompStereoLink;
            StereoEnabled = p.StereoEnabled;
            MonoMakerHz = p.MonoMakerHz;
            StereoWidth = p.StereoWidth;
            UnmaskAmount = p.UnmaskAmount;
            DeharshAmount = p.DeharshAmount;
            SaturationEnabled = p.SaturationEnabled;
            SaturationMode = p.SaturationMode;
            SaturationDriveDb = p.SaturationDriveDb;
            SaturationMix = p.SaturationMix;
            PreClipperEnabled = p.PreClipperEnabled;
            PreClipperThresholdDb = p.PreClipperThresholdDb;
            PreClipperKneeDb = p.PreClipperKneeDb;
            PreClipperMix = p.PreClipperMix;
            LimiterEnabled = p.LimiterEnabled;
            LimiterCeilingDbtp = p.LimiterCeilingDbtp;
            // The lock is derived from whether a target is present. Without one, the slider falls
            // back to -14.0, so lock off gives null here, which gives lock off and -14 when loaded
            // again.
            UseTargetLufsLock = p.LimiterTargetLufs.HasValue;
            LimiterTargetLufs = p.LimiterTargetLufs ?? -14.0;
            LimiterDriveDb = p.LimiterDriveDb;
            LimiterReleaseMs = p.LimiterReleaseMs;
            LimiterLookaheadMs = p.LimiterLookaheadMs;
            LimiterOversampling = p.LimiterOversampling;
            LimiterStyle = p.LimiterStyle;
            LimiterStereoLink = p.LimiterStereoLink;
            // A stored rate of 44100 becomes "44100 Hz", matching the switch in BuildParams; null
            // becomes "Native".
            SelectedSampleRateOption = p.TargetSampleRate is { } r ? $"{r} Hz" : "Native";
            ExportBitDepth = p.ExportBitDepth;
            DitherMode = p.DitherMode;
            ExportFormat = p.ExportFormat;
            CodecSimulation = p.CodecSimulation;
            CodecDeltaOnly = p.CodecDeltaOnly;
            MonitorMode = p.MonitorMode;

            // Metadata fields are overwritten only on request. A missing year defaults to the
            // current year, formatted with invariant culture.
            if (applyMetadata)
            {
                MetaTitle = p.Metadata?.Title ?? string.Empty;
                MetaArtist = p.Metadata?.Artist ?? string.Empty;
                MetaAlbum = p.Metadata?.Album ?? string.Empty;
                MetaYear = p.Metadata?.Year ?? DateTime.Now.Year.ToString(CultureInfo.InvariantCulture);
                MetaIsrc = p.Metadata?.Isrc ?? string.Empty;
            }
        }
        finally
        {
            _suppressLiveUpdates = false;
        }
    }

    private void UpdateQcFromAfterReport()
    {
        // Same mapping as BuildParams, but "Native" resolves to the source sample rate from the
        // before report, or 48000 if that is unknown.
        var sampleRate = SelectedSampleRateOption switch
        {
            "44100 Hz" => 44_100u,
            "48000 Hz" => 48_000u,
            "88200 Hz" => 88_200u,
            "96000 Hz" => 96_000u,
            _ => Metrology.BeforeReport?.SourceInfo?.SampleRate ?? 48_000u,
        };
        Metrology.UpdateQcChecks(sampleRate, ExportBitDepth);
    }

    private static string FormatTime(double secs)
    {
        // NaN, infinite or negative seconds display as "00:00".
        if (double.IsNaN(secs) || double.IsInfinity(secs) || secs < 0)
            return "00:00";
        var ts = TimeSpan.FromSeconds(secs);
        // Minutes are total minutes, not wrapped at an hour, so 3725 s shows as "62:05".
        return $"{(int)ts.TotalMinutes:00}:{ts.Seconds:00}";
    }

    public ExportReport? LastExportReport => _lastExportReport;

    public bool IsTelemetryEnabled
    {
        get => !_telemetry.IsOptedOut;
        set
        {
            var optOut = !value;
            // No change means no SetOptOut call and no property notification.
            if (_telemetry.IsOptedOut == optOut) return;
            _telemetry.SetOptOut(optOut);
            OnPropertyChanged();
        }
    }

    [RelayCommand]
    private void OpenReviewPage()
    {
        // The language check ignores case; any language other than "fr" gets the English page.
        var url = string.Equals(_localization.CurrentLanguage, "fr", StringComparison.OrdinalIgnoreCase)
            ? "https://www.vendor.example/lufsforge/#reviews"
            : "https://www.vendor.example/en/lufsforge/#reviews";
        // If the link cannot be opened, the address is shown in StatusMessage so the user can open
        // it by hand.
        if (!_linkOpener.TryOpenUrl(url))
            StatusMessage = url;
    }

    [RelayCommand]
    private void OpenSupportPage()
    {
        var url = string.Equals(_localization.CurrentLanguage, "fr", StringComparison.OrdinalIgnoreCase)
            ? "https://www.vendor.example/support/"
            : "https://www.vendor.example/en/support/";
        if (!_linkOpener.TryOpenUrl(url))
            StatusMessage = url;
    }

    public void Dispose()
    {
        // Guards against repeated disposal.
        if (_disposed) return;
        _disposed = true;
        // Timers are stopped before the engine is disposed, so no later tick polls a released
        // engine.
        _meterTimer.Stop();
        _analysisDebounceTimer.Stop();
        _historyDebounceTimer.Stop();
        _telemetry.Dispose();
        _engine?.Dispose();
    }
}
