/*
 * Codec listening simulations with explicit values. Off is 0, so default(CodecSimulationMode)
 * means no simulation.
 */
namespace StudioMaster.Core.Models;

public enum CodecSimulationMode
{
    Off = 0,

    /// <summary>Lowpass + mild hiss approximating OGG Vorbis ~160 kbps stereo.</summary>
    SpotifyOgg160 = 1,

    /// <summary>Approximates OGG Vorbis ~320 kbps.</summary>
    SpotifyOgg320 = 2,

    /// <summary>Approximates AAC ~256 kbps.</summary>
    AppleAac256 = 3,

    /// <summary>Approximates Opus ~128 kbps.</summary>
    YouTubeOpus128 = 4,

    /// <summary>Approximates MP3 CBR 128 kbps.</summary>
    Mp3_128 = 5
}
