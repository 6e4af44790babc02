/*
 * Saturation types for preset effect inserts: tape, tube or soft clipping.
 */
namespace StudioMaster.Core.Models;

public enum SaturationMode
{
    Tape,
    Tube,
    SoftClip
}
