/*
 * Streaming codec previews to simulate, each named by codec and bitrate, or Off.
 */
namespace StudioMaster.Core.Models;

public enum CodecSimulationMode
{
    Off,
    SpotifyOgg160,
    SpotifyOgg320,
    AppleAac256,
    YouTubeOpus128,
    Mp3_128
}
