/*
 * EQ phase behaviour; the explicit values pin minimum phase to 0 and linear phase to 1.
 */
namespace StudioMaster.Core.Models;

public enum EqPhaseMode
{
    MinimumPhase = 0,
    LinearPhase = 1
}
