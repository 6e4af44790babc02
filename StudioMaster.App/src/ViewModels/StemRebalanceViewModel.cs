/*
 * Backs the stem rebalance panel: four stems (vocals, drums, bass, other) each have a level in dB
 * plus mute and solo flags, together with an on/off switch and an engine-mode selector. Every
 * user-visible change ends in one call to the injected change callback, and the shared _suppress
 * flag keeps batched updates from firing that callback or the engine-mode callback once per
 * property. Turning on the first mute or solo uses up one trial unless Pro is unlocked or no trial
 * service is supplied, and the badge text is rebuilt after each trial check. LoadFrom and ToConfig
 * move the whole panel state to and from a StemRebalanceConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Ai;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Models;

namespace StudioMaster.App.ViewModels;

public sealed partial class StemRebalanceViewModel : ObservableObject
{
    private readonly Action _onChanged;
    private readonly StemModelManager _modelManager;
    private readonly ITrialStateService? _trialService;
    private readonly Func<bool> _isProUnlocked;
    private readonly Action? _onStemTrialExhausted;
    private readonly Action<StemEngineMode>? _onEngineModeChanged;
    /// <summary>
    /// While true, the property-changed handlers skip their callbacks and AutoEnableOnNonZero does
    /// nothing, so a batch of assignments ends in at most one explicit _onChanged call.
    /// </summary>
    private bool _suppress;

    public IReadOnlyList<StemEngineMode> AvailableEngineModes { get; } =
        new[] { StemEngineMode.AnalyticRealtime, StemEngineMode.NeuralFast, StemEngineMode.NeuralStudioHd };

    [ObservableProperty]
    private StemEngineMode _selectedEngineMode = StemEngineMode.AnalyticRealtime;

    [ObservableProperty]
    private string _hardwareSummaryText = string.Empty;

    [ObservableProperty]
    private string _hardwareRecommendationText = string.Empty;

    public MachineHardwareProfile HardwareProfile { get; }

    public StemRebalanceViewModel(
        Action onChanged,
        StemModelManager? modelManager = null,
        ITrialStateService? trialService = null,
        Func<bool>? isProUnlocked = null,
        Action? onStemTrialExhausted = null,
        MachineHardwareProfile? hardwareProfile = null,
        StemEngineMode initialEngineMode = StemEngineMode.AnalyticRealtime,
        string initialLanguage = "fr",
        Action<StemEngineMode>? onEngineModeChanged = null)
    {
        // The field is assigned directly rather than through SelectedEngineMode, so building the
        // view model never invokes the engine-mode callback. Without an isProUnlocked delegate
        // everything counts as unlocked, and trial gating only applies when one returns false and
        // a trial service is present.
        _onChanged = onChanged;
        _modelManager = modelManager ?? new StemModelManager();
        _trialService = trialService;
        _isProUnlocked = isProUnlocked ?? (() => true);
        _onStemTrialExhausted = onStemTrialExhausted;
        _onEngineModeChanged = onEngineModeChanged;
        HardwareProfile = hardwareProfile ?? HardwareCapabilityAdvisor.DetectCurrentMachine();
        _selectedEngineMode = initialEngineMode;
        RefreshHardwareLocalization(initialLanguage);
        RefreshOnnxStatus();
        RefreshTrialBadge();
    }

    /// <summary>
    /// Re-aligns the selector without invoking the engine-mode callback, so the
    /// caller can decide whether to actually apply the requested mode.
    /// </summary>
    public void RevertEngineModeToRealtime()
    {
        // Only OnSelectedEngineModeChanged reads the flag on this path, so the selector updates
        // but the engine-mode callback is skipped.
        _suppress = true;
        SelectedEngineMode = StemEngineMode.AnalyticRealtime;
        _suppress = false;
    }

    [ObservableProperty]
    private string _stemCutBadgeText = "CUT PRO";

    /// <summary>
    /// Rebuilds the Machine Capability advisor's plain-language texts for the currently selected
    /// UI language.
    /// </summary>
    public void RefreshHardwareLocalization(string lang)
    {
        HardwareSummaryText = HardwareProfile.GetShortHardwareSummary(lang);
        HardwareRecommendationText = HardwareProfile.GetRecommendationReason(lang);
    }

    [RelayCommand]
    private void ApplyRecommendedEngineMode()
    {
        // Goes through the property setter without suppression, so the engine-mode callback fires
        // whenever the recommended mode differs from the current one.
        SelectedEngineMode = HardwareProfile.RecommendedMode;
    }
    [ObservableProperty]
    private bool _enabled;

    [ObservableProperty]
    private double _vocalsDb;

    [ObservableProperty]
    private double _drumsDb;

    [ObservableProperty]
    private double _bassDb;

    [ObservableProperty]
    private double _otherDb;

    [ObservableProperty]
    private bool _vocalsMute;

    [ObservableProperty]
    private bool _drumsMute;

    [ObservableProperty]
    private bool _bassMute;

    [ObservableProperty]
    private bool _otherMute;

    [ObservableProperty]
    private bool _vocalsSolo;

    [ObservableProperty]
    private bool _drumsSolo;

    [ObservableProperty]
    private bool _bassSolo;

    [ObservableProperty]
    private bool _otherSolo;

    [ObservableProperty]
    private int _installedOnnxPackCount;

    /// <summary>
    /// Computed from the eight flags, so no change notification is raised for it. The toggle
    /// commands read it before a change to decide whether a trial is needed, and after the change
    /// to decide whether to force Enabled on.
    /// </summary>
    public bool HasActiveCutOrSolo =>
        VocalsMute || DrumsMute || BassMute || OtherMute ||
        VocalsSolo || DrumsSolo || BassSolo || OtherSolo;

    /// <summary>
    /// Moving any level while the on-card switch is off turns it on automatically.
    /// </summary>
    private void AutoEnableOnNonZero(double value)
    {
        // A suppressed batch such as Reset or LoadFrom can set levels without flipping the switch
        // on.
        if (_suppress)
        {
            return;
        }
        // The 0.05 dB dead zone treats tiny slider moves as zero: a value of 0.04 leaves the
        // switch off, while -0.1 turns it on.
        if (!Enabled && Math.Abs(value) > 0.05)
        {
            // Suppression here stops OnEnabledChanged from raising its own notification. The level
            // handler that called this method then sends the single _onChanged.
            _suppress = true;
            Enabled = true;
            _suppress = false;
        }
    }

    public void RefreshTrialBadge()
    {
        // When Pro is unlocked or no trial service exists, the badge never shows a counter.
        if (_isProUnlocked() || _trialService is null)
        {
            StemCutBadgeText = "CUT PRO";
            return;
        }

        var snapshot = _trialService.Refresh();
        // For example, a snapshot with 2 trials remaining out of a free limit of 3 gives "CUT
        // 2/3".
        StemCutBadgeText = $"CUT {snapshot.StemCutTrialsRemaining}/{snapshot.StemCutFreeLimit}";
    }

    public void RefreshOnnxStatus()
    {
        var states = _modelManager.InspectCatalog();
        // Only packs whose status is Verified are counted. Packs in any other status reported by
        // the catalog are ignored.
        InstalledOnnxPackCount = states.Count(s => s.Status == StemModelPackStatus.Verified);
    }

    public InstalledStemModelState ImportCustomOnnxPack(string sourceFilePath)
    {
        var fileName = Path.GetFileName(sourceFilePath);
        // A file whose name matches an official catalog entry, compared case-insensitively, is
        // installed as that entry. Any other file name gets a new NeuralFast-mode pack description built
        // from the file itself.
        var pack = StemModelManager.OfficialCatalog.FirstOrDefault(
                       p => string.Equals(p.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                   ?? new StemModelPack(
                       Path.GetFileNameWithoutExtension(fileName),
                       fileName,
                       fileName,
                       Math.Max(1L, new FileInfo(sourceFilePath).Length / (1024L * 1024L)),
                       string.Empty,
                       string.Empty,
                       "User-imported ONNX model",
                       StemEngineMode.NeuralFast,
                       8.0,
                       0.0);

        var state = _modelManager.InstallFromLocalFile(pack, sourceFilePath);
        // Recounting after the install keeps InstalledOnnxPackCount in step with what the manager
        // reports.
        RefreshOnnxStatus();
        return state;
    }

    [RelayCommand]
    private void ToggleMute(string stemKey)
    {
        // Keys are trimmed and lower-cased, so " Vocals " selects the vocals stem.
        var key = (stemKey ?? string.Empty).Trim().ToLowerInvariant();
        var currentMuteState = key switch
        {
            "vocals" => VocalsMute,
            "drums" => DrumsMute,
            "bass" => BassMute,
            "other" => OtherMute,
            _ => false
        };

        // A trial is used only when this toggle would switch a mute on while no mute or solo is
        // active. Turning a mute off, or adding cuts once one is already active, costs nothing.
        if (!currentMuteState && !HasActiveCutOrSolo && !TryAuthorizeStemCut())
        {
            return;
        }

        // Suppression covers the flag changes and the forced Enabled below, so the command ends in
        // exactly one _onChanged.
        _suppress = true;
        switch (key)
        {
            case "vocals":
                VocalsMute = !VocalsMute;
                if (VocalsMute)
                {
                    // Muting a stem clears its solo, so a stem is never muted and soloed at once.
                    VocalsSolo = false;
                }
                break;
            case "drums":
                DrumsMute = !DrumsMute;
                if (DrumsMute)
                {
                    DrumsSolo = false;
                }
                break;
            case "bass":
                BassMute = !BassMute;
                if (BassMute)
                {
                    BassSolo = false;
                }
                break;
            case "other":
                OtherMute = !OtherMute;
                if (OtherMute)
                {
                    OtherSolo = false;
                }
                break;
        }

        if (HasActiveCutOrSolo)
        {
            // Any remaining cut or solo forces the switch on. Clearing the last one leaves Enabled
            // as it was.
            Enabled = true;
        }
        _suppress = false;
        _onChanged();
    }

    [RelayCommand]
    private void ToggleSolo(string stemKey)
    {
        var key = (stemKey ?? string.Empty).Trim().ToLowerInvariant();
        var currentSoloState = key switch
        {
            "vocals" => VocalsSolo,
            "drums" => DrumsSolo,
            "bass" => BassSolo,
            "other" => OtherSolo,
            _ => false
        };

        // Uses the same trial rule as ToggleMute: only switching a solo on from a state with no
        // active cut or solo consumes a trial.
        if (!currentSoloState && !HasActiveCutOrSolo && !TryAuthorizeStemCut())
        {
            return;
        }

        _suppress = true;
        switch (key)
        {
            case "vocals":
                VocalsSolo = !VocalsSolo;
                if (VocalsSolo)
                {
                    // Soloing a stem clears its mute, the mirror of ToggleMute.
                    VocalsMute = false;
                }
                break;
            case "drums":
                DrumsSolo = !DrumsSolo;
                if (DrumsSolo)
                {
                    DrumsMute = false;
                }
                break;
            case "bass":
                BassSolo = !BassSolo;
                if (BassSolo)
                {
                    BassMute = false;
                }
                break;
            case "other":
                OtherSolo = !OtherSolo;
                if (OtherSolo)
                {
                    OtherMute = false;
                }
                break;
        }

        if (HasActiveCutOrSolo)
        {
            Enabled = true;
        }
        _suppress = false;
        _onChanged();
    }

    private bool TryAuthorizeStemCut()
    {
        // Unlocked or ungated use is always authorized. The badge is still refreshed so it shows
        // "CUT PRO".
        if (_isProUnlocked() || _trialService is null)
        {
            RefreshTrialBadge();
            return true;
        }

        // Whether or not the trial is granted, the badge is refreshed afterwards so it reflects
        // the count left.
        var authorized = _trialService.TryConsumeStemCutTrial(false, out _);
        RefreshTrialBadge();
        if (!authorized)
        {
            // Called only on refusal, so the host can react to exhausted trials. The toggle then
            // returns without changing any flag.
            _onStemTrialExhausted?.Invoke();
        }

        return authorized;
    }

    [RelayCommand]
    private void Reset()
    {
        // Everything is cleared under suppression, so the level handlers neither fire nor
        // auto-enable the switch. The host hears about the reset once, at the end.
        _suppress = true;
        Enabled = false;
        VocalsDb = 0.0;
        DrumsDb = 0.0;
        BassDb = 0.0;
        OtherDb = 0.0;
        VocalsMute = false;
        DrumsMute = false;
        BassMute = false;
        OtherMute = false;
        VocalsSolo = false;
        DrumsSolo = false;
        BassSolo = false;
        OtherSolo = false;
        _suppress = false;
        _onChanged();
    }

    partial void OnSelectedEngineModeChanged(StemEngineMode value)
    {
        if (!_suppress)
        {
            // Suppressed changes, such as RevertEngineModeToRealtime, update the selector
            // silently.
            _onEngineModeChanged?.Invoke(value);
        }
    }

    partial void OnEnabledChanged(bool value)
    {
        if (!_suppress)
        {
            _onChanged();
        }
    }

    partial void OnVocalsDbChanged(double value)
    {
        // Auto-enable runs before the notification, so the host sees the switch already on when it
        // reads the new level.
        AutoEnableOnNonZero(value);
        if (!_suppress)
        {
            _onChanged();
        }
    }

    partial void OnDrumsDbChanged(double value)
    {
        AutoEnableOnNonZero(value);
        if (!_suppress)
        {
            _onChanged();
        }
    }

    partial void OnBassDbChanged(double value)
    {
        AutoEnableOnNonZero(value);
        if (!_suppress)
        {
            _onChanged();
        }
    }

    partial void OnOtherDbChanged(double value)
    {
        AutoEnableOnNonZero(value);
        if (!_suppress)
        {
            _onChanged();
        }
    }

    public void LoadFrom(StemRebalanceConfig cfg)
    {
        // A null config loads the defaults of a new StemRebalanceConfig.
        cfg ??= new StemRebalanceConfig();
        // Only reads the trial state and never consumes a trial. With no trials left, saved mute
        // and solo flags are dropped while levels and the switch are still restored.
        var stemSoloMuteAuthorized = _isProUnlocked() ||
                                     _trialService is null ||
                                     _trialService.Refresh().StemCutTrialsRemaining > 0;
        // The whole load runs suppressed and never calls _onChanged, so the caller must trigger
        // any refresh it needs.
        _suppress = true;
        Enabled = cfg.Enabled;
        VocalsDb = cfg.VocalsDb;
        DrumsDb = cfg.DrumsDb;
        BassDb = cfg.BassDb;
        OtherDb = cfg.OtherDb;
        VocalsMute = stemSoloMuteAuthorized && cfg.VocalsMute;
        DrumsMute = stemSoloMuteAuthorized && cfg.DrumsMute;
        BassMute = stemSoloMuteAuthorized && cfg.BassMute;
        OtherMute = stemSoloMuteAuthorized && cfg.OtherMute;
        VocalsSolo = stemSoloMuteAuthorized && cfg.VocalsSolo;
        DrumsSolo = stemSoloMuteAuthorized && cfg.DrumsSolo;
        BassSolo = stemSoloMuteAuthorized && cfg.BassSolo;
        OtherSolo = stemSoloMuteAuthorized && cfg.OtherSolo;
        _suppress = false;
    }

    /// <summary>
    /// Takes a snapshot of the current state. Passing it back to LoadFrom restores it, except that
    /// mute and solo flags are cleared when trials are exhausted.
    /// </summary>
    public StemRebalanceConfig ToConfig() => new()
    {
        Enabled = Enabled,
        VocalsDb = VocalsDb,
        DrumsDb = DrumsDb,
        BassDb = BassDb,
        OtherDb = OtherDb,
        VocalsMute = VocalsMute,
        DrumsMute = DrumsMute,
        BassMute = BassMute,
        OtherMute = OtherMute,
        VocalsSolo = VocalsSolo,
        DrumsSolo = DrumsSolo,
        BassSolo = BassSolo,
        OtherSolo = OtherSolo
    };
}
