/*
 * Reacts to edits of source-generated observable properties through their partial On...Changed
 * hooks, and turns them into engine calls, status messages or re-processing. The shared flag
 * _suppressLiveUpdates lets the language handler rebuild the preset, genre and character lists and
 * re-select items without running the usual per-selection reactions. Every processing parameter
 * goes through the single path OnAnyParamChanged. Bypass and reference listening exclude each
 * other, and each change to either one is pushed to the engine with SyncListenModeToEngine.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Models;
using StudioMaster.Core.Projects;
using StudioMaster.Core.Sessions;
using StudioMaster.App.Services;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Ai;
using StudioMaster.Core.Presets;
using Avalonia.Threading;

namespace StudioMaster.App.ViewModels
{
    public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// A null selection is ignored. All later work runs only when SetLanguage reports success,
        /// so a language that fails to switch is neither saved nor applied to the lists.
        /// </summary>
        partial void OnSelectedLanguageChanged(LanguageDescriptor value)
        {
            if (value == null) return;
            if (_localization.SetLanguage(value.Code))
            {
                // The stored preferences are loaded, changed and saved again, so other stored
                // preferences keep their values.
                var prefs = _prefsRepo.Load();
                prefs.Language = value.Code;
                _prefsRepo.Save(prefs);

                // Only the placeholder captions are translated; a real loaded file name is left as
                // it is.
                if (!HasAudio) LoadedFileName = Loc["Status.NoFile"];
                if (!HasReference) ReferenceFileName = Loc["Status.NoRef"];

                // The current ids are read before the lists are cleared so the same entries can be
                // found again in the translated lists. When nothing is selected, the listed
                // default ids are used instead.
                var curPresetId = SelectedPreset?.Id ?? "spotify_standard";
                var curGenreId = SelectedGenre?.Id ?? "rock_grunge";
                var curCharId = SelectedCharacter?.Id ?? "balanced";

                // While the flag is set, the re-selections below do not re-apply preset targets or
                // overwrite the status message. The finally block clears the flag even if
                // rebuilding throws.
                _suppressLiveUpdates = true;
                try
                {
                    Presets.Clear();
                    foreach (var p in PlatformPresets.GetLocalized(value.Code)) Presets.Add(p);
                    // If the old id is missing from the new list, the first entry is selected
                    // instead.
                    SelectedPreset = Presets.FirstOrDefault(p => p.Id == curPresetId) ?? Presets[0];

                    Genres.Clear();
                    foreach (var g in GenreProfiles.GetLocalized(value.Code)) Genres.Add(g);
                    SelectedGenre = Genres.FirstOrDefault(g => g.Id == curGenreId) ?? Genres[0];

                    Characters.Clear();
                    foreach (var c in CharacterProfiles.GetLocalized(value.Code)) Characters.Add(c);
                    SelectedCharacter = Characters.FirstOrDefault(c => c.Id == curCharId) ?? Characters[0];
                }
                finally { _suppressLiveUpdates = false; }

                // These refreshes run after the lists are rebuilt, so they format text in the new
                // language.
                UpdateSplitVisualHighlights();
                Metrology.RefreshFormattedMetrics();
                foreach (var b in EqBands) b.RefreshDisplayFormatting();
                UpdateQcFromAfterReport();
                Licensing.RefreshLocalization();

                Stems.RefreshHardwareLocalization(value.Code);
                // The character name comes from the newly selected, translated entry.
                Ai.RefreshLocalizedText(SelectedCharacter.Name);
                WhatsNew.RefreshLocalization(value.Code);

                OnnxPackStatusText = Loc.Format("Header.OnnxStatus", Stems.InstalledOnnxPackCount);
                Tour.RefreshCatalog();

                // The values are unchanged; the notifications only make bindings read these
                // properties again.
                OnPropertyChanged(nameof(IsPlaying));
                OnPropertyChanged(nameof(IsBypassed));
                StatusMessage = Loc.Format("Status.LanguageChanged", value.NativeName);
            }
        }

        partial void OnSelectedAudioDeviceChanged(AudioOutputDevice value)
        {
            // The device is not switched when there is no engine, when the selection is null, or
            // while the lists are being rebuilt.
            if (_engine == null || value == null || _suppressLiveUpdates) return;
            try
            {
                // The status shows the name the engine returns, which can differ from the
                // requested one. An exception from the switch becomes the status message instead
                // of spreading to the UI.
                var actual = _engine.SetAudioDevice(value.Name);
                StatusMessage = Loc.Format("Status.AudioDeviceChanged", actual);
            }
            catch (Exception ex) { StatusMessage = ex.Message; }
        }

        /// <summary>
        /// IsConsoleMode depends on this flag and on album batch mode, so a change to either one
        /// raises its notification.
        /// </summary>
        partial void OnIsSplitCompareModeChanged(bool value)
        {
            OnPropertyChanged(nameof(IsConsoleMode));
        }

        partial void OnIsAlbumBatchModeChanged(bool value)
        {
            OnPropertyChanged(nameof(IsConsoleMode));
        }

        partial void OnSelectedPresetChanged(PlatformPreset value)
        {
            // During a language rebuild the same preset is selected again without applying its
            // targets a second time.
            if (!_suppressLiveUpdates) ApplyPresetTargets(value);
        }

        partial void OnSelectedGenreChanged(GenreProfile value)
        {
            if (!_suppressLiveUpdates)
                StatusMessage = Loc.Format("Status.GenreSelected", value.Name, value.Description);
        }

        partial void OnSelectedCharacterChanged(CharacterProfile value)
        {
            if (!_suppressLiveUpdates)
                StatusMessage = Loc.Format("Status.CharacterSelected", value.Name, value.Description);
        }

        /// <summary>
        /// A null band is ignored. Only while solo is on does the chosen band affect the sound, so
        /// only then is processing re-run.
        /// </summary>
        partial void OnSelectedEqBandChanged(EqBandViewModel value)
        {
            if (value == null) return;
            if (SoloSelectedBand) OnAnyParamChanged();
        }

        partial void OnIsBypassedChanged(bool value)
        {
            // Switching reference off here runs its own handler with false, which syncs the
            // engine. This handler then syncs again with both states final.
            if (value && IsListeningReference) IsListeningReference = false;
            SyncListenModeToEngine();
            UpdateSplitVisualHighlights();
        }

        partial void OnIsListeningReferenceChanged(bool value)
        {
            // Reference listening is refused when no reference is loaded. Setting the flag back to
            // false runs this handler again with false, and that call syncs the engine and
            // highlights.
            if (value && !HasReference) { IsListeningReference = false; return; }
            // Turning bypass off here runs its handler with false, which only syncs and does not
            // touch reference.
            if (value && IsBypassed) IsBypassed = false;
            SyncListenModeToEngine();
            UpdateSplitVisualHighlights();
        }

        /// <summary>
        /// Loudness matching only changes what is heard, so it goes to the engine's listen mode
        /// rather than to re-processing.
        /// </summary>
        partial void OnIsLoudnessMatchedChanged(bool value)
        {
            SyncListenModeToEngine();
        }

        partial void OnLoopEnabledChanged(bool value)
        {
            SyncLoopToEngine();
        }

        /// <summary>
        /// Each processing parameter below calls the same OnAnyParamChanged, so changing how edits
        /// are applied or flagged as unsaved happens in one place.
        /// </summary>
        partial void OnInputTrimDbChanged(double value) => OnAnyParamChanged();
        partial void OnDcOffsetRemovalChanged(bool value) => OnAnyParamChanged();
        partial void OnHpfEnabledChanged(bool value) => OnAnyParamChanged();
        partial void OnHpfFreqHzChanged(double value) => OnAnyParamChanged();
        partial void OnHpfSlopeChanged(FilterSlope value) => OnAnyParamChanged();
        partial void OnEqEnabledChanged(bool value) => OnAnyParamChanged();
        partial void OnEqAntiCrampingChanged(bool value) => OnAnyParamChanged();
        partial void OnEqLinearPhaseChanged(bool value) => OnAnyParamChanged();
        partial void OnSoloSelectedBandChanged(bool value) => OnAnyParamChanged();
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
        partial void OnStereoEnabledChanged(bool value) => OnAnyParamChanged();
        partial void OnMonoMakerHzChanged(double value) => OnAnyParamChanged();
        partial void OnStereoWidthChanged(double value) => OnAnyParamChanged();
        partial void OnUnmaskAmountChanged(double value) => OnAnyParamChanged();
        partial void OnDeharshAmountChanged(double value) => OnAnyParamChanged();
        /// <summary>
        /// Saturation is the last parameter routed here; a new processing parameter needs its own
        /// hook line like these to take effect.
        /// </summary>
        partial void OnSaturationEnabledChanged(bool value) => OnAnyParamChanged();
    }
}
