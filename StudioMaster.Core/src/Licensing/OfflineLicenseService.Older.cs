/*
 * Holds the machine's license state by checking signed keys locally, either through an injected
 * native verifier or through LicenseCrypto, and turning each result into a LicenseStatus. The
 * constructor loads any stored key file at once, so CurrentStatus is ready without a separate
 * call. Activating a valid key overwrites that file, and clearing it deletes the file. Adding new
 * revoked ids re-checks the stored key, so a key revoked after activation drops back to
 * evaluation.
 */
using System.IO;
using System.Text;
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Licensing;

public sealed record LicenseStatus(
    bool IsActivated,
    LicenseValidationStatus ValidationStatus,
    LicenseEdition Edition,
    string HolderDisplay,
    string SummaryText,
    bool IsPerpetual,
    DateTimeOffset? UpdatesUntilUtc = null,
    string? ErrorMessage = null);

/// <summary>
/// Offline-first license service. Validates signed license keys entirely on
/// the client machine — no network calls. Pass the matching public-key SPKI
/// DER bytes (or rely on <see cref="LicenseCrypto.DefaultPublicKeySpki"/>
/// when none is given) to enable activation.
///
/// Activation keys are persisted to <c>license.smlic</c> in the app data
/// directory so the activation survives app restarts; <see cref="CurrentStatus"/>
/// is re-evaluated when the revoked key ids change.
/// </summary>
public sealed class OfflineLicenseService : ILicenseService
{
    /// <summary>
    /// When this is null, LicenseCrypto is given its default key, but a native verifier receives
    /// the null as is.
    /// </summary>
    private readonly byte[]? _customPublicKeySpki;
    private readonly DateTimeOffset? _appBuildUtc;
    /// <summary>
    /// Case-insensitive copy of the constructor set; it only grows, through
    /// ApplyRevokedFingerprints, and every verification call reads it.
    /// </summary>
    private readonly HashSet<string> _extraRevokedKeyIds;
    private readonly INativeLicenseVerifier? _nativeVerifier;
    private readonly string _licenseFilePath;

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
        _extraRevokedKeyIds = extraRevokedKeyIds is null
            ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            : new HashSet<string>(extraRevokedKeyIds, StringComparer.OrdinalIgnoreCase);

        string baseDir = storageDirectory ?? UserPresetStore.GetDefaultAppDataDirectory();
        _licenseFilePath = Path.Combine(baseDir, "license.smlic");

        // The stored key is validated against the revoked ids passed in above, so those ids
        // already apply to the first status.
        CurrentStatus = LoadFromDisk();
    }

    public LicenseStatus CurrentStatus { get; private set; }

    /// <summary>
    /// Ids are trimmed and blank ones skipped; the file is re-read only if at least one id was new,
    /// so adding "ab" when "AB" is already held changes nothing.
    /// </summary>
    public void ApplyRevokedFingerprints(IEnumerable<string> revokedIds)
    {
        ArgumentNullException.ThrowIfNull(revokedIds);
        var changed = false;
        foreach (string id in revokedIds)
        {
            if (string.IsNullOrWhiteSpace(id))
                continue;
            if (_extraRevokedKeyIds.Add(id.Trim()))
                changed = true;
        }

        if (changed)
            CurrentStatus = LoadFromDisk();
    }

    public LicenseStatus ValidateKey(string licenseKey)
    {
        // The native verifier, when present, takes precedence and receives the raw custom key,
        // possibly null.
        LicenseVerificationResult res = _nativeVerifier is null
            ? LicenseCrypto.Verify(licenseKey, _customPublicKeySpki ?? LicenseCrypto.DefaultPublicKeySpki, _appBuildUtc, _extraRevokedKeyIds)
            : _nativeVerifier.Verify(licenseKey, _customPublicKeySpki, _appBuildUtc, _extraRevokedKeyIds);

        return MapResultToStatus(res);
    }

    public LicenseStatus ActivateKey(string licenseKey)
    {
        LicenseStatus status = ValidateKey(licenseKey);
        // A key that fails leaves the file and CurrentStatus untouched.
        if (!status.IsActivated)
            return status;

        // The compacted form is stored when TryCompact succeeds, otherwise the trimmed input;
        // LoadFromDisk later re-validates whatever is stored.
        string? compacted = LicenseCrypto.TryCompact(licenseKey, out string c) ? c : licenseKey.Trim();

        string? dir = Path.GetDirectoryName(_licenseFilePath);
        if (!string.IsNullOrWhiteSpace(dir))
            Directory.CreateDirectory(dir);

        // Replaces any previously stored key.
        File.WriteAllText(_licenseFilePath, compacted, Encoding.UTF8);
        CurrentStatus = status;
        return status;
    }

    public void ClearLicense()
    {
        if (File.Exists(_licenseFilePath))
            File.Delete(_licenseFilePath);

        CurrentStatus = EvaluationStatus();
    }

    private LicenseStatus LoadFromDisk()
    {
        if (!File.Exists(_licenseFilePath))
            return EvaluationStatus();

        try
        {
            string raw = File.ReadAllText(_licenseFilePath, Encoding.UTF8);
            LicenseStatus status = ValidateKey(raw);
            // A stored key that no longer validates yields evaluation but keeps its error text and
            // validation status for display.
            return status.IsActivated ? status : EvaluationStatus(status.ErrorMessage, status.ValidationStatus);
        }
        catch
        {
            // Any read or verification exception falls back to a plain evaluation status with no
            // error detail.
            return EvaluationStatus();
        }
    }

    private static LicenseStatus MapResultToStatus(LicenseVerificationResult res)
    {
        if (!res.IsActive || res.Payload is null)
        {
            return EvaluationStatus(res.ErrorDetail, res.Status);
        }

        LicensePayload p = res.Payload;
        // Falls back to the key id when the payload has no holder text.
        string holderLabel = !string.IsNullOrWhiteSpace(p.Holder) ? p.Holder.Trim() : p.KeyId;
        // Years 2099 and later are shown as lifetime; an UpdatesUntilUtc of 2030-06-01 gives
        // "{edition} (updates until 2030-06-01)".
        string summary = p.UpdatesUntilUtc.Year >= 2099
            ? $"{res.EffectiveEdition} (Lifetime)"
            : $"{res.EffectiveEdition} (updates until {p.UpdatesUntilUtc:yyyy-MM-dd})";

        return new LicenseStatus(
            IsActivated: true,
            ValidationStatus: LicenseValidationStatus.Valid,
            Edition: res.EffectiveEdition,
            HolderDisplay: holderLabel,
            SummaryText: $"LufsForge {summary} — {holderLabel}",
            IsPerpetual: true,
            UpdatesUntilUtc: p.UpdatesUntilUtc,
            ErrorMessage: null);
    }

    /// <summary>
    /// Shared fallback for no key, a rejected key, or a read failure; callers may pass through the
    /// verifier's error and status.
    /// </summary>
    private static LicenseStatus EvaluationStatus(
        string? error = null,
        LicenseValidationStatus validationStatus = LicenseValidationStatus.None) =>
        new(
            IsActivated: false,
            ValidationStatus: validationStatus,
            Edition: LicenseEdition.Evaluation,
            HolderDisplay: "Evaluation Pro",
            SummaryText: "LufsForge V2 — Pro Evaluation (100% Local, ES256 Native Gate)",
            IsPerpetual: false,
            UpdatesUntilUtc: null,
            ErrorMessage: error);
}
