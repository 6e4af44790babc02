/*
 * Drives one mastering session. Loading a track runs the engine's analysis on the thread pool,
 * fills the display state, then refreshes the AI analysis and the processed preview. Rack settings
 * travel one way through BuildParams, from the bound properties into a MasteringParams, and back
 * through ApplyParamsToProperties; auto-master, sessions, user presets and exports all go through
 * this pair. _suppressLiveUpdates is held true while many properties are written in a row and is
 * cleared before one closing OnAnyParamChanged or preview run. Preview runs are serialised by
 * _previewGate and a version counter so that only the newest request publishes, while a meter
 * timer polls the engine's live meters.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.App.Templates;
using StudioMaster.Core;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Export;
using StudioMaster.Core.Projects;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Writes a platform preset's loudness and export targets as one batch and turns on the LUFS
    /// lock so the limiter aims at the preset's target. Release is 55 ms for targets of -11 LUFS or
    /// louder and 85 ms for quieter ones, so -9 gives 55 and -14 gives 85.
    /// </summary>
    private void ApplyPresetTargets(PlatformPreset preset)
    {
        _suppressLiveUpdates = true;
        UseTargetLufsLock = true;
        LimiterTargetLufs = preset.TargetLufs;
        LimiterCeilingDbtp = preset.MaxTruePeakDbtp;
        // The "<rate> Hz" text must match the literals switched on in BuildParams and
        // UpdateQcFromAfterReport; a rate outside that list, such as 32000, falls through to their
        // default arms just like "Native".
        SelectedSampleRateOption = preset.RecommendedSampleRate.HasValue ? $"{preset.RecommendedSampleRate.Value} Hz" : "Native";
        ExportBitDepth = preset.RecommendedBitDepth;
        DitherMode = preset.RecommendedDither;
        ExportFormat = preset.RecommendedFormat;
        LimiterReleaseMs = preset.TargetLufs >= -11.0 ? 55.0 : 85.0;
        _suppressLiveUpdates = false;
        StatusMessage = $"Preset appliqué : {preset.Name} ({preset.TargetLufs:F1} LUFS / {preset.MaxTruePeakDbtp:F1} dBTP)";
        // Called once, after the flag is cleared, so the whole batch is taken up in one pass.
        OnAnyParamChanged();
    }

    /// <summary>Sélectionne le profil de genre (API IPC / tests).</summary>
    public void SelectGenreById(string genreId)
    {
        SelectedGenre = GenreProfiles.GetById(genreId);
    }

    /// <summary>
    /// Does nothing, not even a status message, when there is no engine or the path is blank. The
    /// decode and analysis run off the UI thread, and everything after the await touches bound
    /// properties.
    /// </summary>
    public async Task LoadAudioFileAsync(string path)
    {
        if (_engine == null || string.IsNullOrWhiteSpace(path)) return;
        IsBusy = true;
        StatusMessage = Loc.Format("Status.LoadingFile", Path.GetFileName(path));
        try
        {
            // If LoadFile throws, only the status text changes, so the previously loaded track's
            // state stays on screen.
            AnalysisReport report = await Task.Run(() => _engine.LoadFile(path));
            _loadedFilePath = path;
            HasAudio = true;
            LoadedFileName = Path.GetFileName(path);
            Sessions.RecordRecentFile(path);
            string defaultTitle = Path.GetFileNameWithoutExtension(path);
            // The title is overwritten only when it is empty or still equals the last auto-filled
            // value. Loading "a.wav" then "b.wav" gives "a" then "b", but a title the user typed
            // survives a new load.
            if (string.IsNullOrWhiteSpace(MetaTitle) || string.Equals(MetaTitle, _autoPopulatedMetaTitle, StringComparison.Ordinal))
            {
                MetaTitle = defaultTitle;
                _autoPopulatedMetaTitle = defaultTitle;
            }
            var src = report.SourceInfo;
            DurationSecs = src?.DurationSecs ?? 0.0;
            // A null BitDepth is shown as lossy; a 44100 Hz, 24-bit stereo source ends in "44100
            // Hz • 24-bit • 2ch".
            SourceSpecBadge = src != null
                ? $"{src.Format} • {src.SampleRate} Hz • {(src.BitDepth.HasValue ? $"{src.BitDepth}-bit" : "Lossy")} • {src.Channels}ch"
                : "STEREO";
            Ai.SetBeforeReport(report);
            WaveformPeaks = report.WaveformPeaks;
            SpectrumFreqs = report.SpectrumFreqsHz;
            BeforeSpectrumDb = report.SpectrumDb;
            // Transport and loop are reset for the new file; the loop is pushed only after
            // DurationSecs is set, because SyncLoopToEngine returns early while the duration is
            // zero.
            IsPlaying = false;
            LoopEnabled = false;
            LoopStartRatio = 0;
            LoopEndRatio = 1;
            SyncLoopToEngine();
            PositionRatio = 0;
            _lastTimePosSec = 0;
            // Seeds the whole-second cache that OnMeterTick compares against before rewriting
            // TimeDisplay.
            _lastTimeDurSec = (int)Math.Floor(DurationSecs);
            TimeDisplay = "00:00 / " + FormatTime(DurationSecs);

            // A chorus counts only on tracks longer than 1 s with a region longer than 0.5 s.
            // Start is capped at 0.98 and end is kept at least 0.02 above it; a 200 s track with a
            // chorus at 60–90 s gives 0.30–0.45.
            if (DurationSecs > 1.0 && report.ChorusEndSecs > report.ChorusStartSecs + 0.5)
            {
                ChorusStartRatio = Math.Clamp(report.ChorusStartSecs / DurationSecs, 0.0, 0.98);
                ChorusEndRatio = Math.Clamp(report.ChorusEndSecs / DurationSecs, ChorusStartRatio + 0.02, 1.0);
                HasDetectedChorus = true;
            }
            else
            {
                ChorusStartRatio = 0.0;
                ChorusEndRatio = 0.0;
                HasDetectedChorus = false;
            }

            // Before-metrics come first, then AI analysis, then the preview, which fills the
            // after-metrics and QC checks.
            Metrology.UpdateBeforeMetrics(report);
            await RefreshAiMixAnalysisAsync();
            await RunPreviewAnalysisAsync();
            StatusMessage = Loc.Format("Status.FileReady", LoadedFileName, report.IntegratedLufs, report.TruePeakDbtp, SelectedGenre.Name);
        }
        catch (Exception ex)
        {
            StatusMessage = Loc.Format("Status.LoadFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Any failure stores null, so no result from an earlier track lingers in Ai.
    /// </summary>
    private async Task RefreshAiMixAnalysisAsync()
    {
        if (_engine == null || !HasAudio) return;
        try
        {
            AiMixAnalysis analysis = await Task.Run(() => _engine.AnalyzeAiMix());
            Ai.SetAiAnalysis(analysis);
        }
        catch
        {
            Ai.SetAiAnalysis(null);
        }
    }

    [RelayCommand]
    private async Task ApplyAiDetectedGenreAsync()
    {
        if (_engine == null || !HasAudio) return;
        if (Ai.LastAiAnalysis == null)
        {
            await RefreshAiMixAnalysisAsync();
        }

        if (Ai.LastAiAnalysis == null) return;

        GenreProfile matched = GenreProfiles.GetById(Ai.LastAiAnalysis.DetectedGenreId);
        _suppressLiveUpdates = true;
        SelectedGenre = matched;
        _suppressLiveUpdates = false;

        await RunAutoMasterAsync();
        
        // Written after auto-master so it replaces that method's own success message; a failure
        // keeps its error status.
        if (StatusMessage.StartsWith(Loc.Format("Status.AutoMasterError", string.Empty), StringComparison.Ordinal)) return;
        StatusMessage = Loc.Format("Status.AiApplied", matched.Name, Ai.LastAiAnalysis.Confidence);
    }

    [RelayCommand]
    private async Task RunAutoMasterAsync()
    {
        if (_engine == null || !HasAudio) return;
        IsBusy = true;
        StatusMessage = Loc.Format("Status.AutoMasterRunning", SelectedGenre.Name, SelectedCharacter.Name, SelectedPreset.Name);
        try
        {
            string presetId = SelectedPreset.Id;
            string genreId = SelectedGenre.Id;
            string characterId = SelectedCharacter.Id;
            double intensity = AutoMasterIntensity;

            // Variation 1 = slot actif (personnage choisi); the engine first gets the current rack,
            // export settings included.
            _engine.UpdateParams(BuildParams());
            AutoMasterSuggestion suggestion = await Task.Run(() => _engine.AutoMaster(presetId, genreId, characterId, intensity));
            ApplyParamsToProperties(suggestion.Params);
            // History observers are notified only when RecordState returns true.
            if (_history.RecordState(BuildParams())) NotifyHistoryStateChanged();

            Ai.SetAutoMasterSuggestion(suggestion, SelectedGenre.Name, SelectedCharacter.Name, SelectedPreset.Name, intensity);

            // Variations 2 & 3 en arrière-plan (sans toucher au slot actif)
            MasteringParams currentP = BuildParams();
            // Exclusion ignores case; with ids [a, b, c, d] and b selected, the alternates are a
            // and c.
            string[] altIds = VariationCharacterIds
                .Where(id => !string.Equals(id, characterId, StringComparison.OrdinalIgnoreCase))
                .Take(2)
                .ToArray();
            // An alternate that fails stays null and is passed to the slots that way; the active
            // slot is already set by then.
            MasteringParams? alt1 = null, alt2 = null;
            try
            {
                if (altIds.Length > 0)
                    alt1 = (await Task.Run(() => _engine.AutoMaster(presetId, genreId, altIds[0], intensity))).Params;
                if (altIds.Length > 1)
                    alt2 = (await Task.Run(() => _engine.AutoMaster(presetId, genreId, altIds[1], intensity))).Params;
            }
            catch { /* variations optionnelles */ }
            // currentP was built after ApplyParamsToProperties, so the first slot holds the
            // applied suggestion.
            _history.ApplyVariationsToSlots(currentP, alt1, alt2);
            NotifyHistoryStateChanged();

            // Pushes the rack to the engine synchronously and takes back the EQ curve before the
            // preview runs.
            EqCurve = _engine.UpdateParams(currentP);
            await RunPreviewAnalysisAsync();

            StatusMessage = Loc.Format("Status.AutoMaster3Applied", SelectedGenre.Name + " • " + SelectedCharacter.ShortTag, suggestion.AppliedDriveDb);
        }
        catch (Exception ex)
        {
            StatusMessage = Loc.Format("Status.AutoMasterError", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task RunPreviewAnalysisAsync()
    {
        if (_engine == null || !HasAudio) return;
        int myVersion = Interlocked.Increment(ref _previewVersion);
        await _previewGate.WaitAsync();
        try
        {
            if (myVersion != Volatile.Read(ref _previewVersion) || _disposed) return;

            MasteringParams p = BuildParams();
            PreviewAnalysisResult result = await Task.Run(() => _engine.PreviewAnalyze(p));

            if (myVersion != Volatile.Read(ref _previewVersion) || _disposed) return;

            AfterSpectrumDb = result.After.SpectrumDb;
            AfterWaveformPeaks = result.After.WaveformPeaks;

            // With the LUFS lock on, the engine picks the drive; it is written back rounded to 0.1
            // dB under the flag so the write is not taken up as a user edit.
            if (UseTargetLufsLock)
            {
                _suppressLiveUpdates = true;
                LimiterDriveDb = Math.Round(result.AppliedLimiterDriveDb, 1);
                _suppressLiveUpdates = false;
            }

            Metrology.UpdateAfterMetrics(result.After, result.LoudnessMatchDeltaDb);
            UpdateQcFromAfterReport();
        }
        catch (Exception ex)
        {
            StatusMessage = "Preview analysis error: " + ex.Message;
        }
        finally
        {
            // Released in finally, so early returns and errors also free the next waiting call.
            _previewGate.Release();
        }
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  SESSIONS, USER PRESETS & BATCH (SPRINT 5)
    // ═══════════════════════════════════════════════════════════════════════

    public bool TryCheckProFeature(ProFeature feature) => Licensing.TryCheckProFeature(feature);

    /// <summary>
    /// Synchronous work behind a Task signature; it returns silently if the Pro check fails. Solo
    /// is cleared so a soloed band is not stored in the session, and AudioFilePath is whatever
    /// _loadedFilePath holds, which may be null.
    /// </summary>
    public Task SaveSessionProjectAsync(string filePath)
    {
        if (!TryCheckProFeature(ProFeature.ProjectSessions)) return Task.CompletedTask;
        try
        {
            MasteringParams paramsToSave = BuildParams();
            paramsToSave.SoloEqBand = null; // Reset UI state before saving
            
            var doc = new SessionProjectDocument
            {
                SessionName = Path.GetFileNameWithoutExtension(filePath),
                AudioFilePath = _loadedFilePath,
                PresetId = SelectedPreset.Id,
                GenreId = SelectedGenre.Id,
                CharacterId = SelectedCharacter.Id,
                AutoMasterIntensity = AutoMasterIntensity,
                AutoMasterNotes = Ai.AutoMasterNotes.ToList(),
                Params = paramsToSave
            };
            Sessions.SaveSessionDocument(filePath, doc);
            StatusMessage = Loc.Format("Status.SessionSaved", Path.GetFileName(filePath));
        }
        catch (Exception ex)
        {
            StatusMessage = Loc.Format("Status.SessionSaveFailed", ex.Message);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Selections are restored under the flag and intensity is clamped to 0–1, then the rack is
    /// applied. A present audio file is reloaded, which runs the AI analysis and the preview;
    /// otherwise a single OnAnyParamChanged takes the place of that pass.
    /// </summary>
    public async Task LoadSessionProjectAsync(string filePath)
    {
        try
        {
            SessionProjectDocument doc = Sessions.LoadSessionDocument(filePath);

            _suppressLiveUpdates = true;
            SelectedPreset = PlatformPresets.GetById(doc.PresetId);
            SelectedGenre = GenreProfiles.GetById(doc.GenreId);
            SelectedCharacter = CharacterProfiles.GetById(doc.CharacterId);
            AutoMasterIntensity = Math.Clamp(doc.AutoMasterIntensity, 0.0, 1.0);
            _suppressLiveUpdates = false;

            ApplyParamsToProperties(doc.Params);
            Ai.SetRawAutoMasterNotes(doc.AutoMasterNotes);

            // Reload referenced audio if present
            if (!string.IsNullOrWhiteSpace(doc.AudioFilePath) && File.Exists(doc.AudioFilePath))
            {
                // Runs after the session rack is applied, so the loader's title rule decides
                // whether the session's title is kept.
                await LoadAudioFileAsync(doc.AudioFilePath);
            }
            else
            {
                OnAnyParamChanged();
            }

            StatusMessage = Loc.Format("Status.SessionLoaded", doc.SessionName, SelectedGenre.Name, SelectedCharacter.ShortTag);
        }
        catch (Exception ex)
        {
            StatusMessage = Loc.Format("Status.SessionLoadFailed", ex.Message);
        }
    }

    [RelayCommand]
    private void SaveUserPreset()
    {
        // The preset name joins the genre and character short tags with " • ".
        UserRackPreset saved = Sessions.SavePreset(SelectedGenre.ShortTag + " • " + SelectedCharacter.ShortTag, SelectedPreset.Id, SelectedGenre.Id, SelectedCharacter.Id, BuildParams());
        StatusMessage = Loc.Format("Status.PresetSaved", saved.Name);
    }

    [RelayCommand]
    private void ApplySelectedUserPreset()
    {
        // Does nothing when no user preset is selected.
        UserRackPreset? sel = Sessions.SelectedUserPreset;
        if (sel == null) return;
        _suppressLiveUpdates = true;
        SelectedPreset = PlatformPresets.GetById(sel.PresetId);
        SelectedGenre = GenreProfiles.GetById(sel.GenreId);
        SelectedCharacter = CharacterProfiles.GetById(sel.CharacterId);
        _suppressLiveUpdates = false;
        ApplyParamsToProperties(sel.Params);
        OnAnyParamChanged();
        StatusMessage = Loc.Format("Status.PresetApplied", sel.Name);
    }

    [RelayCommand]
    private void DeleteSelectedUserPreset()
    {
        string? deletedName = Sessions.DeleteSelectedPreset();
        // A null name means nothing was deleted, and the status is left as it was.
        if (deletedName != null) StatusMessage = Loc.Format("Status.PresetDeleted", deletedName);
    }

    /// <summary>
    /// Reloads the current file and the current rack into the engine in one background step, then
    /// sends the loop range again. It skips the reload when there is no engine, no path, or the
    /// file no longer exists.
    /// </summary>
    private async Task RestoreConsoleEngineAfterBatchAsync()
    {
        if (_engine == null || string.IsNullOrWhiteSpace(_loadedFilePath) || !File.Exists(_loadedFilePath)) return;
        string path = _loadedFilePath;
        MasteringParams rack = BuildParams();
        await Task.Run(() => { _engine.LoadFile(path); _engine.UpdateParams(rack); });
        SyncLoopToEngine();
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  EXPORT (SINGLE MASTER & DISTRIBUTION PACK)
    // ═══════════════════════════════════════════════════════════════════════

    public async Task ExportSingleMasterAsync(string outputPath)
    {
        // Returns silently when there is no export service, no audio, no path, or the Pro check
        // fails.
        if (_exportService == null || !HasAudio || string.IsNullOrWhiteSpace(outputPath)) return;
        if (!TryCheckProFeature(ProFeature.SingleMasterExport)) return;

        IsBusy = true;
        StatusMessage = Loc.Format("Status.ExportingSingle", Path.GetFileName(outputPath));
        try
        {
            // Delegate to Core Export service
            SingleExportResult result = await _exportService.ExportSingleAsync(
                BuildParams(),
                outputPath,
                new SingleExportOptions(AlsoExportQcReport, AlsoExportPromoMp3, IsFfmpegAvailable));
            // Kept for LastExportReport; the after-metrics are refreshed without a loudness-match
            // delta.
            _lastExportReport = result.Report;
            Metrology.UpdateAfterMetrics(result.Report.After);
            UpdateQcFromAfterReport();
            
            // Two extras A and B give the suffix " + A, B"; no extras give an empty suffix.
            string extraInfo = result.Extras.Count > 0 ? " + " + string.Join(", ", result.Extras) : string.Empty;
            StatusMessage = Loc.Format("Status.ExportSingleSuccess", result.Report.After.IntegratedLufs, result.Report.After.TruePeakDbtp, extraInfo);
        }
        catch (Exception ex)
        {
            StatusMessage = Loc.Format("Status.ExportFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task ExportDistributionPackAsync(string folderPath)
    {
        if (_exportService == null || !HasAudio || string.IsNullOrWhiteSpace(folderPath)) return;
        if (!TryCheckProFeature(ProFeature.DistributionPackages)) return;

        IsBusy = true;
        StatusMessage = Loc["Status.ExportingPack"];
        try
        {
            // The pack's base name is the loaded file's name without its extension.
            string baseName = Path.GetFileNameWithoutExtension(LoadedFileName);
            DistributionPackResult result = await _exportService.ExportDistributionPackAsync(
                BuildParams(), baseName, folderPath, true);
            
            StatusMessage = Loc.Format("Status.ExportPackSuccess", result.OutputFolder, result.ExportedCount);
        }
        catch (Exception ex)
        {
            StatusMessage = Loc.Format("Status.ExportFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  PLAYER, SEEK & LOOP
    // ═══════════════════════════════════════════════════════════════════════

    public void SeekRatio(double ratio)
    {
        // The ratio is clamped to 0–1; on a 240 s track, 0.25 seeks to 60 s and shows "01:00 /
        // 04:00".
        if (_engine == null || !HasAudio || DurationSecs <= 0) return;
        double seconds = Math.Clamp(ratio, 0.0, 1.0) * DurationSecs;
        _engine.Seek(seconds);
        PositionRatio = Math.Clamp(ratio, 0.0, 1.0);
        TimeDisplay = FormatTime(seconds) + " / " + FormatTime(DurationSecs);
    }

    public void SetLoopRange(double startRatio, double endRatio)
    {
        // Start is capped at 0.98 and end is kept at least 0.02 above it, so a loop always spans
        // at least 2% of the track. (0.99, 0.5) becomes 0.98–1.0, and the clamp bounds can never
        // cross.
        LoopStartRatio = Math.Clamp(startRatio, 0.0, 0.98);
        LoopEndRatio = Math.Clamp(endRatio, LoopStartRatio + 0.02, 1.0);
        LoopEnabled = true;
        SyncLoopToEngine();
    }

    private void SyncLoopToEngine()
    {
        // Ratios become seconds here; this is a no-op until a duration is known.
        if (_engine == null || DurationSecs <= 0) return;
        _engine.SetLoop(LoopEnabled, LoopStartRatio * DurationSecs, LoopEndRatio * DurationSecs);
    }

    private void OnMeterTick(object? sender, EventArgs e)
    {
        if (_engine == null || !HasAudio) return;
        LiveMeters live = _engine.GetLiveMeters();
        IsPlaying = live.IsPlaying;
        if (live.DurationSecs > 0)
        {
            PositionRatio = Math.Clamp(live.PositionSecs / live.DurationSecs, 0.0, 1.0);
            int posSec = (int)Math.Floor(Math.Max(0.0, live.PositionSecs));
            int durSec = (int)Math.Floor(Math.Max(0.0, live.DurationSecs));
            if (posSec != _lastTimePosSec || durSec != _lastTimeDurSec)
            {
                _lastTimePosSec = posSec;
                _lastTimeDurSec = durSec;
                TimeDisplay = FormatTime(live.PositionSecs) + " / " + FormatTime(live.DurationSecs);
            }
        }

        if (live.IsPlaying)
        {
            // n is the count GetVectorscopeSamples returns, and it is passed on with the scratch
            // buffer.
            int n = _engine.GetVectorscopeSamples(Metrology.VectorscopeScratchBuffer);
            Metrology.ApplyLiveMeters(live, n);
        }
        else
        {
            Metrology.DecayLiveMeters();
        }
    }

    private MasteringParams BuildParams()
    {
        var md = new StudioMaster.Core.Models.TrackMetadata
        {
            Title = MetaTitle.Trim(),
            Artist = MetaArtist.Trim(),
            Album = MetaAlbum.Trim(),
            Year = MetaYear.Trim(),
            Isrc = MetaIsrc.Trim().ToUpperInvariant(),
            Comment = "Mastered with LufsForge V2"
        };
        return new()
        {
            InputTrimDb = InputTrimDb,
            DcOffsetRemoval = DcOffsetRemoval,
            TargetSampleRate = SelectedSampleRateOption switch
            {
                "44100 Hz" => 44100u,
                "48000 Hz" => 48000u,
                "88200 Hz" => 88200u,
                "96000 Hz" => 96000u,
                _          => null
            },
            HpfEnabled = HpfEnabled,
            HpfFreqHz = HpfFreqHz,
            HpfSlope = HpfSlope,
            StemRebalance = Stems.ToConfig(),
            EqEnabled = EqEnabled,
            EqAntiCramping = EqAntiCramping,
            EqPhaseMode = EqLinearPhase ? EqPhaseMode.Linear : EqPhaseMode.Minimum,
            SoloEqBand = (SoloSelectedBand && SelectedEqBand != null && EqBands.IndexOf(SelectedEqBand) is { } idx && idx >= 0) ? (uint?)idx : null,
            EqBands = EqBands.Select(b => b.ToConfig()).ToList(),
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
            LimiterTargetLufs = UseTargetLufsLock ? LimiterTargetLufs : (double?)null,
            LimiterDriveDb = LimiterDriveDb,
            LimiterReleaseMs = LimiterReleaseMs,
            LimiterLookaheadMs = LimiterLookaheadMs,
            LimiterOversampling = LimiterOversampling,
            LimiterStyle = LimiterStyle,
            LimiterStereoLink = LimiterStereoLink,
            ExportBitDepth = ExportBitDepth,
            DitherMode = DitherMode,
            ExportFormat = ExportFormat,
            CodecSimulation = CodecSimulation,
            CodecDeltaOnly = CodecDeltaOnly,
            MonitorMode = MonitorMode,
            Metadata = md.IsEmpty ? null : md
        };
    }

    private void ApplyParamsToProperties(MasteringParams p)
    {
        _suppressLiveUpdates = true;
        InputTrimDb = p.InputTrimDb;
        DcOffsetRemoval = p.DcOffsetRemoval;
        HpfEnabled = p.HpfEnabled;
        HpfFreqHz = p.HpfFreqHz;
        HpfSlope = p.HpfSlope;
        Stems.LoadFrom(p.StemRebalance);
        EqEnabled = p.EqEnabled;
        EqAntiCramping = p.EqAntiCramping;
        EqLinearPhase = p.EqPhaseMode == EqPhaseMode.Linear;
        // Only the solo flag is restored here, taken from whether SoloEqBand has a value.
        SoloSelectedBand = p.SoloEqBand.HasValue;
        SyncEqBandsCollection(p.EqBands);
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
        UseTargetLufsLock = p.LimiterTargetLufs.HasValue;
        // With no stored target, the lock turns off and the field shows -14 LUFS.
        LimiterTargetLufs = p.LimiterTargetLufs ?? -14.0;
        LimiterDriveDb = p.LimiterDriveDb;
        LimiterReleaseMs = p.LimiterReleaseMs;
        LimiterLookaheadMs = p.LimiterLookaheadMs;
        LimiterOversampling = p.LimiterOversampling;
        LimiterStyle = p.LimiterStyle;
        LimiterStereoLink = p.LimiterStereoLink;
        SelectedSampleRateOption = p.TargetSampleRate.HasValue ? $"{p.TargetSampleRate.Value} Hz" : "Native";
        ExportBitDepth = p.ExportBitDepth;
        DitherMode = p.DitherMode;
        ExportFormat = p.ExportFormat;
        CodecSimulation = p.CodecSimulation;
        CodecDeltaOnly = p.CodecDeltaOnly;
        MonitorMode = p.MonitorMode;
        // Null metadata leaves the current title, artist, album, year and ISRC fields untouched.
        if (p.Metadata != null)
        {
            MetaTitle = p.Metadata.Title;
            MetaArtist = p.Metadata.Artist;
            MetaAlbum = p.Metadata.Album;
            MetaYear = p.Metadata.Year;
            MetaIsrc = p.Metadata.Isrc;
        }
        _suppressLiveUpdates = false;
    }

    private void UpdateQcFromAfterReport()
    {
        uint sampleRate = SelectedSampleRateOption switch
        {
            "44100 Hz" => 44100u,
            "48000 Hz" => 48000u,
            "88200 Hz" => 88200u,
            "96000 Hz" => 96000u,
            _          => Metrology.BeforeReport?.SourceInfo?.SampleRate ?? 48000u
        };
        Metrology.UpdateQcChecks(sampleRate, ExportBitDepth);
    }

    private static string FormatTime(double secs)
    {
        if (double.IsNaN(secs) || double.IsInfinity(secs) || secs < 0) return "00:00";
        var ts = TimeSpan.FromSeconds(secs);
        return $"{(int)ts.TotalMinutes:00}:{ts.Seconds:00}";
    }

    /// <summary>
    /// Null until a single-master export succeeds.
    /// </summary>
    public StudioMaster.Core.Models.ExportReport? LastExportReport => _lastExportReport;

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _meterTimer.Stop();
        _analysisDebounceTimer.Stop();
        _historyDebounceTimer.Stop();
        _engine?.Dispose();
    }
}
