/*
 * Decides whether a paid feature may be used, based on the license service's current activation
 * status and the configured gate mode. A blocked decision carries a per-feature reason key, and an
 * allowed one carries an empty key.
 */
namespace StudioMaster.Core.Licensing;

/// <summary>Outcome of a gated feature check.</summary>
/// <param name="ReasonKey">Reason key when blocked; empty when allowed.</param>
public sealed record LicenseGateDecision(
    bool IsAllowed,
    ProFeature Feature,
    string ReasonKey);

/// <summary>Decides whether a Pro feature is unlocked for the current license.</summary>
public sealed class LicenseFeatureGate : ILicenseFeatureGate
{
    private readonly ILicenseService _licenseService;

    /// <summary>
    /// When no mode is given, the gate is Enforced.
    /// </summary>
    public LicenseFeatureGate(ILicenseService licenseService, LicenseGateMode? mode = null)
    {
        _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
        Mode = mode ?? LicenseGateMode.Enforced;
    }

    public LicenseGateMode Mode { get; }

    /// <summary>
    /// Read live on every call, so an activation or revocation takes effect at the next Evaluate
    /// without rebuilding the gate.
    /// </summary>
    public bool IsProUnlocked => _licenseService.CurrentStatus.IsActivated;

    public LicenseGateDecision Evaluate(ProFeature feature)
    {
        // In StrictPremiumTest mode every feature is allowed, whatever the license status.
        if (Mode == LicenseGateMode.StrictPremiumTest || IsProUnlocked)
            return new LicenseGateDecision(true, feature, string.Empty);

        // Features without their own entry fall back to the generic reason key.
        var reason = feature switch
        {
            ProFeature.LosslessMasterExport => "ProGate.ExportMaster",
            ProFeature.DistributionPackExport => "ProGate.ExportPack",
            ProFeature.AlbumBatchExport => "ProGate.AlbumBatch",
            ProFeature.UnlimitedSessionSave => "ProGate.SessionSave",
            _ => "ProGate.Generic",
        };

        return new LicenseGateDecision(false, feature, reason);
    }
}
