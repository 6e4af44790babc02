/*
 * Monitoring choices: which source is heard, and which playback system is emulated or summed to
 * mono.
 */
namespace StudioMaster.Core.Models;

public enum ListenSourceMode
{
    Master,
    Original,
    Reference
}

public enum MonitorMode
{
    Studio,
    MonoSum,
    Smartphone,
    CarStereo,
    ClubPa,
    Ns10Studio
}
