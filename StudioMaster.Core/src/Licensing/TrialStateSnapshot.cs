namespace StudioMaster.Core.Licensing;

/// <summary>
/// Slim read-only snapshot of the trial counters.
/// </summary>
/// <param name="TrialDaysRemaining">Whole days left in the unlicensed trial window.</param>
/// <param name="StemCutTrialsRemaining">Stem-Cut generations left in the unlicensed window.</param>
/// <param name="StemCutFreeLimit">Stem-Cut free limit.</param>
public sealed record TrialStateSnapshot(
    int TrialDaysRemaining,
    int StemCutTrialsRemaining,
    int StemCutFreeLimit);
