/*
 * Drives the main mastering window. Commands load a track, auto-master, reference match and
 * preview analysis on background tasks through the engine, then copy the results back into
 * bindable properties and the EQ band list. Almost every rack edit funnels into OnAnyParamChanged,
 * which pushes BuildParams to the engine for a fresh EQ curve and restarts the history and
 * analysis debounce timers. The shared _suppressLiveUpdates flag lets a method change several
 * properties while that funnel returns early, and one explicit update follows. IsBusy marks long
 * operations and blocks playback toggling and new file loads, while sessions, user presets and
 * exports read the same rack through BuildParams.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.Core.Projects;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    [RelayCommand]
    private async Task RunReferenceMatchAsync()
    {
        if (_engine is null || !HasAudio || !HasReference) return;
        IsBusy = true;
        StatusMessage = Loc.Format("Status.RefMatching", ReferenceFileName, ReferenceMatchAmount);
        try
        {
            // The amount is copied once so the background match and the final status message use
            // the same value even if the slider moves meanwhile.
            var amt = ReferenceMatchAmount;
            // The engine builds on the rack it holds, so it first gets the current one, export
            // settings included, which their own edits do not send.
            _engine.UpdateParams(BuildParams());
            var suggestion = await Task.Run(() => _engine.MatchReference(amt));
            // Order matters: the suggestion is written into the properties first, so BuildParams
            // on the next lines reflects it for the history entry, the engine's EQ curve and the
            // preview analysis.
            ApplyParamsToProperties(suggestion.Params);
            if (_history.RecordState(BuildParams())) NotifyHistoryStateChanged();
            Ai.SetRawAutoMasterNotes(suggestion.Notes);
            EqCurve = _engine.UpdateParams(BuildParams());
            await RunPreviewAnalysisAsync();
            StatusMessage = Loc.Format("Status.RefMatched", amt, ReferenceFileName, suggestion.ReferenceLufs);
        }
        catch (Exception ex) { StatusMessage = Loc.Format("Status.RefMatchError", ex.Message); }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private void ListenOriginal()
    {
        if (_engine is null || !HasAudio) return;
        // Only the bypass flag changes here; if playback is stopped it is started, and starting it
        // syncs the listen mode to the engine.
        IsBypassed = true;
        if (!IsPlaying) TogglePlayPause();
    }

    [RelayCommand]
    private void ListenMaster()
    {
        if (_engine is null || !HasAudio) return;
        // Clearing both reference listening and bypass and then syncing explicitly switches a
        // running playback to the mastered signal; a stopped one is started afterwards.
        IsListeningReference = false;
        IsBypassed = false;
        SyncListenModeToEngine();
        if (!IsPlaying) TogglePlayPause();
    }

    [RelayCommand]
    private void TogglePlayPause()
    {
        // Refused while a long operation holds IsBusy, so playback cannot start during loads,
        // auto-master or export.
        if (_engine is null || !HasAudio || IsBusy) return;

        try
        {
            if (IsPlaying)
            {
                _engine.Pause();
                IsPlaying = false;
            }
            else
            {
                // The listen mode and loop are pushed to the engine before Play so it starts with
                // the state shown in the window, including changes made while paused.
                SyncListenModeToEngine();
                SyncLoopToEngine();
                _engine.Play();
                IsPlaying = true;
                UpdateMeterTimerCadence();
            }
        }
        catch (Exception ex)
        {
            StatusMessage = Loc.Format("Status.AudioPlayError", ex.Message);
            // Any engine failure leaves the view model paused, with the error in the status line.
            IsPlaying = false;
        }
    }

    [RelayCommand]
    private void StopPlayback()
    {
        // Unlike the other transport commands this also runs without an engine or audio, and it
        // still resets the position and clock text to zero.
        _engine?.Stop();
        IsPlaying = false;
        PositionRatio = 0;
        TimeDisplay = "00:00 / " + FormatTime(DurationSecs);
    }

    [RelayCommand]
    private void ResetRack()
    {
        // Solo is turned off before the rack is replaced with the selected platform preset's base
        // parameters; OnAnyParamChanged then pushes them to the engine and schedules a history
        // entry like any edit.
        SoloSelectedBand = false;
        ApplyParamsToProperties(SelectedPreset.CreateBaseParams());
        Ai.SetRawAutoMasterNotes(Array.Empty<string>());
        OnAnyParamChanged();
        StatusMessage = Loc["Status.RackReset"];
    }

    [RelayCommand]
    private void AddEqBand()
    {
        // New bands start at 1 kHz with flat gain; AddEqBandAt applies the band limit and
        // defaults.
        AddEqBandAt(1000.0, 0.0);
    }

    [RelayCommand]
    private void RemoveSelectedEqBand()
    {
        // At least one band always remains, and nothing happens without a selection.
        if (EqBands.Count <= 1 || SelectedEqBand is null) return;
        var idx = EqBands.IndexOf(SelectedEqBand);
        if (idx < 0) return;
        SoloSelectedBand = false;
        EqBands.RemoveAt(idx);
        // Reindexing renumbers the remaining bands from 1 and relabels them by position.
        ReindexEqBands();
        // Selection moves to the previous band: removing index 3 selects index 2, and removing
        // index 0 selects the new first band. The clamp range stays valid because the list still
        // holds at least one band.
        SelectedEqBand = EqBands[Math.Clamp(idx - 1, 0, EqBands.Count - 1)];
        OnAnyParamChanged();
    }

    public void SelectEqBandByIndex(int index)
    {
        // Out-of-range indices are ignored and leave the selection unchanged.
        if (index >= 0 && index < EqBands.Count)
            SelectedEqBand = EqBands[index];
    }

    public void MoveEqBand(int index, double freqHz, double gainDb)
    {
        if (index < 0 || index >= EqBands.Count) return;
        var band = EqBands[index];
        // Suppression makes change handling return early while frequency and gain are set, so a
        // drag produces the single OnAnyParamChanged below instead of one per property.
        _suppressLiveUpdates = true;
        try
        {
            SelectedEqBand = band;
            // Frequency is held to 20 Hz to 20 kHz and gain to ±12 dB, the same limits AddEqBandAt
            // uses.
            band.FreqHz = Math.Clamp(freqHz, 20, 20000);
            // Lowpass, highpass and notch bands keep their gain; only their frequency moves.
            if (band.FilterType is not (EqFilterType.LowPass or EqFilterType.HighPass or EqFilterType.Notch))
                band.GainDb = Math.Clamp(gainDb, -12, 12);
        }
        finally { _suppressLiveUpdates = false; }
        OnAnyParamChanged();
    }

    public void AdjustEqBandQ(int index, double deltaQ)
    {
        if (index < 0 || index >= EqBands.Count) return;
        var band = EqBands[index];
        SelectedEqBand = band;
        // Q is clamped to 0.25..24 and rounded to two decimals: 1.4 plus 0.137 gives 1.54, and
        // 23.9 plus 0.5 stops at 24.
        band.Q = Math.Round(Math.Clamp(band.Q + deltaQ, 0.25, 24), 2);
    }

    public void AddEqBandAt(double freqHz, double gainDb)
    {
        // Adding stops silently at twelve bands.
        if (EqBands.Count >= 12) return;
        // A new band is an enabled stereo high shelf with a 12 dB slope and Q 1.4. Frequency is
        // rounded to whole hertz and gain to 0.1 dB before clamping, so 25000 Hz becomes 20000 and
        // -13.47 dB becomes -12.
        var config = new EqBandConfig
        {
            Enabled = true,
            FilterType = EqFilterType.HighShelf,
            ChannelMode = ChannelMode.Stereo,
            Slope = FilterSlope.Db12,
            FreqHz = Math.Clamp(Math.Round(freqHz), 20, 20000),
            GainDb = Math.Clamp(Math.Round(gainDb, 1), -12, 12),
            Q = 1.4
        };
        // Indices are one-based, so with four bands the new one is 5 and labelled B5 Custom; a
        // later ReindexEqBands gives it a default name if DefaultBandNames has one for that
        // position.
        var index = EqBands.Count + 1;
        var vm = new EqBandViewModel(index, $"B{index} Custom", config, OnAnyParamChanged);
        EqBands.Add(vm);
        SelectedEqBand = vm;
        OnAnyParamChanged();
    }

    /// <summary>
    /// Bands within DefaultBandNames take the default name for their position and later ones get
    /// B{n} Custom, so after band 2 of 8 is removed the old third band becomes index 2 with the
    /// second default name.
    /// </summary>
    private void ReindexEqBands()
    {
        for (var i = 0; i < EqBands.Count; i++)
        {
            EqBands[i].Index = i + 1;
            EqBands[i].Label = i < DefaultBandNames.Length ? DefaultBandNames[i] : $"B{i + 1} Custom";
        }
    }

    private void SyncEqBandsCollection(List<EqBandConfig> configs)
    {
        // The selection is remembered by position; a selection missing from the list yields -1,
        // which the clamp below turns into the first band.
        var previousIndex = SelectedEqBand is not null ? EqBands.IndexOf(SelectedEqBand) : 0;
        // With an unchanged band count the existing band view models are refilled in place, so the
        // selected object and its bindings stay as they are.
        if (EqBands.Count == configs.Count)
        {
            for (var i = 0; i < configs.Count; i++)
                EqBands[i].LoadFrom(configs[i]);
            return;
        }

        // A different count rebuilds the list with default labels and restores the previous
        // position where possible: position 5 with three new bands selects the third.
        EqBands.Clear();
        for (var i = 0; i < configs.Count; i++)
        {
            var label = i < DefaultBandNames.Length ? DefaultBandNames[i] : $"B{i + 1} Custom";
            EqBands.Add(new EqBandViewModel(i + 1, label, configs[i], OnAnyParamChanged));
        }

        // The guard matters because with zero configs the range would be 0 to -1, which Math.Clamp
        // rejects; the selection is left alone instead.
        if (EqBands.Count > 0)
            SelectedEqBand = EqBands[Math.Clamp(previousIndex, 0, EqBands.Count - 1)];
    }

    private void OnAnyParamChanged()
    {
        // The parameterless form is the callback handed to band view models, and it always records
        // history.
        OnAnyParamChanged(recordHistory: true);
    }

    private void OnAnyParamChanged(bool recordHistory)
    {
        // Returns early while a method holds _suppressLiveUpdates or before an engine exists, so
        // batched changes reach the engine only through the call that follows the batch.
        if (_suppressLiveUpdates || _engine is null) return;
        try
        {
            // Every edit updates the engine at once and gets back the new EQ curve for display;
            // only history and analysis are deferred.
            EqCurve = _engine.UpdateParams(BuildParams());
            if (recordHistory)
            {
                // Stopping and restarting each timer pushes its tick back, so a burst of slider
                // moves yields one history entry and one preview analysis after the edits pause.
                _historyDebounceTimer.Stop();
                _historyDebounceTimer.Start();
                OnPropertyChanged(nameof(CanUndo));
            }
            // Preview analysis is scheduled only while a track is loaded.
            if (HasAudio)
            {
                _analysisDebounceTimer.Stop();
                _analysisDebounceTimer.Start();
            }
        }
        catch (Exception ex) { StatusMessage = Loc.Format("Status.DspError", ex.Message); }
    }

    private void RefreshEqCurveOnly()
    {
        // Updates only the curve, with no history entry and no analysis scheduling; session
        // loading uses it after the audio load has already run the preview.
        if (_engine is null) return;

        EqCurve = _engine.UpdateParams(BuildParams());
    }

    private void ApplyPresetTargets(PlatformPreset preset)
    {
        _suppressLiveUpdates = true;
        try
        {
            // The target lock is turned on, and the limiter, sample rate, bit depth, dither and
            // format come from the platform preset. A preset with no recommended rate gives
            // Native; otherwise 48000 becomes 48000 Hz.
            UseTargetLufsLock = true;
            LimiterTargetLufs = preset.TargetLufs;
            LimiterCeilingDbtp = preset.MaxTruePeakDbtp;
            SelectedSampleRateOption = preset.RecommendedSampleRate is null ? "Native" : $"{preset.RecommendedSampleRate} Hz";
            ExportBitDepth = preset.RecommendedBitDepth;
            DitherMode = preset.RecommendedDither;
            ExportFormat = preset.RecommendedFormat;
            // Release is 55 ms for targets of -11 LUFS and louder and 85 ms for quieter ones, so
            // -9 gives 55 and -14 gives 85.
            LimiterReleaseMs = preset.TargetLufs >= -11 ? 55 : 85;
        }
        finally { _suppressLiveUpdates = false; }

        StatusMessage = Loc.Format("Status.PresetAppliedDetail", preset.Name, preset.TargetLufs, preset.MaxTruePeakDbtp);
        // One update after the block sends the whole preset change to the engine and history
        // together.
        OnAnyParamChanged();
    }

    public void SelectGenreById(string genreId)
    {
        // Matching is case-insensitive, and an unknown ID selects the first genre.
        SelectedGenre = Genres.FirstOrDefault(g => string.Equals(g.Id, genreId, StringComparison.OrdinalIgnoreCase)) ?? Genres[0];
    }

    public async Task LoadAudioFileAsync(string path)
    {
        // A load is refused while another operation is busy, which also stops two loads from
        // overlapping.
        if (_engine is null || IsBusy || string.IsNullOrWhiteSpace(path)) return;
        IsBusy = true;
        StatusMessage = Loc.Format("Status.LoadingFile", Path.GetFileName(path));

        try
        {
            var report = await Task.Run(() => _engine.LoadFile(path));
            _loadedFilePath = path;
            HasAudio = true;
            LoadedFileName = Path.GetFileName(path);
            Sessions.RecordRecentFile(path);
            var fileBaseName = Path.GetFileNameWithoutExtension(path);
            // The title is replaced only when it is empty or still equals the last auto-filled
            // file name, so a title the user typed survives loading another file.
            if (string.IsNullOrWhiteSpace(MetaTitle) ||
                string.Equals(MetaTitle, _autoPopulatedMetaTitle, StringComparison.Ordinal))
            {
                MetaTitle = fileBaseName;
                _autoPopulatedMetaTitle = fileBaseName;
            }

            DurationSecs = report.SourceInfo?.DurationSecs ?? 0;
            // The badge shows format, rate, bit depth and channels, with Lossy when the source
            // reports no bit depth, and falls back to STEREO without source info.
            SourceSpecBadge = report.SourceInfo is { } src
                ? $"{src.Format} • {src.SampleRate} Hz • {(src.BitDepth is not null ? $"{src.BitDepth}-bit" : "Lossy")} • {src.Channels}ch"
                : "STEREO";
            Ai.SetBeforeReport(report);

            WaveformPeaks = report.WaveformPeaks;
            SpectrumFreqs = report.SpectrumFreqsHz;
            BeforeSpectrumDb = report.SpectrumDb;
            IsPlaying = false;
            // Loop and position reset for the new track. DurationSecs is already set above, which
            // SyncLoopToEngine needs because it does nothing while the duration is zero.
            LoopEnabled = false;
            LoopStartRatio = 0;
            LoopEndRatio = 1;
            SyncLoopToEngine();
            PositionRatio = 0;
            _lastTimePosSec = 0;
            _lastTimeDurSec = (int)Math.Floor(DurationSecs);
            TimeDisplay = "00:00 / " + FormatTime(DurationSecs);

            // A chorus counts only for tracks longer than 1 s with a detected span over 0.5 s. For
            // a 200 s track with a chorus from 60 s to 90 s the ratios are 0.3 and 0.45, and the
            // end is kept at least 0.02 after the start.
            if (DurationSecs > 1 && report.ChorusEndSecs > report.ChorusStartSecs + 0.5)
            {
                ChorusStartRatio = Math.Clamp(report.ChorusStartSecs / DurationSecs, 0, 0.98);
                ChorusEndRatio = Math.Clamp(report.ChorusEndSecs / DurationSecs, ChorusStartRatio + 0.02, 1);
                HasDetectedChorus = true;
            }
            else
            {
                ChorusStartRatio = 0;
                ChorusEndRatio = 0;
                HasDetectedChorus = false;
            }

            // Before metrics and the AI mix analysis come from the loaded file, then the preview
            // analysis runs with the current rack.
            Metrology.UpdateBeforeMetrics(report);
            await RefreshAiMixAnalysisAsync();
            await RunPreviewAnalysisAsync();
            StatusMessage = Loc.Format("Status.FileReady", LoadedFileName, report.IntegratedLufs, report.TruePeakDbtp, SelectedGenre.Name);
        }
        catch (Exception ex) { StatusMessage = Loc.Format("Status.LoadFailed", ex.Message); }
        finally { IsBusy = false; }
    }

    private async Task RefreshAiMixAnalysisAsync()
    {
        if (_engine is null || !HasAudio) return;
        try
        {
            var analysis = await Task.Run(_engine.AnalyzeAiMix);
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
        if (_engine is null || !HasAudio) return;
        // The analysis is fetched lazily when none is stored; if it still fails, the command stops
        // without changing the genre.
        if (Ai.LastAiAnalysis is null)
            await RefreshAiMixAnalysisAsync();
        if (Ai.LastAiAnalysis is null) return;

        // A detected ID missing from the list falls back to the first genre.
        var matched = Genres.FirstOrDefault(g =>
            string.Equals(g.Id, Ai.LastAiAnalysis.DetectedGenreId, StringComparison.OrdinalIgnoreCase)) ?? Genres[0];
        // The genre switches with live updates suppressed because RunAutoMasterAsync rebuilds the
        // whole rack right after.
        _suppressLiveUpdates = true;
        try { SelectedGenre = matched; }
        finally { _suppressLiveUpdates = false; }

        await RunAutoMasterAsync();
        // A failed auto-master pass keeps its error status.
        if (StatusMessage.StartsWith(Loc.Format("Status.AutoMasterError", string.Empty), StringComparison.Ordinal)) return;
        StatusMessage = Loc.Format("Status.AiApplied", matched.Name, Ai.LastAiAnalysis.Confidence);
    }

    [RelayCommand]
    private async Task RunAutoMasterAsync()
    {
        if (_engine is null || !HasAudio) return;
        IsBusy = true;
        StatusMessage = Loc.Format("Status.AutoMasterRunning", SelectedGenre.Name, SelectedCharacter.Name, SelectedPreset.Name);

        try
        {
            // Selections are copied to locals so the background passes use the values from the
            // moment the command started.
            var presetId = SelectedPreset.Id;
            var genreId = SelectedGenre.Id;
            var characterId = SelectedCharacter.Id;
            var intensity = AutoMasterIntensity;
            // As for the reference match, the engine first gets the current rack.
            _engine.UpdateParams(BuildParams());
            var suggestion = await Task.Run(() => _engine.AutoMaster(presetId, genreId, characterId, intensity));

            // The primary suggestion is applied and recorded before the variation passes, so a
            // failure there still leaves it in place.
            ApplyParamsToProperties(suggestion.Params);
            if (_history.RecordState(BuildParams())) NotifyHistoryStateChanged();
            Ai.SetAutoMasterSuggestion(
                suggestion,
                SelectedGenre.Name,
                SelectedCharacter.Name,
                SelectedPreset.Name,
                intensity,
                genreId,
                presetId);

            var currentP = BuildParams();
            // Up to two variation characters are taken from VariationCharacterIds, skipping the
            // active one: if the list holds three IDs and the current character is the second, the
            // first and third are used.
            var altIds = VariationCharacterIds
                .Where(id => !string.Equals(id, characterId, StringComparison.OrdinalIgnoreCase))
                .Take(2)
                .ToArray();
            MasteringParams? alt1 = null;
            MasteringParams? alt2 = null;
            // Each variation reruns AutoMaster with the same preset, genre and intensity but
            // another character; a pass that is skipped or fails leaves its slot argument null.
            try
            {
                if (altIds.Length > 0)
                    alt1 = (await Task.Run(() => _engine.AutoMaster(presetId, genreId, altIds[0], intensity))).Params;
                if (altIds.Length > 1)
                    alt2 = (await Task.Run(() => _engine.AutoMaster(presetId, genreId, altIds[1], intensity))).Params;
            }
            catch
            {
                // Variation sub-pass failure shouldn't break the main master; the primary result is kept.
            }
            // currentP is taken before the variations and is the primary rack that the history
            // slots and the engine receive.
            _history.ApplyVariationsToSlots(currentP, alt1, alt2);
            NotifyHistoryStateChanged();

            // The engine gets the primary rack again after the variation passes, before the
            // preview analysis runs on it.
            EqCurve = _engine.UpdateParams(currentP);
            await RunPreviewAnalysisAsync();
            StatusMessage = Loc.Format("Status.AutoMaster3Applied", SelectedGenre.Name + " • " + SelectedCharacter.ShortTag, suggestion.AppliedDriveDb);
        }
        catch (Exception ex) { StatusMessage = Loc.Format("Status.AutoMasterError", ex.Message); }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task RunPreviewAnalysisAsync()
    {
        if (_engine is null || !HasAudio) return;
        // Each call takes a new version before waiting on the gate, so when requests overlap only
        // the newest does any work.
        var myVersion = Interlocked.Increment(ref _previewVersion);
        // The gate lets one analysis run at a time and is released in finally on every path,
        // including the early returns.
        await _previewGate.WaitAsync();
        try
        {
            // Example: calls 1, 2 and 3 arrive quickly. Call 1 holds the gate and its result is
            // dropped at the second check because the version is now 3; call 2 then gets the gate,
            // sees the mismatch and returns; call 3 runs and applies its result.
            if (myVersion != Volatile.Read(ref _previewVersion) || _disposed) return;
            var p = BuildParams();
            var result = await Task.Run(() => _engine.PreviewAnalyze(p));
            // Checked again after the await because newer edits or disposal can happen while the
            // engine is analysing.
            if (myVersion != Volatile.Read(ref _previewVersion) || _disposed) return;
            AfterSpectrumDb = result.After.SpectrumDb;
            AfterWaveformPeaks = result.After.WaveformPeaks;
            // With the target lock on, the drive the engine applied to reach the target loudness
            // is shown, rounded to 0.1 dB; suppression stops this write from starting another
            // update and analysis.
            if (UseTargetLufsLock)
            {
                _suppressLiveUpdates = true;
                try { LimiterDriveDb = Math.Round(result.AppliedLimiterDriveDb, 1); }
                finally { _suppressLiveUpdates = false; }
            }
            Metrology.UpdateAfterMetrics(result.After, result.LoudnessMatchDeltaDb);
            UpdateQcFromAfterReport();
        }
        catch (Exception ex) { StatusMessage = Loc.Format("Status.PreviewError", ex.Message); }
        finally { _previewGate.Release(); }
    }

    public bool TryCheckProFeature(Core.Licensing.ProFeature feature)
    {
        return Licensing.TryCheckProFeature(feature);
    }

    public Task SaveSessionProjectAsync(string filePath)
    {
        // Without the session feature the call returns without saving and without a status change.
        if (!TryCheckProFeature(Core.Licensing.ProFeature.UnlimitedSessionSave))
            return Task.CompletedTask;

        // The work is synchronous and the method always returns a completed task; failures show
        // only in the status line.
        try
        {
            var p = BuildParams();
            // Solo is cleared on the parameters being saved so a session does not reopen with a
            // band soloed.
            p.SoloEqBand = null;
            var doc = new SessionProjectDocument
            {
                SessionName = Path.GetFileNameWithoutExtension(filePath),
                AudioFilePath = _loadedFilePath,
                PresetId = SelectedPreset.Id,
                GenreId = SelectedGenre.Id,
                CharacterId = SelectedCharacter.Id,
                AutoMasterIntensity = AutoMasterIntensity,
                AutoMasterNotes = Ai.AutoMasterNotes.ToList(),
                Params = p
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
    /// Resolves a Character by ID against the current <see cref="Characters"/> collection,
    /// falling back to its first entry, or to <see cref="CharacterProfiles.GetById"/> when it is empty.
    /// </summary>
    private CharacterProfile ResolveLocalizedCharacter(string characterId)
    {
        if (!string.IsNullOrWhiteSpace(characterId))
        {
            var fromLocalized = Characters.FirstOrDefault(c => string.Equals(c.Id, characterId, StringComparison.OrdinalIgnoreCase));
            if (fromLocalized is not null) return fromLocalized;
        }

        // An empty or whitespace ID goes straight to the fallback.
        return Characters.Count > 0 ? Characters[0] : CharacterProfiles.GetById(characterId);
    }

    public async Task LoadSessionProjectAsync(string filePath)
    {
        if (IsBusy) return;
        try
        {
            var doc = Sessions.LoadSessionDocument(filePath);
            // Selections change with updates suppressed; the rack parameters applied next set the
            // actual band and processor values.
            _suppressLiveUpdates = true;
            try
            {
                // Unknown preset or genre IDs fall back to the first list entry, and the stored
                // intensity is clamped to 0..1, so 1.3 loads as 1.
                SelectedPreset = Presets.FirstOrDefault(p => string.Equals(p.Id, doc.PresetId, StringComparison.OrdinalIgnoreCase)) ?? Presets[0];
                SelectedGenre = Genres.FirstOrDefault(g => string.Equals(g.Id, doc.GenreId, StringComparison.OrdinalIgnoreCase)) ?? Genres[0];
                SelectedCharacter = ResolveLocalizedCharacter(doc.CharacterId);
                AutoMasterIntensity = Math.Clamp(doc.AutoMasterIntensity, 0, 1);
            }
            finally { _suppressLiveUpdates = false; }

            ApplyParamsToProperties(doc.Params, applyMetadata: true);
            Ai.SetRawAutoMasterNotes(doc.AutoMasterNotes);
            // When the audio file exists it is loaded, which runs its own preview; then only the
            // curve is refreshed, and the state is recorded once directly instead of through the
            // debounce.
            if (!string.IsNullOrWhiteSpace(doc.AudioFilePath) && File.Exists(doc.AudioFilePath))
            {
                await LoadAudioFileAsync(doc.AudioFilePath);
                RefreshEqCurveOnly();
                if (_history.RecordState(BuildParams())) NotifyHistoryStateChanged();
            }
            else
            {
                // Without the audio file the rack still reaches the engine and history through the
                // usual debounced path.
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
        var p = BuildParams();
        // The preset is named from the genre and character short tags and stores the platform,
        // genre and character IDs with the current rack.
        var preset = Sessions.SavePreset(
            SelectedGenre.ShortTag + " • " + SelectedCharacter.ShortTag,
            SelectedPreset.Id,
            SelectedGenre.Id,
            SelectedCharacter.Id,
            p);
        StatusMessage = Loc.Format("Status.PresetSaved", preset.Name);
    }

    [RelayCommand]
    private void ApplySelectedUserPreset()
    {
        var selected = Sessions.SelectedUserPreset;
        if (selected is null) return;

        // IDs resolve as in a session load, falling back to first entries; the stored rack is then
        // applied and sent in one update.
        _suppressLiveUpdates = true;
        try
        {
            SelectedPreset = Presets.FirstOrDefault(p => string.Equals(p.Id, selected.PresetId, StringComparison.OrdinalIgnoreCase)) ?? Presets[0];
            SelectedGenre = Genres.FirstOrDefault(g => string.Equals(g.Id, selected.GenreId, StringComparison.OrdinalIgnoreCase)) ?? Genres[0];
            SelectedCharacter = ResolveLocalizedCharacter(selected.CharacterId);
        }
        finally { _suppressLiveUpdates = false; }

        ApplyParamsToProperties(selected.Params);
        OnAnyParamChanged();
        StatusMessage = Loc.Format("Status.PresetApplied", selected.Name);
    }

    [RelayCommand]
    private void DeleteSelectedUserPreset()
    {
        var deleted = Sessions.DeleteSelectedPreset();
        // A status message appears only when something was deleted.
        if (deleted is not null)
            StatusMessage = Loc.Format("Status.PresetDeleted", deleted);
    }

    private async Task RestoreConsoleEngineAfterBatchAsync()
    {
        // Nothing is restored when no file is loaded or it no longer exists.
        if (_engine is null || string.IsNullOrWhiteSpace(_loadedFilePath) || !File.Exists(_loadedFilePath))
            return;

        var path = _loadedFilePath;
        // The rack is built on the UI thread before the background reload and reapplied to the
        // engine once the file is loaded again.
        var rack = BuildParams();
        await Task.Run(() =>
        {
            _engine.LoadFile(path);
            _engine.UpdateParams(rack);
        });
        // Listen mode and loop are pushed again once the engine holds the file and the rack.
        SyncListenModeToEngine();
        SyncLoopToEngine();
    }

    public async Task ExportSingleMasterAsync(string outputPath)
    {
        if (_exportService is null || !HasAudio || string.IsNullOrWhiteSpace(outputPath)) return;

        if (!TryCheckProFeature(Core.Licensing.ProFeature.LosslessMasterExport))
            return;

        IsBusy = true;
        StatusMessage = Loc.Format("Status.ExportingSingle", Path.GetFileName(outputPath));
        try
        {
            var p = BuildParams();
            var ext = Path.GetExtension(outputPath);
            // The extension decides the format when it is .flac or .wav in any case, so song.FLAC
            // exports as FLAC even if the rack says WAV; other extensions keep the rack's format.
            if (string.Equals(ext, ".flac", StringComparison.OrdinalIgnoreCase))
                p.ExportFormat = ExportFormat.Flac;
            else if (string.Equals(ext, ".wav", StringComparison.OrdinalIgnoreCase))
                p.ExportFormat = ExportFormat.Wav;

            // The options carry the QC report and promo MP3 choices and whether ffmpeg is
            // available.
            var result = await _exportService.ExportSingleAsync(
                p,
                outputPath,
                new Core.Export.SingleExportOptions(
                    AlsoExportQcReport,
                    AlsoExportPromoMp3,
                    IsFfmpegAvailable));

            _lastExportReport = result.Report;
            // The metrics and QC panel switch to the exported file's report.
            Metrology.UpdateAfterMetrics(result.Report.After);
            UpdateQcFromAfterReport();

            // Extra files are listed after a plus sign, comma-separated; with none the suffix is
            // empty.
            var extras = result.Extras.Count > 0 ? " + " + string.Join(", ", result.Extras) : string.Empty;
            StatusMessage = Loc.Format(
                "Status.ExportSingleSuccess",
                result.Report.After.IntegratedLufs,
                result.Report.After.TruePeakDbtp,
                extras);
        }
        catch (Exception ex) { StatusMessage = Loc.Format("Status.ExportFailed", ex.Message); }
        finally { IsBusy = false; }
    }

    public async Task ExportDistributionPackAsync(string folderPath)
    {
        if (_exportService is null || !HasAudio || string.IsNullOrWhiteSpace(folderPath)) return;

        if (!TryCheckProFeature(Core.Licensing.ProFeature.DistributionPackExport))
            return;

        IsBusy = true;
        StatusMessage = Loc["Status.ExportingPack"];
        try
        {
            // Pack files are named from the loaded file name without its extension, and QC reports
            // are always included.
            var baseName = Path.GetFileNameWithoutExtension(LoadedFileName);
            var result = await _exportService.ExportDistributionPackAsync(BuildParams(), baseName, folderPath, includeQcReports: true);
            StatusMessage = Loc.Format("Status.ExportPackSuccess", result.OutputFolder, result.ExportedCount);
        }
        catch (Exception ex) { StatusMessage = Loc.Format("Status.ExportFailed", ex.Message); }
        finally { IsBusy = false; }
    }

    public void SeekRatio(double ratio)
    {
        if (_engine is null || !HasAudio || DurationSecs <= 0) return;
        // The ratio is clamped before conversion: 0.25 of a 200 s track seeks to 50 s, and 1.2
        // seeks to the end.
        var sec = Math.Clamp(ratio, 0, 1) * DurationSecs;
        _engine.Seek(sec);
        PositionRatio = Math.Clamp(ratio, 0, 1);
        TimeDisplay = FormatTime(sec) + " / " + FormatTime(DurationSecs);
    }

    public void SetLoopRange(double startRatio, double endRatio)
    {
        // The loop always covers at least 2% of the track, so start 0.99 with end 0.5 becomes 0.98
        // to 1.0; capping the start at 0.98 keeps the end clamp's range valid.
        LoopStartRatio = Math.Clamp(startRatio, 0, 0.98);
        LoopEndRatio = Math.Clamp(endRatio, LoopStartRatio + 0.02, 1);
        LoopEnabled = true;
        SyncLoopToEngine();
    }

    private void SyncLoopToEngine()
    {
        if (_engine is null || DurationSecs <= 0) return;
        // Ratios become seconds only here, so the engine's loop follows the current duration: 0.3
        // to 0.45 on a 200 s track is 60 s to 90 s.
        _engine.SetLoop(LoopEnabled, LoopStartRatio * DurationSecs, LoopEndRatio * DurationSecs);
    }
}
