namespace StudioMaster.Core.Licensing;

/// <summary>Determines whether Pro/licensed features should be unlocked.</summary>
public interface ILicenseFeatureGate
{
    /// <summary>Gate policy: <see cref="LicenseGateMode.EvaluationOpen"/> until flipped intentionally.</summary>
    LicenseGateMode Mode { get; }

    /// <summary>Effective Pro entitlement: in <see cref="LicenseGateMode.EvaluationOpen"/> always true.</summary>
    bool IsProUnlocked { get; }

    /// <summary>Evaluate a specific feature against the current entitlement.</summary>
    LicenseGateDecision Evaluate(ProFeature feature);
}
