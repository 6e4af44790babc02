/*
 * Handles the change hooks generated for the main window's observable properties. A language
 * switch saves the choice to preferences, regenerates the localized status texts and character
 * profiles, and refreshes the dependent panels. The bypass and reference-listening toggles keep
 * each other consistent before the listen mode is synced to the engine. Every processing-chain
 * setting funnels into OnAnyParamChanged, while export format changes only refresh the QC. The
 * shared _suppressLiveUpdates flag lets bulk edits change properties without pushing presets,
 * status messages or device switches.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Avalonia.Media;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.NativeInterop;
using SystemPath = System.IO.Path;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel
{
    partial void OnSelectedLanguageChanged(Core.Localization.LanguageDescriptor value)
    {
        // A null selection is ignored, and nothing is saved or refreshed unless SetLanguage
        // reports success.
        if (value is null) return;
        if (_localization.SetLanguage(value.Code))
        {
            // Persiste la langue dans les préférences utilisateur
            var prefs = _prefsRepo.Load();
            // Preferences are loaded fresh and only Language is overwritten, so other saved fields
            // keep their stored values.
            prefs.Language = value.Code;
            _prefsRepo.Save(prefs);

            // Regénère les statuts localisés de fichiers audio/référence s'ils sont au défaut
            if (!HasAudio) LoadedFileName = Loc["Status.NoFile"];
            if (!HasReference) ReferenceFileName = Loc["Status.NoRef"];

            // Regénère les profils localisés sans perdre le choix actif
            var curCharId = SelectedCharacter?.Id ?? "balanced";
            // Raised so that clearing the list, refilling it and reassigning the selection do not
            // fire the character handler's status message.
            _suppressLiveUpdates = true;
            Characters.Clear();
            foreach (var c in CharacterProfiles.GetLocalized(value.Code)) Characters.Add(c);
            // Restores the same profile in the new language, or falls back to the first one if the
            // old Id is absent.
            SelectedCharacter = Characters.FirstOrDefault(c => c.Id == curCharId) ?? Characters[0];
            _suppressLiveUpdates = false;

            UpdateSplitVisualHighlights();
            UpdateQcFromAfterReport();
            Ai.RefreshLocalizedText(SelectedCharacter.Name);

            OnnxPackStatusText = Loc.Format("Header.OnnxStatus", Stems.InstalledOnnxPackCount);
            Tour.RefreshCatalog();

            // Re-raised without a value change so bound views re-read these states after the
            // language switch.
            OnPropertyChanged(nameof(IsPlaying));
            OnPropertyChanged(nameof(IsBypassed));
            StatusMessage = Loc.Format("Status.LanguageChanged", value.NativeName);
        }
    }

    partial void OnSelectedAudioDeviceChanged(AudioOutputDevice? value)
    {
        // Skipped while there is no engine, no device, or a bulk update is in progress.
        if (_engine is null || value is null || _suppressLiveUpdates) return;
        try
        {
            // The status shows the name the engine returns, which is not necessarily the requested
            // name.
            var applied = _engine.SetAudioDevice(value.Name);
            StatusMessage = Loc.Format("Status.AudioDeviceChanged", applied);
        }
        catch (Exception ex)
        {
            // A failed switch only reports the exception text; the selection itself stays on the
            // new device.
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// IsConsoleMode is computed from these modes, so its binding is refreshed whenever either one
    /// changes.
    /// </summary>
    partial void OnIsSplitCompareModeChanged(bool value) => OnPropertyChanged(nameof(IsConsoleMode));
    partial void OnIsAlbumBatchModeChanged(bool value) => OnPropertyChanged(nameof(IsConsoleMode));

    partial void OnSelectedPresetChanged(PlatformPreset value)
    {
        if (!_suppressLiveUpdates)
        {
            // Presets applied during a suppressed bulk update do not overwrite the targets.
            ApplyPresetTargets(value);
        }
    }

    partial void OnSelectedGenreChanged(GenreProfile value)
    {
        if (!_suppressLiveUpdates)
        {
            StatusMessage = Loc.Format("Status.GenreSelected", value.Name, value.Description);
        }
    }

    partial void OnSelectedCharacterChanged(CharacterProfile value)
    {
        if (!_suppressLiveUpdates)
        {
            StatusMessage = Loc.Format("Status.CharacterSelected", value.Name, value.Description);
        }
    }

    partial void OnSelectedEqBandChanged(EqBandViewModel? value)
    {
        // Changing the band only alters the audible chain while the selected band is soloed.
        if (SoloSelectedBand) OnAnyParamChanged();
    }

    partial void OnIsBypassedChanged(bool value)
    {
        // Bypass and reference listening are kept from being on together. Clearing the reference
        // re-enters its own handler with false, which also syncs the engine.
        if (value && IsListeningReference)
        {
            IsListeningReference = false;
        }

        SyncListenModeToEngine();
        UpdateSplitVisualHighlights();
    }
    
    partial void OnIsListeningReferenceChanged(bool value)
    {
        // Turning reference listening on with no reference loaded is undone at once. The reset
        // re-enters this handler with false, which does the sync, so this call returns early.
        if (value && !HasReference)
        {
            IsListeningReference = false;
            return;
        }

        if (value && IsBypassed)
        {
            IsBypassed = false;
        }

        SyncListenModeToEngine();
        UpdateSplitVisualHighlights();
    }

    /// <summary>
    /// Loudness matching affects only the listen mode, not the processing parameters.
    /// </summary>
    partial void OnIsLoudnessMatchedChanged(bool value) => SyncListenModeToEngine();

    partial void OnLoopEnabledChanged(bool value) => SyncLoopToEngine();

    /// <summary>
    /// Each chain setting below triggers one live update per property change, with no batching.
    /// </summary>
    partial void OnInputTrimDbChanged(double value) => OnAnyParamChanged();
    partial void OnDcOffsetRemovalChanged(bool value) => OnAnyParamChanged();

    partial void OnHpfEnabledChanged(bool value) => OnAnyParamChanged();
    partial void OnHpfFreqHzChanged(double value) => OnAnyParamChanged();
    partial void OnHpfSlopeChanged(FilterSlope value) => OnAnyParamChanged();

    // EQ
    partial void OnEqEnabledChanged(bool value) => OnAnyParamChanged();
    partial void OnEqAntiCrampingChanged(bool value) => OnAnyParamChanged();
    partial void OnEqLinearPhaseChanged(bool value) => OnAnyParamChanged();
    partial void OnSoloSelectedBandChanged(bool value) => OnAnyParamChanged();

    // Compressor
    partial void OnCompressorEnabledChanged(bool value) => OnAnyParamChanged();
    partial void OnCompThresholdDbChanged(double value) => OnAnyParamChanged();
    partial void OnCompRatioChanged(double value) => OnAnyParamChanged();
    partial void OnCompAttackMsChanged(double value) => OnAnyParamChanged();
    partial void OnCompReleaseMsChanged(double value) => OnAnyParamChanged();
    partial void OnCompKneeDbChanged(double value) => OnAnyParamChanged();
    partial void OnCompSidechainHpfHzChanged(double value) => OnAnyParamChanged();
    partial void OnCompMakeupDbChanged(double value) => OnAnyParamChanged();
    partial void OnCompMixChanged(double value) => OnAnyParamChanged();
    partial void OnCompAutoReleaseChanged(bool value) => OnAnyParamChanged();
    partial void OnCompDetectorRmsChanged(double value) => OnAnyParamChanged();
    partial void OnCompStereoLinkChanged(double value) => OnAnyParamChanged();

    // Stereo
    partial void OnStereoEnabledChanged(bool value) => OnAnyParamChanged();
    partial void OnMonoMakerHzChanged(double value) => OnAnyParamChanged();
    partial void OnStereoWidthChanged(double value) => OnAnyParamChanged();

    // Saturation
    partial void OnSaturationEnabledChanged(bool value) => OnAnyParamChanged();
    partial void OnSaturationModeChanged(SaturationMode value) => OnAnyParamChanged();
    partial void OnSaturationDriveDbChanged(double value) => OnAnyParamChanged();
    partial void OnSaturationMixChanged(double value) => OnAnyParamChanged();

    // Pre-clipper
    partial void OnPreClipperEnabledChanged(bool value) => OnAnyParamChanged();
    partial void OnPreClipperThresholdDbChanged(double value) => OnAnyParamChanged();
    partial void OnPreClipperKneeDbChanged(double value) => OnAnyParamChanged();
    partial void OnPreClipperMixChanged(double value) => OnAnyParamChanged();

    // Limiter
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

    // Export QC
    partial void OnSelectedSampleRateOptionChanged(string value) => UpdateQcFromAfterReport();
    partial void OnExportBitDepthChanged(BitDepth value) => UpdateQcFromAfterReport();

    partial void OnCodecSimulationChanged(CodecSimulationMode value)
    {
        OnPropertyChanged(nameof(IsCodecActive));
        // Delta-only listening needs an active codec, so it is cleared when simulation is off.
        // That reset fires its own handler, which triggers a second parameter update.
        if (value == CodecSimulationMode.Off && CodecDeltaOnly)
        {
            CodecDeltaOnly = false;
        }
        OnAnyParamChanged();
        // Built after the reset, so the delta tag appears only while a codec mode is active and
        // delta-only is still set.
        StatusMessage = value == CodecSimulationMode.Off
            ? "Pré-écoute Codec désactivée (écoute Master lossless)."
            : $"Pré-écoute Codec Streaming active : {value}{(CodecDeltaOnly ? " [DELTA ARTEFACTS]" : "")}.";
    }

    partial void OnCodecDeltaOnlyChanged(bool value) => OnAnyParamChanged();

    partial void OnMonitorModeChanged(MonitorMode value)
    {
        // The chain is always updated; only the status message respects the suppression flag.
        OnAnyParamChanged();
        if (!_suppressLiveUpdates)
        {
            StatusMessage = Loc.Format("Status.MonitorChanged", value.ToString());
        }
    }
}
