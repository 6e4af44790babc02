/*
 * Carries one immutable snapshot of playback state and meter readings; LiveTruePeakDb falls back
 * to -120 when a caller leaves it out.
 */
namespace StudioMaster.Core.Models;

public readonly record struct LiveMeters(
    bool IsPlaying,
    bool IsBypassed,
    double PositionSecs,
    double DurationSecs,
    float PeakLeftDb,
    float PeakRightDb,
    float MomentaryLufs,
    float CompGrDb,
    float LimiterGrDb,
    float StereoCorrelation,
    float LoudnessMatchGainDb,
    float LiveTruePeakDb = -120f)
{
}
