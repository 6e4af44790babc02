/*
 * Filter slope steepness choices, from 12 to 48 dB in steps of 12 dB.
 */
namespace StudioMaster.Core.Models;

public enum FilterSlope
{
    Db12,
    Db24,
    Db36,
    Db48
}
