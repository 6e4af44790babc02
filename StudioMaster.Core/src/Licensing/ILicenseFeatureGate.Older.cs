/*
 * Describes how paid features are gated: the gate reports its mode and whether Pro is unlocked,
 * and turns each ProFeature into a decision.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Licensing;

public enum ProFeature
{
    LosslessMasterExport,
    DistributionPackExport,
    AlbumBatchExport,
    UnlimitedSessionSave
}

public enum LicenseGateMode
{
    EvaluationOpen,
    Enforced
}

public interface ILicenseFeatureGate
{
    LicenseGateMode Mode { get; }

    bool IsProUnlocked { get; }

    LicenseGateDecision Evaluate(ProFeature feature);
}
