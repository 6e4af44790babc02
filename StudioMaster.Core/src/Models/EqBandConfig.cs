/*
 * Holds one EQ band: its filter shape, the channels it acts on, slope, frequency, gain and Q, plus
 * an optional dynamic mode with its own threshold and range. A new band is an enabled 1000 Hz bell
 * at 0 dB gain with dynamics off.
 */
using System.Text.Json.Serialization;

namespace StudioMaster.Core.Models;

public sealed class EqBandConfig
{
    public bool Enabled { get; set; } = true;

    public EqFilterType FilterType { get; set; } = EqFilterType.Bell;

    public ChannelMode ChannelMode { get; set; } = ChannelMode.Stereo;

    public FilterSlope Slope { get; set; } = FilterSlope.Db12;

    /// <summary>Center/shelf frequency in Hz</summary>
    public double FreqHz { get; set; } = 1000.0;

    public double GainDb { get; set; } = 0.0;

    public double Q { get; set; } = 1.0;

    public bool DynamicEnabled { get; set; }

    /// <summary>
    /// Stored separately from DynamicEnabled, so this value survives while the dynamic mode is
    /// switched off and on.
    /// </summary>
    public double DynamicThresholdDb { get; set; } = -18.0;

    /// <summary>
    /// Maximum extra boost/cut (dB above static) applied when band exceeds the dynamic threshold.
    /// Negative = gain reduced (de-essing / sibilance control), positive = gain boosted.
    /// </summary>
    public double DynamicRangeDb { get; set; }

    /// <summary>
    /// Every field is a value type or enum, so copying each one gives a fully independent band.
    /// </summary>
    public EqBandConfig Clone() => new()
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
}
