/*
 * Signs and verifies the revocation list that feeds Verify's extra revoked ids, and derives the
 * fingerprints stored in it. The list uses the same prefix, dot and Base64Url layout as a license
 * key and the same signing key. The signature covers a domain prefix plus the payload, not the
 * bare payload. Verify rejects a list with a bad signature, a schema or product mismatch, a
 * version below the caller's minimum, or an issue time too far ahead.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StudioMaster.Core.Licensing;

/// <summary>
/// Signed payload of a revocation list: a versioned set of revoked-key fingerprints.
/// </summary>
public sealed class RevocationListPayload
{
    /// <summary>
    /// These defaults are what Verify requires, so a payload created with new() passes the schema
    /// and product checks.
    /// </summary>
    public int V { get; set; } = 1;
    public string Product { get; set; } = "studiomaster";
    /// <summary>
    /// Compared against the minAcceptedVersionMs argument of Verify, which gives rollback
    /// protection when the caller passes the last accepted value.
    /// </summary>
    public long Version { get; set; }
    public List<string> Ids { get; set; } = new();
    public DateTimeOffset IssuedUtc { get; set; }
}

public sealed record RevocationVerificationResult(
    bool IsValid,
    RevocationListPayload? Payload,
    string? ErrorMessage = null);

/// <summary>
/// Signed revoked-key fingerprint list. Fingerprints are the first 128 bits of
/// SHA-256 (lowercase hex) over a domain string plus the keyId — never the raw
/// keyId itself. The <b>two</b> forms:
/// (a) revoke-all — FingerprintAll(keyId) — covers every payload under a keyId;
/// (b) single-license — FingerprintSingle(keyId, updatesUntilUtc) — revokes
///     exactly one {keyId, updatesUntilUtc} payload.
/// Signed with the same key as license keys, over a domain-prefixed payload.
/// Fail-closed: any parse/signature/schema error yields an invalid result.
/// </summary>
public static class LicenseRevocation
{
    /// <summary>
    /// Lists are recognized by this prefix alone. The license key prefixes are not accepted here.
    /// </summary>
    public const string Prefix = "SM-REV1.";
    /// <summary>
    /// This cap applies both to the trimmed list text and to the payload segment, so one list can
    /// hold many fingerprints, far more than the 4,096-character key limit allows.
    /// </summary>
    private const int MaxChars = 1_048_576;
    /// <summary>
    /// The signature covers these bytes followed by the payload, while a license key's signature
    /// covers the bare payload, so the two formats sign different bytes.
    /// </summary>
    private static readonly byte[] DomainPrefixBytes = Encoding.ASCII.GetBytes("studiomaster-revocations-v1\n");

    /// <summary>
    /// Allows for clock skew: a list issued up to 2 days after the local "now" is still accepted.
    /// </summary>
    private static readonly TimeSpan MaxFutureDrift = TimeSpan.FromDays(2);

    /// <summary>Lowercase hex of the first 16 bytes of SHA-256 over a fixed domain
    /// string plus the trimmed, upper-cased keyId (UTF-8).</summary>
    public static string FingerprintAll(string keyId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(keyId);
        // Keys that differ only in case or surrounding spaces share a fingerprint. For example, "
        // ab-1" and "AB-1" both hash "studiomaster-revoked-all:AB-1".
        return Sha256Hex128("studiomaster-revoked-all:" + keyId.Trim().ToUpperInvariant());
    }

    /// <summary>Fingerprint of one exact {keyId, updatesUntilUtc} payload. Uses
    /// Unix seconds so offset normalization of the timestamp cannot change the
    /// fingerprint.</summary>
    public static string FingerprintSingle(string keyId, DateTimeOffset updatesUntilUtc)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(keyId);
        // The date is reduced to whole Unix seconds. Two values for the same instant with
        // different offsets give the same fingerprint, and differences below one second are
        // dropped.
        return Sha256Hex128($"studiomaster-revoked:{keyId.Trim().ToUpperInvariant()}|{updatesUntilUtc.ToUnixTimeSeconds()}");
    }

    public static byte[] BuildSigningBytes(byte[] payloadBytes)
    {
        // The domain prefix comes first and the payload follows unchanged. Sign and Verify both
        // build the signed bytes through this method.
        var result = new byte[DomainPrefixBytes.Length + payloadBytes.Length];
        DomainPrefixBytes.CopyTo(result, 0);
        payloadBytes.CopyTo(result, DomainPrefixBytes.Length);
        return result;
    }

    public static string Sign(RevocationListPayload payload, ECDsa privateKey)
    {
        ArgumentNullException.ThrowIfNull(payload);
        ArgumentNullException.ThrowIfNull(privateKey);

        // Uses the same camelCase, null-omitting options as license payloads.
        var payloadBytes = JsonSerializer.SerializeToUtf8Bytes(payload, LicenseCrypto.PayloadJsonOptions);
        var signingBytes = BuildSigningBytes(payloadBytes);
        var sigBytes = privateKey.SignData(signingBytes,
            HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);

        return Prefix + LicenseCrypto.Base64UrlEncode(payloadBytes) + "." + LicenseCrypto.Base64UrlEncode(sigBytes);
    }

    public static RevocationVerificationResult Verify(
        string rawList,
        ReadOnlySpan<byte> publicKeySpki,
        DateTimeOffset? nowUtc = null,
        long minAcceptedVersionMs = 0)
    {
        if (string.IsNullOrWhiteSpace(rawList))
            return new(false, null, "Empty revocation list.");

        // Surrounding whitespace is trimmed, but whitespace inside the list is not removed the way
        // TryCompact does for keys.
        var text = rawList.Trim();
        if (text.Length > MaxChars || !text.StartsWith(Prefix, StringComparison.Ordinal))
            return new(false, null, $"Invalid revocation list prefix (expected {Prefix}).");

        var body = text[Prefix.Length..];
        var dot = body.IndexOf('.');
        // Uses the same single-dot rule as license keys, with text required on both sides.
        if (dot <= 0 || dot >= body.Length - 1 || body.IndexOf('.', dot + 1) >= 0)
            return new(false, null, "Malformed revocation list structure.");

        // The payload uses the larger list cap, while the signature stays under the key-sized cap
        // because it is only 86 characters.
        if (!TryDecodeBounded(body[..dot], out var payloadBytes) ||
            !LicenseCrypto.TryBase64UrlDecode(body[(dot + 1)..], out var sigBytes))
            return new(false, null, "Invalid Base64Url encoding in revocation list.");

        if (sigBytes.Length != 64)
            return new(false, null, "Invalid ES256 signature length.");

        var signingBytes = BuildSigningBytes(payloadBytes);
        // Verified over the prefixed bytes, so a bare payload signed by some other route fails
        // here.
        if (!LicenseCrypto.VerifySignature(signingBytes, sigBytes, publicKeySpki))
            return new(false, null, "Revocation list ES256 signature verification failed.");

        RevocationListPayload? payload;
        try
        {
            payload = JsonSerializer.Deserialize<RevocationListPayload>(payloadBytes, LicenseCrypto.PayloadJsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException)
        {
            return new(false, null, "Signed revocation list is not valid JSON.");
        }

        // The schema version and product rules are shared with license keys, and the product
        // comparison ignores case.
        if (payload is null || payload.V != LicenseCrypto.SupportedSchemaVersion ||
            !string.Equals(payload.Product, LicenseCrypto.ExpectedProduct, StringComparison.OrdinalIgnoreCase))
            return new(false, null, "Unsupported revocation list schema or product.");

        // A version equal to the minimum is accepted, so reloading the current list is not treated
        // as a rollback.
        if (payload.Version < minAcceptedVersionMs)
            return new(false, null, "Revocation list rejected: rollback to older version.");

        var now = nowUtc ?? DateTimeOffset.UtcNow;
        // For example, with now at T, a list issued at T plus 3 days is rejected and one issued at
        // T plus 1 day is accepted.
        if (payload.IssuedUtc > now + MaxFutureDrift)
            return new(false, null, "Revocation list rejected: issued too far in the future.");

        return new(true, payload);
    }

    /// <summary>Same strict Base64Url decode used for license keys, but bounded by
    /// the revocation list's own MaxChars instead of the key-sized MaxKeyChars cap,
    /// since a list payload is legitimately larger than one license key.</summary>
    private static bool TryDecodeBounded(string s, out byte[] bytes)
    {
        bytes = Array.Empty<byte>();
        if (string.IsNullOrEmpty(s) || s.Length > MaxChars)
            return false;

        foreach (var c in s)
        {
            var valid = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') ||
                        (c >= '0' && c <= '9') || c == '-' || c == '_';
            if (!valid)
                return false;
        }

        if (!Base64Url.IsValid(s.AsSpan(), out var expectedLength))
            return false;

        var buffer = new byte[expectedLength];
        if (!Base64Url.TryDecodeFromChars(s.AsSpan(), buffer, out var decoded) || decoded != expectedLength)
            return false;

        bytes = buffer;
        return true;
    }

    /// <summary>
    /// Returns the first 16 bytes of the SHA-256 hash as 32 lowercase hex characters. ToHexString
    /// produces uppercase, so the result is lowercased to give one canonical form for set lookups.
    /// </summary>
    private static string Sha256Hex128(string input)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(input));
        return Convert.ToHexString(hash.AsSpan(0, 16)).ToLowerInvariant();
    }
}
