/*
 * Processing option enums for EQ, dither, bit depth, export format, limiter, saturation,
 * monitoring, filter slope and listen source. Each has explicit integer values starting at zero,
 * so the first member is what an unset field holds.
 */
namespace StudioMaster.Core.Models;

public enum EqFilterType
{
    LowShelf = 0,
    Bell = 1,
    HighShelf = 2,
    HighPass = 3,
    LowPass = 4,
    /// <summary>
    /// TiltShelf and Notch come after the pass filters, so values 0 to 4 keep their meaning.
    /// </summary>
    TiltShelf = 5,
    Notch = 6
}

public enum EqPhaseMode
{
    /// <summary>
    /// MinimumPhase is 0, the default EQ phase mode.
    /// </summary>
    MinimumPhase = 0,
    LinearPhase = 1
}

public enum DitherMode
{
    /// <summary>
    /// None is 0, so an unset dither mode applies no dither.
    /// </summary>
    None = 0,
    Tpdf = 1,
    TpdfNoiseShaped = 2
}

public enum BitDepth
{
    /// <summary>
    /// Pcm16 is 0, the bit depth an unset field holds.
    /// </summary>
    Pcm16 = 0,
    Pcm24 = 1,
    Float32 = 2
}

public enum ExportFormat
{
    /// <summary>
    /// Wav is 0, the default export format.
    /// </summary>
    Wav = 0,
    Flac = 1
}

public enum LimiterStyle
{
    /// <summary>
    /// Transparent is 0, the default limiter style.
    /// </summary>
    Transparent = 0,
    Punchy = 1,
    Dynamic = 2,
    ModernLoud = 3
}

/// <summary>Character-specific saturation flavour.</summary>
public enum SaturationMode
{
    /// <summary>Odd-harmonic dominant smooth saturation characteristic of analog tape.</summary>
    Tape = 0,

    /// <summary>Even-harmonic warmth characteristic of valve tubes.</summary>
    Tube = 1,

    /// <summary>Bounded polynomial soft-clip for extremely transparent pinch.</summary>
    SoftClip = 2
}

/// <summary>Studio room / loudspeaker emulation profiles for referential evaluation.</summary>
public enum MonitorMode
{
    /// <summary>
    /// Studio is 0, the default monitor profile.
    /// </summary>
    Studio = 0,
    MonoSum = 1,
    Smartphone = 2,
    CarStereo = 3,
    ClubPa = 4,
    Ns10Studio = 5
}

public enum FilterSlope
{
    /// <summary>
    /// Values rise in the same order as the slopes, 0 to 3.
    /// </summary>
    Db12 = 0,
    Db24 = 1,
    Db36 = 2,
    Db48 = 3
}

/// <summary>A/B listen source + loudness workflow.</summary>
public enum ListenSourceMode
{
    /// <summary>
    /// Master is 0, so an unset listen source plays the processed signal.
    /// </summary>
    Master = 0,
    Original = 1,
    Reference = 2
}
