/*
 * Keeps the active license as one UTF-8 file and exposes the verified result as CurrentStatus.
 * Every path that sets the status goes through ValidateKey, which hands the key, optional public
 * key, build time and a copy of the revoked-id set to the injected native verifier or to
 * LicenseCrypto; MapResultToStatus then turns the verdict into a LicenseStatus. The file is
 * re-verified at construction, on ReloadFromDisk and when new revoked ids arrive. Writers hold
 * _gate, and the nested lock taken by ValidateKey inside it does not deadlock because C# monitors
 * are reentrant.
 */
using System.IO;
using System.Text;
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Licensing;

/// <summary>
/// File-backed implementation of <see cref="ILicenseService"/>. Persists the
/// validated <c>.smlic</c> as <c>license.smlic</c> in the app data directory and
/// reloads it on construction so the engine boots in activated mode without a
/// second user prompt.
/// </summary>
public sealed class OfflineLicenseService : ILicenseService
{
    /// <summary>Full path of the persisted license file.</summary>
    private string LicenseFilePath { get; }

    /// <summary>Optional alternate SPKI; when null the bundled public key is used.</summary>
    private readonly byte[]? _customPublicKeySpki;

    /// <summary>Build timestamp passed to the verifier.</summary>
    private readonly DateTimeOffset? _appBuildUtc;

    /// <summary>Revoked key ids passed to the verifier; extended by <see cref="ApplyRevokedFingerprints"/>.</summary>
    private readonly HashSet<string> _extraRevokedKeyIds;

    /// <summary>Optional native verifier. When set, validation is delegated to it.</summary>
    private readonly INativeLicenseVerifier? _nativeVerifier;

    private readonly object _gate = new();

    public OfflineLicenseService(
        byte[]? publicKeySpkiDer = null,
        string? storageDirectory = null,
        INativeLicenseVerifier? nativeVerifier = null,
        DateTimeOffset? appBuildUtc = null,
        IReadOnlySet<string>? extraRevokedKeyIds = null)
    {
        _customPublicKeySpki = publicKeySpkiDer;
        _nativeVerifier = nativeVerifier;
        _appBuildUtc = appBuildUtc;
        // The incoming ids are copied into a new set with case-insensitive ordinal comparison, so
        // later appends never touch the caller's set and "ABC" and "abc" count as one id.
        _extraRevokedKeyIds = extraRevokedKeyIds is null
            ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            : new HashSet<string>(extraRevokedKeyIds, StringComparer.OrdinalIgnoreCase);
        var dir = storageDirectory ?? UserPresetStore.GetDefaultAppDataDirectory();
        LicenseFilePath = Path.Combine(dir, "license.smlic");
        // Must run last: LoadFromDisk goes through ValidateKey, which reads the key, verifier,
        // build time and revoked set assigned above.
        CurrentStatus = LoadFromDisk();
    }

    /// <inheritdoc />
    public LicenseStatus CurrentStatus { get; private set; }

    /// <inheritdoc />
    public void ReloadFromDisk()
    {
        lock (_gate)
        {
            CurrentStatus = LoadFromDisk();
        }
    }

    /// <inheritdoc />
    public void ApplyRevokedFingerprints(IEnumerable<string> revokedIds)
    {
        ArgumentNullException.ThrowIfNull(revokedIds);
        lock (_gate)
        {
            var appended = false;
            foreach (var id in revokedIds)
            {
                if (string.IsNullOrWhiteSpace(id))
                    continue;
                // Ids are trimmed before insertion, and Add returns false for an id already
                // present, so repeats and case variants do not trigger a reload.
                if (_extraRevokedKeyIds.Add(id.Trim()))
                    appended = true;
            }

            // The stored file is re-verified against the enlarged set only when something new was
            // added.
            if (appended)
                CurrentStatus = LoadFromDisk();
        }
    }

    /// <inheritdoc />
    public LicenseStatus ValidateKey(string licenseKey)
    {
        HashSet<string> revokedSnapshot;
        lock (_gate)
        {
            // The verifier runs outside the lock on this private copy, so concurrent
            // ApplyRevokedFingerprints calls cannot change the set mid-verification.
            revokedSnapshot = new HashSet<string>(_extraRevokedKeyIds, StringComparer.OrdinalIgnoreCase);
        }

        // The native verifier receives the custom key as given, possibly null, while the managed
        // path substitutes the bundled default key.
        var result = _nativeVerifier is not null
            ? _nativeVerifier.Verify(licenseKey, _customPublicKeySpki, _appBuildUtc, revokedSnapshot)
            : LicenseCrypto.Verify(
                licenseKey,
                _customPublicKeySpki ?? LicenseCrypto.DefaultPublicKeySpki,
                _appBuildUtc,
                revokedSnapshot);
        return MapResultToStatus(result);
    }

    /// <inheritdoc />
    public LicenseStatus ActivateKey(string licenseKey)
    {
        var status = ValidateKey(licenseKey);
        // A rejected key leaves the stored file and CurrentStatus as they were and returns the
        // failing status to the caller.
        if (!status.IsActivated)
            return status;

        // Persist compact canonical form so manual edits to the .smlic file with
        // whitespace or multiple lines do not break the next app launch.
        if (!LicenseCrypto.TryCompact(licenseKey, out var compactable))
            compactable = licenseKey.Trim();
        var compact = compactable;
        lock (_gate)
        {
            var dir = Path.GetDirectoryName(LicenseFilePath);
            if (!string.IsNullOrWhiteSpace(dir))
                Directory.CreateDirectory(dir);
            // CurrentStatus is set only after the write returns, so an I/O exception here
            // propagates with the previous status still in place.
            File.WriteAllText(LicenseFilePath, compact, Encoding.UTF8);
            CurrentStatus = status;
        }

        return status;
    }

    /// <inheritdoc />
    public void ClearLicense()
    {
        lock (_gate)
        {
            // Unlike the sibling cleanup below, a failure deleting the primary file is not caught
            // and leaves CurrentStatus unchanged.
            if (File.Exists(LicenseFilePath))
                File.Delete(LicenseFilePath);

            // Also remove a license left in a sibling StudioMaster folder.
            var currentDir = Path.GetDirectoryName(LicenseFilePath);
            var parentDir = string.IsNullOrWhiteSpace(currentDir) ? null : Directory.GetParent(currentDir)?.FullName;
            if (!string.IsNullOrWhiteSpace(parentDir))
            {
                var legacyPath = Path.Combine(parentDir, "StudioMaster", "license.smlic");
                // For example, a license at <parent>/Other/license.smlic makes this target
                // <parent>/StudioMaster/license.smlic; when the active folder is already
                // StudioMaster the two paths match and nothing extra is deleted.
                if (!string.Equals(legacyPath, LicenseFilePath, StringComparison.OrdinalIgnoreCase) &&
                    File.Exists(legacyPath))
                {
                    try
                    {
                        File.Delete(legacyPath);
                    }
                    catch
                    {
                        // Best-effort removal.
                    }
                }
            }

            CurrentStatus = EvaluationStatus();
        }
    }

    private LicenseStatus LoadFromDisk()
    {
        if (!File.Exists(LicenseFilePath))
            return EvaluationStatus();

        try
        {
            var raw = File.ReadAllText(LicenseFilePath, Encoding.UTF8);
            var status = ValidateKey(raw);
            // A stored key that fails verification still yields an evaluation snapshot, but keeps
            // the verifier's error text and status so the reason can be shown.
            return status.IsActivated ? status : EvaluationStatus(status.ErrorMessage, status.ValidationStatus);
        }
        catch
        {
            return EvaluationStatus();
        }
    }

    private static LicenseStatus MapResultToStatus(LicenseVerificationResult res)
    {
        if (!res.IsActive || res.Payload is null)
            return EvaluationStatus(res.ErrorDetail, res.Status);

        var payload = res.Payload;
        // A blank holder name falls back to the key id for both HolderDisplay and the summary
        // line.
        var holder = !string.IsNullOrWhiteSpace(payload.Holder) ? payload.Holder!.Trim() : payload.KeyId;
        var perpetual = payload.UpdatesUntilUtc.Year >= 2099;
        var seats = payload.EffectiveSeats;
        // For example, an edition E with 2 seats and a boundary before 2099 gives "E (2 seats ·
        // updates until yyyy-MM-dd)" in the English summary.
        var seatsClause = seats == 1 ? "1 seat" : $"{seats} seats";
        var edition = perpetual
            ? $"{res.EffectiveEdition} (Lifetime · {seatsClause})"
            : $"{res.EffectiveEdition} ({seatsClause} · updates until {payload.UpdatesUntilUtc:yyyy-MM-dd})";
        return new LicenseStatus(
            IsActivated: true,
            ValidationStatus: LicenseValidationStatus.Valid,
            Edition: res.EffectiveEdition,
            HolderDisplay: holder,
            SummaryText: $"LufsForge {edition} · {holder}",
            IsPerpetual: perpetual,
            UpdatesUntilUtc: payload.UpdatesUntilUtc,
            ErrorMessage: null,
            Seats: seats);
    }

    private static LicenseStatus EvaluationStatus(
        string? error = null,
        LicenseValidationStatus validationStatus = LicenseValidationStatus.None)
    {
        return new LicenseStatus(
            IsActivated: false,
            ValidationStatus: validationStatus,
            Edition: LicenseEdition.Evaluation,
            HolderDisplay: "Evaluation Pro",
            SummaryText: "LufsForge V2 · Pro Evaluation (100% Local, ES256 Native Gate)",
            IsPerpetual: false,
            ErrorMessage: error,
            Seats: 1);
    }
}
