/*
 * Defines the license token payload and the result of verifying it, including how a verified tier
 * maps to a commercial edition.
 */
using System.Text.Json;

namespace StudioMaster.Core.Licensing;

public sealed record LicenseVerificationResult(
    LicenseValidationStatus Status,
    LicensePayload? Payload = null,
    string? ErrorDetail = null)
{
    /// <summary>
    /// Only Valid counts as active; an UpdatesExpiredPerpetual result is reported by
    /// IsPerpetualExpired but is not active, so EffectiveEdition gives Evaluation for it.
    /// </summary>
    public bool IsActive => Status == LicenseValidationStatus.Valid;

    public bool IsPerpetualExpired => Status == LicenseValidationStatus.UpdatesExpiredPerpetual;

    /// <summary>
    /// Commercial SKU class. "standard" and "studio" tier values map directly; the
    /// "pro" tier and any unknown value both fall through to Pro, so an unrecognised
    /// tier still unlocks the full engine bundle.
    /// Any result that is not Valid, or has no payload, maps to Evaluation.
    /// </summary>
    public LicenseEdition EffectiveEdition =>
        IsActive && Payload is not null
            ? Payload.Tier.ToLowerInvariant() switch
            {
                "standard" => LicenseEdition.Standard,
                "studio" => LicenseEdition.Studio,
                _ => LicenseEdition.Pro,
            }
            : LicenseEdition.Evaluation;
}

/// <summary>
/// Payload mirroring StudioMaster v2 token layout.
/// </summary>
public sealed class LicensePayload
{
    public int V { get; set; } = 1;

    public string Product { get; set; } = "studiomaster";

    public string KeyId { get; set; } = string.Empty;

    /// <summary>
    /// These defaults apply only when nothing sets the value; batch issuance always overwrites Tier
    /// with a validated lowercase value.
    /// </summary>
    public string Tier { get; set; } = "pro";

    /// <summary>
    /// Who this token is customised for. Helps repeat support when someone loses their key.
    /// Optional in structure but always populated by Path B batch issuance.
    /// </summary>
    public string Holder { get; set; } = string.Empty;

    public DateTimeOffset IssuedUtc { get; set; }

    /// <summary>
    /// End of the update entitlement window.
    /// </summary>
    public DateTimeOffset UpdatesUntilUtc { get; set; }

    /// <summary>
    /// GenerateBatchAsync never sets Features, so payloads issued in batches leave it null.
    /// </summary>
    public List<string>? Features { get; set; }

    /// <summary>
    /// Seats bound to the key: 3 for Studio, 2 for a lifetime Pro key, else 1 (Pro Founders,
    /// Standard).
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public int EffectiveSeats => Tier.ToLowerInvariant() switch
    {
        "studio" => 3,
        "standard" => 1,
        _ => UpdatesUntilUtc.Year >= 2099 ? 2 : 1,
    };
}
