/*
 * Quality-control levels with explicit values 0 to 2, so comparing values numerically orders them
 * Pass, Warning, Fail.
 */
using System.Text.Json.Serialization;

namespace StudioMaster.Core.QualityControl;

/// <summary>Health status surfaced to mastering checksheets and export gates.</summary>
public enum QcStatus
{
    Pass = 0,
    Warning = 1,
    Fail = 2
}
