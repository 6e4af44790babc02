namespace StudioMaster.Core.Licensing;

/// <summary>Local-only licensing state: validate / activate / clear (no network).</summary>
public interface ILicenseService
{
    /// <summary>Currently active status. Implementations should keep this in sync after any validate/activate/clear.</summary>
    LicenseStatus CurrentStatus { get; }

    /// <summary>Validates a raw license key string against the local verifier without persisting it.</summary>
    LicenseStatus ValidateKey(string? licenseKey);

    /// <summary>
    /// Validates a raw license key and, on a valid result, persists it so subsequent calls reload it.
    /// On invalid (or empty) input the previous valid activation is kept and the returned status reflects
    /// the validation error.
    /// </summary>
    LicenseStatus ActivateKey(string? licenseKey);

    /// <summary>
    /// Re-validates the license persisted on disk (if any) and refreshes <see cref="CurrentStatus"/>.
    /// Use after updating native feature-bit lists or the public key on disk.
    /// </summary>
    void ReloadFromDisk();

    /// <summary>
    /// Replace extra revoked Ed25519 key-ids with <paramref name="revokedIds"/> (empty = none), persist unchanged for valid locks
    /// (so revocation merge works offline), and reload.
    /// </summary>
    void ApplyRevokedFingerprints(IEnumerable<string> revokedIds);

    /// <summary>Removes the persisted license and returns status to Evaluation.</summary>
    void ClearLicense();
}
