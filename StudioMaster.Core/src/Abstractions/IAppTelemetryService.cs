/*
 * Declares the usage-analytics contract: an opt-out flag, a start call taking version and tier
 * labels, and tier updates. It also provides a no-op implementation. The no-op class only records
 * the opt-out flag, and its Start, UpdateTier and Dispose do nothing, so it can be called in any
 * order and any number of times.
 */
namespace StudioMaster.Core.Abstractions;

/// <summary>
/// Optional anonymous usage analytics hook. Does not transmit audio, account data, or device identifiers
/// unless you wire a concrete implementation. Default is opt-out.
/// </summary>
public interface IAppTelemetryService : IDisposable
{
    bool IsOptedOut { get; }

    /// <param name="optOut">No analytics when true.</param>
    void SetOptOut(bool optOut);

    /// <param name="appVersion">Semantic version string.</param>
    /// <param name="tier">Trial or entitlement label; implementations must not send secrets.</param>
    void Start(string appVersion, string tier);

    void UpdateTier(string tier);
}

/// <summary>No-op implementation used by default and in headless automation builds.</summary>
public sealed class NullAppTelemetryService : IAppTelemetryService
{
    /// <summary>
    /// Starts false, and only SetOptOut changes it.
    /// </summary>
    public bool IsOptedOut { get; private set; }

    public void SetOptOut(bool optOut) => IsOptedOut = optOut;

    public void Start(string appVersion, string tier)
    {
    }

    public void UpdateTier(string tier)
    {
    }

    public void Dispose()
    {
    }
}
