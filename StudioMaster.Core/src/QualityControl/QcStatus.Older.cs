/*
 * Quality-check result levels, declared in order from Pass through Warning to Fail.
 */
namespace StudioMaster.Core.QualityControl;

public enum QcStatus
{
    Pass,
    Warning,
    Fail
}
