/*
 * One EQ band of the main rack, bound by the band cards, the band editor and the spectrum EQ. Every
 * edit runs the owner's callback; LoadFrom fills the band silently. Name, FrequencyText and
 * TypeText are display texts; RefreshDisplayFormatting re-raises them after a language change.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using StudioMaster.App.Converters;
using StudioMaster.Core.Models;

namespace StudioMaster.App.ViewModels;

public sealed partial class EqBandViewModel : ObservableObject
{
    /// <summary>
    /// The owner's callback; the main view model passes its OnAnyParamChanged, so each band edit
    /// updates the engine curve and schedules history and analysis.
    /// </summary>
    private readonly Action _onChanged;
    /// <summary>
    /// True only while LoadFrom writes its fields; NotifyChanged checks it so a full load does not
    /// run the callback once per field.
    /// </summary>
    private bool _suppress;

    public EqBandViewModel(int index, string label, EqBandConfig config, Action onChanged)
    {
        // Index and Label are written to their backing fields, so building the band raises no
        // notifications, and LoadFrom runs only after _onChanged is set.
        _index = index;
        _label = label;
        _onChanged = onChanged;
        LoadFrom(config);
    }

    [ObservableProperty] private int _index;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(Name))] private string _label;
    [ObservableProperty] private bool _enabled;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(TypeText))] private EqFilterType _filterType;
    [ObservableProperty] private ChannelMode _channelMode;
    [ObservableProperty] private FilterSlope _slope;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(FrequencyText))] private double _freqHz;
    [ObservableProperty] private double _gainDb;
    [ObservableProperty] private double _q;
    [ObservableProperty] private bool _dynamicEnabled;
    [ObservableProperty] private double _dynamicThresholdDb;
    [ObservableProperty] private double _dynamicRangeDb;

    /// <summary>
    /// Name only mirrors Label, which is why the Label field also raises Name.
    /// </summary>
    public string Name => Label;

    /// <summary>1000 Hz and above read in kHz: 12000 gives "12 kHz", 75 gives "75 Hz".</summary>
    public string FrequencyText => FreqHz >= 1000
        ? string.Format(CultureInfo.CurrentCulture, "{0:0.##} kHz", FreqHz / 1000.0)
        : string.Format(CultureInfo.CurrentCulture, "{0:0} Hz", FreqHz);

    /// <summary>
    /// The text comes from the shared enum converter with the current culture, so it follows the
    /// active language only when re-read.
    /// </summary>
    public string TypeText => DspEnumDisplayConverter.Instance.Convert(FilterType, typeof(string), null, CultureInfo.CurrentCulture).ToString() ?? string.Empty;

    public void RefreshDisplayFormatting()
    {
        OnPropertyChanged(nameof(FrequencyText));
        OnPropertyChanged(nameof(TypeText));
    }

    public void LoadFrom(EqBandConfig cfg)
    {
        // The generated setters call their On...Changed hooks only when the value differs, so
        // fields that already match the config stay quiet.
        _suppress = true;
        Enabled = cfg.Enabled;
        FilterType = cfg.FilterType;
        ChannelMode = cfg.ChannelMode;
        Slope = cfg.Slope;
        FreqHz = cfg.FreqHz;
        GainDb = cfg.GainDb;
        Q = cfg.Q;
        DynamicEnabled = cfg.DynamicEnabled;
        DynamicThresholdDb = cfg.DynamicThresholdDb;
        DynamicRangeDb = cfg.DynamicRangeDb;
        _suppress = false;
    }

    /// <summary>
    /// Index and Label are not part of the config; the owner sets them, as ReindexEqBands does
    /// after a removal.
    /// </summary>
    public EqBandConfig ToConfig() => new()
    {
        Enabled = Enabled,
        FilterType = FilterType,
        ChannelMode = ChannelMode,
        Slope = Slope,
        FreqHz = FreqHz,
        GainDb = GainDb,
        Q = Q,
        DynamicEnabled = DynamicEnabled,
        DynamicThresholdDb = DynamicThresholdDb,
        DynamicRangeDb = DynamicRangeDb
    };

    private void NotifyChanged()
    {
        if (!_suppress) _onChanged();
    }

    /// <summary>
    /// Each of the ten band settings routes here; Index and Label have no hook, so renumbering
    /// bands never runs the callback.
    /// </summary>
    partial void OnEnabledChanged(bool value) => NotifyChanged();
    partial void OnFilterTypeChanged(EqFilterType value) => NotifyChanged();
    partial void OnChannelModeChanged(ChannelMode value) => NotifyChanged();
    partial void OnSlopeChanged(FilterSlope value) => NotifyChanged();
    partial void OnFreqHzChanged(double value) => NotifyChanged();
    partial void OnGainDbChanged(double value) => NotifyChanged();
    partial void OnQChanged(double value) => NotifyChanged();
    partial void OnDynamicEnabledChanged(bool value) => NotifyChanged();
    partial void OnDynamicThresholdDbChanged(double value) => NotifyChanged();
    partial void OnDynamicRangeDbChanged(double value) => NotifyChanged();
}
