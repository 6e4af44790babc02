/*
 * Holds a four-band compressor's settings for the UI and tells the owner when the user edits them.
 * Every global or per-band property change goes through a single callback, which the owner passes
 * in. Loading saved settings (`LoadFrom`) silences that callback while it copies values in, so the
 * user's edits raise the callback and loads do not. `ToConfig` copies the current state back out
 * to a `MultibandConfig`. The crossover frequencies also drive the frequency-range labels shown on
 * each band.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Models;

namespace StudioMaster.App.ViewModels;

public sealed partial class MultibandViewModel : ObservableObject {
    /// <summary>
    /// Callback run after any user-visible edit, including edits to a single band, because each
    /// band is given `NotifyChanged`.
    /// </summary>
    private readonly Action _onChanged;
    /// <summary>
    /// True only while `LoadFrom` is copying values in, so that a load does not trigger the
    /// callback once per property.
    /// </summary>
    private bool _suppress;

    public MultibandViewModel(Action onChanged) {
        _onChanged = onChanged;
        var defaults = new MultibandConfig();
        // Relies on a fresh `MultibandConfig` having at least four bands. Each band loads its
        // defaults with its own callback suppressed, so building the view model never fires
        // `_onChanged`.
        Bands = new ObservableCollection<MultibandBandViewModel> {
            new("SUB / BASS", "#F59E0B", defaults.Bands[0], NotifyChanged),
            new("LOW-MID", "#38BDF8", defaults.Bands[1], NotifyChanged),
            new("HIGH-MID", "#A78BFA", defaults.Bands[2], NotifyChanged),
            new("AIR", "#10B981", defaults.Bands[3], NotifyChanged)
        };
        // The band labels must exist before the range hints can be written.
        UpdateRangeHints();
    }

    // ---- Global controls ----------------------------------------------------

    [ObservableProperty] private bool _enabled;

    [ObservableProperty] private double _crossover1Hz = 120;
    [ObservableProperty] private double _crossover2Hz = 900;
    [ObservableProperty] private double _crossover3Hz = 4800;

    [ObservableProperty] private double _mix = 1.0;

    public ObservableCollection<MultibandBandViewModel> Bands { get; }

    partial void OnEnabledChanged(bool value) => NotifyChanged();
    /// <summary>
    /// Crossover hooks refresh the hints even during a load; only the callback is suppressed.
    /// </summary>
    partial void OnCrossover1HzChanged(double value) { UpdateRangeHints(); NotifyChanged(); }
    partial void OnCrossover2HzChanged(double value) { UpdateRangeHints(); NotifyChanged(); }
    partial void OnCrossover3HzChanged(double value) { UpdateRangeHints(); NotifyChanged(); }
    partial void OnMixChanged(double value) => NotifyChanged();

    private void NotifyChanged() {
        if (_suppress) return;
        _onChanged();
    }

    /// <summary>
    /// Clamps only the values used in the labels; the stored crossovers and `ToConfig` keep the raw
    /// numbers. With crossovers 120/900/4800 the clamps leave them unchanged, giving "&lt; 120 Hz",
    /// "120 – 900 Hz", "900 – 4.8k", "&gt; 4.8 kHz". If Crossover2Hz were 150 with c1 = 120, it
    /// would show as max(220, 250) = 250.
    /// </summary>
    private void UpdateRangeHints() {
        var c1 = Math.Clamp(Crossover1Hz, 40, 450);
        var c2 = Math.Clamp(Crossover2Hz, Math.Max(c1 + 100, 250), 3000);
        var c3 = Math.Clamp(Crossover3Hz, Math.Max(c2 + 400, 1600), 12000);

        Bands[0].RangeHint = $"< {c1:0} Hz";
        Bands[1].RangeHint = $"{c1:0} – {c2:0} Hz";
        Bands[2].RangeHint = $"{c2:0} – {c3 / 1000.0:0.0}k";
        Bands[3].RangeHint = $"> {c3 / 1000.0:0.0} kHz";
    }

    [RelayCommand]
    private void ResetDefaults() {
        // Resets everything except the on/off state.
        var fresh = new MultibandConfig { Enabled = Enabled };
        // The load is silent, so exactly one notification follows it.
        LoadFrom(fresh);
        NotifyChanged();
    }

    /// <summary>
    /// Does not call the owner's callback; callers that need one raise it themselves, as
    /// `ResetDefaults` does.
    /// </summary>
    public void LoadFrom(MultibandConfig cfg) {
        _suppress = true;
        Enabled = cfg.Enabled;
        // A missing crossover falls back to its default: 120, 900 or 4800 Hz.
        Crossover1Hz = cfg.CrossoverHz.Count > 0 ? cfg.CrossoverHz[0] : 120;
        Crossover2Hz = cfg.CrossoverHz.Count > 1 ? cfg.CrossoverHz[1] : 900;
        Crossover3Hz = cfg.CrossoverHz.Count > 2 ? cfg.CrossoverHz[2] : 4800;
        Mix = cfg.Mix;
        // Extra saved bands are ignored; bands beyond the saved count keep their current values.
        for (var i = 0; i < 4 && i < cfg.Bands.Count; i++) {
            Bands[i].LoadFrom(cfg.Bands[i]);
        }
        UpdateRangeHints();
        _suppress = false;
    }

    /// <summary>
    /// Always writes three crossovers and one entry per band, in display order.
    /// </summary>
    public MultibandConfig ToConfig() {
        return new MultibandConfig {
            Enabled = Enabled,
            CrossoverHz = new List<double> { Crossover1Hz, Crossover2Hz, Crossover3Hz },
            Mix = Mix,
            Bands = Bands.Select(static b => b.ToConfig()).ToList()
        };
    }
}

public sealed partial class MultibandBandViewModel : ObservableObject {
    private readonly Action _onChanged;
    /// <summary>
    /// Guards this band's hooks while its own `LoadFrom` runs.
    /// </summary>
    private bool _suppress;

    public MultibandBandViewModel(string label, string accentColorHex, MultibandBandConfig cfg, Action onChanged) {
        Label = label;
        AccentColorHex = accentColorHex;
        _onChanged = onChanged;
        LoadFrom(cfg);
    }

    public string Label { get; }
    public string AccentColorHex { get; }

    /// <summary>
    /// Written by the parent view model, and changing it does not raise the callback.
    /// </summary>
    [ObservableProperty] private string _rangeHint = string.Empty;

    [ObservableProperty] private bool _enabled = true;
    [ObservableProperty] private bool _solo;
    [ObservableProperty] private double _thresholdDb = -18;
    [ObservableProperty] private double _ratio = 1.8;
    [ObservableProperty] private double _attackMs = 18;
    [ObservableProperty] private double _releaseMs = 110;
    [ObservableProperty] private double _makeupDb;
    [ObservableProperty] private double _kneeDb = 6;

    /// <summary>
    /// Every edit hook runs the shared callback unless this band is loading.
    /// </summary>
    partial void OnEnabledChanged(bool value) { if (!_suppress) _onChanged(); }
    partial void OnSoloChanged(bool value) { if (!_suppress) _onChanged(); }
    partial void OnThresholdDbChanged(double value) { if (!_suppress) _onChanged(); }
    partial void OnRatioChanged(double value) { if (!_suppress) _onChanged(); }
    partial void OnAttackMsChanged(double value) { if (!_suppress) _onChanged(); }
    partial void OnReleaseMsChanged(double value) { if (!_suppress) _onChanged(); }
    partial void OnMakeupDbChanged(double value) { if (!_suppress) _onChanged(); }
    partial void OnKneeDbChanged(double value) { if (!_suppress) _onChanged(); }

    public void LoadFrom(MultibandBandConfig cfg) {
        _suppress = true;
        Enabled = cfg.Enabled;
        Solo = cfg.Solo;
        ThresholdDb = cfg.ThresholdDb;
        Ratio = cfg.Ratio;
        AttackMs = cfg.AttackMs;
        ReleaseMs = cfg.ReleaseMs;
        MakeupDb = cfg.MakeupDb;
        KneeDb = cfg.KneeDb;
        _suppress = false;
    }

    public MultibandBandConfig ToConfig() => new() {
        Enabled = Enabled,
        Solo = Solo,
        ThresholdDb = ThresholdDb,
        Ratio = Ratio,
        AttackMs = AttackMs,
        ReleaseMs = ReleaseMs,
        MakeupDb = MakeupDb,
        KneeDb = KneeDb
    };
}
