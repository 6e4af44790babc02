/*
 * Parses and checks offline license keys and signs new ones. Verify compacts the raw text, splits
 * it into payload and signature, and checks the ES256 signature before it parses any JSON. It then
 * checks the required fields, revocation (pinned ids plus caller-supplied ids and fingerprints),
 * product, tier and update coverage, in that order, and the first failing check decides the
 * status. Sign produces the same wire layout from a payload and a private key. The strict
 * Base64Url decode, the signature check and the JSON options are shared with the revocation list
 * code.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StudioMaster.Core.Licensing;

/// <summary>
/// Offline license crypto.
///
/// Wire layout: <c>LF1-&lt;base64url(payloadUTF8)&gt;.&lt;base64url(signature)&gt;</c>
///   Signature algo : ECDSA P-256, SHA-256 (IEEE P1363 / raw r||s 64 bytes)
///   Public key     : SubjectPublicKeyInfo SPKI DER
///
/// Verification never imports a private key.
/// </summary>
public static class LicenseCrypto
{
    // ── Wire protocol ─────────────────────────────────────────────────────────

    /// <summary>Canonical key prefix.</summary>
    public const string KeyPrefix = "LF1-";

    /// <summary>Former SM1- prefix, accepted for backward compat — the signed payload's
    /// product and tier are still validated independently.</summary>
    public const string LegacyKeyPrefix = "SM1-";

    /// <summary>Product id a valid key must carry.</summary>
    public const string ExpectedProduct = "studiomaster";

    /// <summary>Payload schema version this build understands.</summary>
    public const int SupportedSchemaVersion = 1;

    /// <summary>P-256 curve OID.</summary>
    private static readonly string NistP256Oid = ECCurve.NamedCurves.nistP256.Oid.Value!;

    /// <summary>Maximum accepted key length in compact wire chars. Checked BEFORE
    /// any decoding/JSON work so an oversized string is rejected without a
    /// proportionally large allocation.</summary>
    public const int MaxKeyChars = 4096;

    /// <summary>Pre-compaction cap on the RAW input string, enforced BEFORE
    /// TryCompact's whitespace-stripping loop iterates, so a huge string made
    /// almost entirely of whitespace is rejected without iterating it.</summary>
    private const int MaxRawInputChars = 16_384;

    /// <summary>Length of a raw r||s ES256 signature.</summary>
    private const int ExpectedP256SignatureBytes = 64;

    /// <summary>Pinned public key used for offline verification: the build-embedded key
    /// when present, otherwise <see cref="DefaultPublicKeySpkiBase64"/>.</summary>
    public static byte[] DefaultPublicKeySpki { get; } = BuildMetadata.CompiledPublicKeySpkiDer ?? Convert.FromBase64String(DefaultPublicKeySpkiBase64);
    /// <summary>
    /// Read only when BuildMetadata supplies no compiled key, because the ?? in
    /// DefaultPublicKeySpki picks the compiled key first.
    /// </summary>
    public const string DefaultPublicKeySpkiBase64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEeb5mfvncu6xVoGKVzocLBwKb/NstzijZWfKBWxb4F5hIOtp3JqPEZV2k+/wOEQiI/Re0SKaFVBlcR9CP+xDUuA==";

    /// <summary>Revoked license keys (keyId values) — pinned, like the public key
    /// above. A revoked key's signature stays cryptographically valid, so this set
    /// stops it from unlocking a build.</summary>
    private static readonly HashSet<string> RevokedKeyIds = new(StringComparer.OrdinalIgnoreCase)
    {
    };

    // ── Verification ──────────────────────────────────────────────────────────

    /// <summary>
    /// Verifies a raw license key string against the given public key.
    /// </summary>
    /// <param name="rawKey">Raw key text (trimmed/whitespace-compacted defensively).</param>
    /// <param name="publicKeySpki">
    /// SubjectPublicKeyInfo DER bytes. Pass <see cref="DefaultPublicKeySpki"/> or the compiled-in pinned key.
    /// </param>
    /// <param name="appBuildUtc">Optional override for the app's embedded build date (testing/fixtures).</param>
    public static LicenseVerificationResult Verify(
        string rawKey,
        ReadOnlySpan<byte> publicKeySpki,
        DateTimeOffset? appBuildUtc = null,
        IReadOnlySet<string>? extraRevokedKeyIds = null)
    {
        // Null, empty or whitespace-only input means no key was entered, so it returns None with
        // no message rather than a format error.
        if (string.IsNullOrWhiteSpace(rawKey))
            return new(LicenseValidationStatus.None);

        // TryCompact strips all whitespace, so a pasted key broken over several lines still
        // parses. For example, " LF1-ab\n.cd " becomes "LF1-ab.cd".
        if (!TryCompact(rawKey, out var key))
            return new(LicenseValidationStatus.InvalidFormat, null,
                $"Expected {KeyPrefix}<payload>.<signature> format.");

        // Accept the canonical LF1- prefix or the former SM1- prefix (backward compat).
        // The signed payload's product and tier are still validated below.
        string body;
        // Both prefixes lead to the same body handling. The prefix is not part of the signed
        // bytes, so the prefix used has no effect on the later checks.
        if (key.StartsWith(KeyPrefix, StringComparison.Ordinal))
            body = key[KeyPrefix.Length..];
        else if (key.StartsWith(LegacyKeyPrefix, StringComparison.Ordinal))
            body = key[LegacyKeyPrefix.Length..];
        else
            return new(LicenseValidationStatus.InvalidFormat, null,
                $"Expected {KeyPrefix}<payload>.<signature> format.");
        var dot = body.IndexOf('.');
        // Requires exactly one dot with text on both sides. For example, "ab.cd" passes, while
        // ".cd", "ab." and "a.b.c" are rejected before any decoding.
        if (dot <= 0 || dot >= body.Length - 1 || body.IndexOf('.', dot + 1) >= 0)
            return new(LicenseValidationStatus.InvalidFormat, null, "Malformed key structure.");

        // Both halves go through the strict decoder, which rejects padding, '+', '/' and empty
        // segments.
        if (!TryBase64UrlDecode(body[..dot], out var payloadBytes) ||
            !TryBase64UrlDecode(body[(dot + 1)..], out var sigBytes))
            return new(LicenseValidationStatus.InvalidFormat, null, "Invalid Base64Url encoding.");

        // A raw r||s P-256 signature is two 32-byte values, which is 64 bytes or 86 Base64Url
        // characters. DER-encoded or truncated signatures stop here.
        if (sigBytes.Length != ExpectedP256SignatureBytes)
            return new(LicenseValidationStatus.InvalidSignature, null, "Invalid ES256 signature length.");

        // 2) Cryptographic proof
        if (!VerifySignature(payloadBytes, sigBytes, publicKeySpki))
            return new(LicenseValidationStatus.InvalidSignature, null, "Cryptographic signature verification failed.");

        // 3) Deserialize payload
        RawPayloadDto? dto;
        // This runs only after the signature passed, so the deserializer only ever sees bytes that
        // the key holder signed.
        try
        {
            dto = JsonSerializer.Deserialize<RawPayloadDto>(payloadBytes, PayloadJsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException)
        {
            return new(LicenseValidationStatus.Corrupted, null, "Signed payload is not valid JSON.");
        }

        // Every field the later checks depend on must be present, and the dates must not be the
        // default DateTimeOffset value. UpdatesUntilUtc may equal IssuedUtc but may not come
        // before it.
        if (dto is null ||
            dto.V != SupportedSchemaVersion ||
            string.IsNullOrWhiteSpace(dto.KeyId) ||
            string.IsNullOrWhiteSpace(dto.Product) ||
            string.IsNullOrWhiteSpace(dto.Tier) ||
            dto.IssuedUtc is null || dto.IssuedUtc == default(DateTimeOffset) ||
            dto.UpdatesUntilUtc is null || dto.UpdatesUntilUtc == default(DateTimeOffset) ||
            dto.UpdatesUntilUtc < dto.IssuedUtc)
            return new(LicenseValidationStatus.Corrupted, null, "Missing or invalid required license fields.");

        // A null Features list is allowed, but an array containing a blank or null entry marks the
        // payload as corrupted.
        if (dto.Features is not null && dto.Features.Any(string.IsNullOrWhiteSpace))
            return new(LicenseValidationStatus.Corrupted, null, "Malformed features array.");

        // The nullable DTO is mapped to the public payload. The null checks above make the ! and
        // .Value accesses non-null, and a missing Holder becomes an empty string.
        var payload = new LicensePayload
        {
            V = dto.V.Value,
            Product = dto.Product!,
            KeyId = dto.KeyId!,
            Tier = dto.Tier!,
            Holder = dto.Holder ?? string.Empty,
            IssuedUtc = dto.IssuedUtc.Value,
            UpdatesUntilUtc = dto.UpdatesUntilUtc.Value,
            Features = dto.Features,
        };

        // 4) Revocation, product and tier checks
        var revokedAllFingerprint = LicenseRevocation.FingerprintAll(payload.KeyId);
        // The single-license fingerprint includes UpdatesUntilUtc, so it only matches the exact
        // payload that was revoked. A reissued key with the same keyId but a different coverage
        // date still passes.
        var revokedSingleFingerprint = LicenseRevocation.FingerprintSingle(payload.KeyId, payload.UpdatesUntilUtc);
        // Revocation is checked before product and tier, so a revoked key reports Revoked even if
        // it would also fail those checks. The payload is returned with the result so the caller
        // can show which key was refused.
        if (RevokedKeyIds.Contains(payload.KeyId) ||
            (extraRevokedKeyIds is not null &&
             (extraRevokedKeyIds.Contains(payload.KeyId) ||
              extraRevokedKeyIds.Contains(revokedAllFingerprint) ||
              extraRevokedKeyIds.Contains(revokedSingleFingerprint))))
            return new(LicenseValidationStatus.Revoked, payload, "License key has been revoked.");

        // Product match ignores case, so "StudioMaster" passes the same as "studiomaster".
        if (!string.Equals(payload.Product, ExpectedProduct, StringComparison.OrdinalIgnoreCase))
            return new(LicenseValidationStatus.UnsupportedProduct, payload,
                $"Key is for product '{payload.Product}'.");

        // Accepted tiers: "standard", "pro" and "studio", compared case-insensitively.
        if (!string.Equals(payload.Tier, "standard", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(payload.Tier, "pro", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(payload.Tier, "studio", StringComparison.OrdinalIgnoreCase))
            return new(LicenseValidationStatus.UnsupportedProduct, payload, $"Unknown tier '{payload.Tier}'.");

        // Tests can pass a fixed build date. Otherwise the date embedded in the build is used.
        var buildUtc = appBuildUtc ?? AppBuildUtc;
        // Only builds dated after UpdatesUntilUtc are refused, and a build on that exact instant
        // still passes. For example, a key covering up to the end of one month does not unlock a
        // build made the next month.
        if (buildUtc > payload.UpdatesUntilUtc)
            return new(LicenseValidationStatus.UpdatesExpiredPerpetual, payload,
                $"License covers builds up to {payload.UpdatesUntilUtc:yyyy-MM-dd}.");

        // Reaching this point means all checks passed, and the parsed payload is returned for the
        // feature gate and the UI.
        return new(LicenseValidationStatus.Valid, payload);
    }

    // ── Key generation ────────────────────────────────────────────────────────

    public static DateTimeOffset AppBuildUtc => BuildMetadata.AppBuildUtc;

    /// <summary>
    /// Serializes a complete, already-validated payload to the UTF-8 JSON bytes that
    /// get signed. Caller must set <see cref="LicensePayload.KeyId"/> before invoking.
    /// </summary>
    public static byte[] SerializePayload(LicensePayload payload)
    {
        ArgumentNullException.ThrowIfNull(payload);
        // Serialization uses camelCase and leaves out null properties, so a payload without
        // Features has no "features" key in the signed JSON.
        return JsonSerializer.SerializeToUtf8Bytes(payload, PayloadJsonOptions);
    }

    /// <summary>Signs a pre-validated, complete <see cref="LicensePayload"/> as an LF1- key.</summary>
    public static string Sign(LicensePayload payload, ECDsa privateKey)
    {
        ArgumentNullException.ThrowIfNull(payload);
        ArgumentNullException.ThrowIfNull(privateKey);

        // Verify checks the signature over the exact decoded bytes, so it never has to reproduce
        // this serialization byte for byte.
        var payloadBytes = SerializePayload(payload);
        // The signature uses the fixed 64-byte P1363 format that Verify's length check and
        // VerifyData expect. The default DER format would fail both.
        var sigBytes = privateKey.SignData(payloadBytes,
            HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);

        // New keys always get the LF1- prefix. The legacy prefix is only ever read.
        return KeyPrefix + Base64UrlEncode(payloadBytes) + "." + Base64UrlEncode(sigBytes);
    }

    /// <summary>Throwaway test/fixture keypair when a PEM is unavailable (dev/test only).</summary>
    public static (byte[] SpkiDer, ECDsa Key) CreateTestKeyPair()
    {
        // The caller owns the returned ECDsa instance and must dispose it.
        var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var spki = key.ExportSubjectPublicKeyInfo();
        return (spki, key);
    }

    // ── Helpers ───────────────────────────────────────────────────────────────

    /// <summary>Removes all whitespace, rejecting oversized/empty inputs up front.
    /// The raw string is capped before iterating it, and the StringBuilder's
    /// capacity is bounded by MaxKeyChars.</summary>
    public static bool TryCompact(string raw, out string compact)
    {
        compact = string.Empty;
        // The raw length is capped at 16,384 before the loop, so a long run of whitespace is never
        // walked character by character.
        if (string.IsNullOrWhiteSpace(raw) || raw.Length > MaxRawInputChars)
            return false;

        // The initial capacity never exceeds MaxKeyChars, regardless of input length.
        var sb = new StringBuilder(Math.Min(raw.Length, MaxKeyChars));
        foreach (var c in raw)
        {
            if (char.IsWhiteSpace(c))
                continue;
            // Only characters that are not whitespace count toward the cap. The 4,097th such
            // character makes the method fail instead of growing the buffer.
            if (sb.Length >= MaxKeyChars)
                return false;
            sb.Append(c);
        }

        // This rejects input that contained only whitespace, even though the IsNullOrWhiteSpace
        // check above already catches such strings.
        if (sb.Length == 0)
            return false;

        compact = sb.ToString();
        return true;
    }

    /// <summary>
    /// Reports whether bytes are a complete P-256 SubjectPublicKeyInfo, using the same structural
    /// checks VerifySignature applies before it verifies anything.
    /// </summary>
    public static bool IsValidP256Spki(ReadOnlySpan<byte> spki)
    {
        if (spki.IsEmpty) return false;

        try
        {
            using var probe = ECDsa.Create();
            probe.ImportSubjectPublicKeyInfo(spki, out var bytesRead);
            // bytesRead must cover the whole span, so SPKI bytes followed by extra data are
            // rejected.
            if (bytesRead != spki.Length || probe.KeySize != 256)
                return false;
            var parameters = probe.ExportParameters(includePrivateParameters: false);
            var curve = parameters.Curve;
            // The key size alone does not identify the curve, so the named-curve OID must also
            // equal P-256.
            return curve.IsNamed &&
                   string.Equals(curve.Oid?.Value, NistP256Oid, StringComparison.Ordinal);
        }
        catch (Exception ex) when (ex is CryptographicException or PlatformNotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns false, never throws, for an empty key, a key that is not a P-256 SPKI, a bad
    /// signature or a crypto error. Both the license and revocation paths depend on this single
    /// boolean.
    /// </summary>
    internal static bool VerifySignature(byte[] payloadBytes, byte[] sigBytes, ReadOnlySpan<byte> spki)
    {
        if (spki.IsEmpty)
            return false;

        try
        {
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportSubjectPublicKeyInfo(spki, out var bytesRead);
            if (bytesRead != spki.Length || ecdsa.KeySize != 256)
                return false;
            var parameters = ecdsa.ExportParameters(includePrivateParameters: false);
            var curve = parameters.Curve;
            if (!curve.IsNamed ||
                !string.Equals(curve.Oid?.Value, NistP256Oid, StringComparison.Ordinal))
                return false;

            // The hash and signature format must match the ones used by Sign and by
            // LicenseRevocation.Sign.
            return ecdsa.VerifyData(payloadBytes, sigBytes,
                HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        }
        catch (Exception ex) when (ex is CryptographicException or PlatformNotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Shared by license payloads and revocation lists. Property names are matched
    /// case-insensitively when reading and written in camelCase.
    /// </summary>
    internal static readonly JsonSerializerOptions PayloadJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Every property is nullable, so an absent field stays null instead of turning into 0 or a
    /// default date, and the required-field check in Verify can detect it.
    /// </summary>
    private sealed class RawPayloadDto
    {
        public int? V { get; set; }
        public string? Product { get; set; }
        public string? KeyId { get; set; }
        public string? Tier { get; set; }
        public string? Holder { get; set; }
        public DateTimeOffset? IssuedUtc { get; set; }
        public DateTimeOffset? UpdatesUntilUtc { get; set; }
        public List<string>? Features { get; set; }
    }

    /// <summary>
    /// Output uses the URL-safe alphabet without padding, which is the only form TryBase64UrlDecode
    /// accepts.
    /// </summary>
    public static string Base64UrlEncode(ReadOnlySpan<byte> data) => Base64Url.EncodeToString(data);

    /// <summary>Strict Base64Url decode shared by license keys and the revocation list
    /// so both enforce the same no-padding/URL-safe-alphabet/size-capped contract.</summary>
    public static bool TryBase64UrlDecode(string s, out byte[] bytes)
    {
        bytes = Array.Empty<byte>();
        // The MaxKeyChars cap also applies to revocation signatures. Revocation payloads use their
        // own larger cap.
        if (string.IsNullOrEmpty(s) || s.Length > MaxKeyChars)
            return false;

        // The manual alphabet check rejects '=', '+', '/' and whitespace before the library
        // decoder is called.
        foreach (var c in s)
        {
            var valid = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') ||
                        (c >= '0' && c <= '9') || c == '-' || c == '_';
            if (!valid)
                return false;
        }

        // IsValid also rejects lengths that cannot be valid Base64Url, such as 5 characters, and
        // gives the exact decoded size to allocate.
        if (!Base64Url.IsValid(s.AsSpan(), out var expectedLength))
            return false;

        var buffer = new byte[expectedLength];
        // The decoded byte count must match the predicted length, otherwise the method fails and
        // bytes stays empty.
        if (!Base64Url.TryDecodeFromChars(s.AsSpan(), buffer, out var decoded) || decoded != expectedLength)
            return false;

        bytes = buffer;
        return true;
    }
}
