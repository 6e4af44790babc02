/*
 * Contract for local trial counters exposed as immutable snapshots, plus the licence edition enum.
 * Refresh and TryConsumeStemCutTrial each return the new snapshot, and Current holds the latest.
 * The Pro flag is passed in by the caller rather than looked up by the service.
 */
namespace StudioMaster.Core.Licensing;

/// <summary>
/// Local trial / evaluation counters. Values are persisted in <c>trial_state.json</c> under the
/// per-user app-data directory. The mastering engine itself never touches this service.
/// </summary>
public interface ITrialStateService
{
    /// <summary>Gets the latest persisted trial snapshot (replaced by <see cref="Refresh"/> after each mutation).</summary>
    TrialStateSnapshot Current { get; }

    /// <summary>Re-reads persisted state, bumping <c>TrialLaunchCount</c> if no same-day increment happened yet.</summary>
    TrialStateSnapshot Refresh();

    /// <summary>Attempts to consume one trial "stem cut". Returns false (and leaves state untouched) when exhausted.</summary>
    bool TryConsumeStemCutTrial(bool isProUnlocked, out TrialStateSnapshot updated);
}

/// <summary>Edition of the active licence.</summary>
public enum LicenseEdition
{
    /// <summary>
    /// Values are implicit, 0 to 3 in declaration order, so inserting a member renumbers every
    /// member after it.
    /// </summary>
    Evaluation,
    Standard,
    Pro,
    Studio
}
