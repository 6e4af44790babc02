/*
 * Holds the full set of mastering settings as one mutable object, grouped by processing stage from
 * input trim to export. Scalar settings live directly on the class. Stem rebalance, the EQ band
 * list, multiband settings and track metadata are separate objects that this class owns. Every
 * property has an initializer default, so a new instance is a complete preset. Clone copies the
 * scalars and calls each nested model's Clone, so editing the copy never changes the source.
 */
using System.Collections.Generic;
using System.Linq;

namespace StudioMaster.Core.Models;

/// <summary>
/// Adding a property here also needs a matching line in Clone; otherwise copies fall back to that
/// property's initializer default.
/// </summary>
public sealed class MasteringParams
{
    // Input
    public double InputTrimDb { get; set; } = 0.0;
    public bool DcOffsetRemoval { get; set; } = true;

    // HPF
    public bool HpfEnabled { get; set; } = true;
    public double HpfFreqHz { get; set; } = 26.0;
    public FilterSlope HpfSlope { get; set; } = FilterSlope.Db24;

    // Source rebalance (4-stem)
    public StemRebalanceConfig StemRebalance { get; set; } = new();

    // EQ
    public bool EqEnabled { get; set; } = true;
    /// <summary>
    /// Each instance gets its own eight-band list from CreateDefaultEqBands, so instances never
    /// share band objects; when reading, System.Text.Json assigns a new list from the saved data in
    /// place of this one.
    /// </summary>
    public List<EqBandConfig> EqBands { get; set; } = CreateDefaultEqBands();
    public bool EqAntiCramping { get; set; } = true;
    public EqPhaseMode EqPhaseMode { get; set; } = EqPhaseMode.MinimumPhase;
    /// <summary>
    /// Null by default and copied as is by Clone; this class never compares its value with the size
    /// of EqBands.
    /// </summary>
    public uint? SoloEqBand { get; set; }

    // Multiband
    public MultibandConfig Multiband { get; set; } = new();

    // Compressor
    public bool CompressorEnabled { get; set; } = true;
    public double CompThresholdDb { get; set; } = -18.0;
    public double CompRatio { get; set; } = 2.0;
    public double CompAttackMs { get; set; } = 20.0;
    public double CompReleaseMs { get; set; } = 120.0;
    public double CompKneeDb { get; set; } = 6.0;
    public double CompSidechainHpfHz { get; set; } = 95.0;
    public double CompMakeupDb { get; set; } = 0.0;
    public double CompMix { get; set; } = 1.0;
    public bool CompAutoRelease { get; set; } = true;
    public double CompDetectorRms { get; set; } = 0.35;
    public double CompStereoLink { get; set; } = 0.85;

    // Stereo
    public bool StereoEnabled { get; set; } = true;
    public double MonoMakerHz { get; set; } = 100.0;
    public double StereoWidth { get; set; } = 1.0;
    public double UnmaskAmount { get; set; }
    public double DeharshAmount { get; set; }

    // Saturation
    public bool SaturationEnabled { get; set; }
    public SaturationMode SaturationMode { get; set; } = SaturationMode.Tube;
    public double SaturationDriveDb { get; set; } = 1.5;
    public double SaturationMix { get; set; } = 0.25;

    // Pre-limiter soft clipper
    public bool PreClipperEnabled { get; set; }
    public double PreClipperThresholdDb { get; set; } = -2.5;
    public double PreClipperKneeDb { get; set; } = 2.5;
    public double PreClipperMix { get; set; } = 1.0;

    // Final Limiter
    public bool LimiterEnabled { get; set; } = true;
    public double LimiterCeilingDbtp { get; set; } = -1.0;
    /// <summary>
    /// Nullable, unlike the other limiter settings; it starts at -14.0, and a null value stays null
    /// through Clone.
    /// </summary>
    public double? LimiterTargetLufs { get; set; } = -14.0;
    public double LimiterDriveDb { get; set; } = 0.0;
    public double LimiterReleaseMs { get; set; } = 80.0;
    public double LimiterLookaheadMs { get; set; } = 3.0;
    /// <summary>
    /// Stored unsigned, so a negative oversampling factor cannot be held; the default is 4.
    /// </summary>
    public uint LimiterOversampling { get; set; } = 4;
    public LimiterStyle LimiterStyle { get; set; } = LimiterStyle.Transparent;
    public double LimiterStereoLink { get; set; } = 1.0;

    // Export
    public uint? TargetSampleRate { get; set; } = 44100;
    public BitDepth ExportBitDepth { get; set; } = BitDepth.Pcm24;
    public DitherMode DitherMode { get; set; } = DitherMode.Tpdf;
    public ExportFormat ExportFormat { get; set; } = ExportFormat.Wav;
    public CodecSimulationMode CodecSimulation { get; set; } = CodecSimulationMode.Off;
    public bool CodecDeltaOnly { get; set; }
    public MonitorMode MonitorMode { get; set; } = MonitorMode.Studio;
    public double FadeInMs { get; set; }
    public double FadeOutMs { get; set; }
    public double PostGapSilenceMs { get; set; }
    /// <summary>
    /// Null by default, so a fresh instance carries no track tags; Clone keeps null and clones an
    /// object when one is present.
    /// </summary>
    public TrackMetadata? Metadata { get; set; }

    /// <summary>
    /// Returns a new list of new band objects on every call, so callers may change it freely. All
    /// eight bands start at 0 dB gain, so the default EQ changes nothing until a gain is set. The
    /// bands are a low shelf at 75 Hz, bells at 260, 1000, 2800, 4800 and 7200 Hz, a high shelf at
    /// 12000 Hz and a tilt shelf at 900 Hz. The 1000 Hz bell acts on Mid and the 7200 Hz bell on
    /// Side; the rest act on Stereo.
    /// </summary>
    public static List<EqBandConfig> CreateDefaultEqBands() =>
    [
        new EqBandConfig { Enabled = true, FilterType = EqFilterType.LowShelf, ChannelMode = ChannelMode.Stereo, Slope = FilterSlope.Db12, FreqHz = 75.0, GainDb = 0.0, Q = 0.71 },
        new EqBandConfig { Enabled = true, FilterType = EqFilterType.Bell, ChannelMode = ChannelMode.Stereo, Slope = FilterSlope.Db12, FreqHz = 260.0, GainDb = 0.0, Q = 1.2 },
        new EqBandConfig { Enabled = true, FilterType = EqFilterType.Bell, ChannelMode = ChannelMode.Mid, Slope = FilterSlope.Db12, FreqHz = 1000.0, GainDb = 0.0, Q = 1.0 },
        new EqBandConfig { Enabled = true, FilterType = EqFilterType.Bell, ChannelMode = ChannelMode.Stereo, Slope = FilterSlope.Db12, FreqHz = 2800.0, GainDb = 0.0, Q = 1.2 },
        new EqBandConfig { Enabled = true, FilterType = EqFilterType.Bell, ChannelMode = ChannelMode.Stereo, Slope = FilterSlope.Db12, FreqHz = 4800.0, GainDb = 0.0, Q = 1.8 },
        new EqBandConfig { Enabled = true, FilterType = EqFilterType.Bell, ChannelMode = ChannelMode.Side, Slope = FilterSlope.Db12, FreqHz = 7200.0, GainDb = 0.0, Q = 0.85 },
        new EqBandConfig { Enabled = true, FilterType = EqFilterType.HighShelf, ChannelMode = ChannelMode.Stereo, Slope = FilterSlope.Db12, FreqHz = 12000.0, GainDb = 0.0, Q = 0.71 },
        new EqBandConfig { Enabled = true, FilterType = EqFilterType.TiltShelf, ChannelMode = ChannelMode.Stereo, Slope = FilterSlope.Db12, FreqHz = 900.0, GainDb = 0.0, Q = 0.65 }
    ];

    /// <summary>
    /// Builds a deep copy: value-type settings are assigned directly, while StemRebalance, EqBands,
    /// Multiband and Metadata are each cloned. StemRebalance, EqBands and Multiband are used
    /// without a null check, so they must be non-null here; only Metadata may be null.
    /// </summary>
    public MasteringParams Clone() => new()
    {
        InputTrimDb = InputTrimDb,
        DcOffsetRemoval = DcOffsetRemoval,
        HpfEnabled = HpfEnabled,
        HpfFreqHz = HpfFreqHz,
        HpfSlope = HpfSlope,
        StemRebalance = StemRebalance.Clone(),
        EqEnabled = EqEnabled,
        EqAntiCramping = EqAntiCramping,
        EqPhaseMode = EqPhaseMode,
        SoloEqBand = SoloEqBand,
        EqBands = [.. EqBands.Select(b => b.Clone())],
        Multiband = Multiband.Clone(),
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
        UnmaskAmount = UnmaskAmount,
        DeharshAmount = DeharshAmount,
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
        LimiterTargetLufs = LimiterTargetLufs,
        LimiterDriveDb = LimiterDriveDb,
        LimiterReleaseMs = LimiterReleaseMs,
        LimiterLookaheadMs = LimiterLookaheadMs,
        LimiterOversampling = LimiterOversampling,
        LimiterStyle = LimiterStyle,
        LimiterStereoLink = LimiterStereoLink,
        TargetSampleRate = TargetSampleRate,
        ExportBitDepth = ExportBitDepth,
        DitherMode = DitherMode,
        ExportFormat = ExportFormat,
        CodecSimulation = CodecSimulation,
        CodecDeltaOnly = CodecDeltaOnly,
        MonitorMode = MonitorMode,
        FadeInMs = FadeInMs,
        FadeOutMs = FadeOutMs,
        PostGapSilenceMs = PostGapSilenceMs,
        Metadata = Metadata?.Clone()
    };
}
