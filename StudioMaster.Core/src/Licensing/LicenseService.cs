/*
 * Defines licence validation outcomes, editions and the licence service contract. Keys can be
 * validated or activated, revoked fingerprints applied and the licence cleared, and CurrentStatus
 * exposes the present state.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;

namespace StudioMaster.Core.Licensing;

public enum LicenseValidationStatus
{
    None,
    Valid,
    UpdatesExpiredPerpetual,
    InvalidFormat,
    InvalidSignature,
    UnsupportedProduct,
    Corrupted,
    IntegrityError,
    Revoked
}

public enum LicenseEdition
{
    Evaluation,
    Standard,
    Pro,
    Studio
}

public interface ILicenseService
{
    LicenseStatus CurrentStatus { get; }

    LicenseStatus ValidateKey(string licenseKey);

    LicenseStatus ActivateKey(string licenseKey);

    void ApplyRevokedFingerprints(IEnumerable<string> revokedIds);

    void ClearLicense();
}
