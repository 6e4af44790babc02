/*
 * Enums for the licence gate policy, the validation outcome and the feature gates. None carries
 * explicit values, so each member's number is its position in the list.
 */
using System.Text.Json.Serialization;

namespace StudioMaster.Core.Licensing;

/// <summary>How aggressively the application enforces paid feature gates.</summary>
public enum LicenseGateMode
{
    /// <summary>
    /// As member 0, this is the value of default(LicenseGateMode).
    /// </summary>
    EvaluationOpen,
    Enforced,
    StrictPremiumTest
}

/// <summary>Licence validation outcome (native LUF2 verifier + local state).</summary>
public enum LicenseValidationStatus
{
    /// <summary>
    /// As member 0, an unset LicenseValidationStatus reads as None, never as Valid.
    /// </summary>
    None,
    Valid,
    /// <summary>Licence body is cryptographically valid; <c>versionMajor</c> update window has ended (feature bits and <c>supportEndEpochMs</c> unchanged).</summary>
    UpdatesExpiredPerpetual,
    InvalidFormat,
    InvalidSignature,
    UnsupportedProduct,
    Corrupted,
    IntegrityError,
    Revoked,
    NotFound,
    Malformed
}

/// <summary>Feature gates enforced by <see cref="ILicenseFeatureGate"/>.</summary>
public enum ProFeature
{
    /// <summary>Lossless or ordinary mastered master export.</summary>
    LosslessMasterExport,

    /// <summary>Multi-platform delivery bundle export.</summary>
    DistributionPackExport,

    /// <summary>Album-wide consistent-loudness batch export.</summary>
    AlbumBatchExport,

    /// <summary>Saving unlimited .smproj sessions (free tier expects a gate).</summary>
    UnlimitedSessionSave,

    /// <summary>ONNX vocal/percussion split and other neural accelerators.</summary>
    NeuralStemPacks
}
