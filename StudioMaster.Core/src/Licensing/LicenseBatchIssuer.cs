/*
 * Issues signed license keys and revocation lists, and formats issued batches for resellers.
 * GenerateBatchAsync validates the request and builds one LicensePayload per sequence number. It
 * passes each payload to SignLicenseWithDigestSignerAsync, which serializes it, hashes it with
 * SHA-256 and hands only the digest to the caller's signer callback. Revocation lists go through
 * the same digest-and-sign path with their own payload and prefix. The IssuedLicenseRecord list is
 * the only input to the three formatters, which produce CSV, one key per line, or indented JSON,
 * and none of them keep state between calls.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StudioMaster.Core.Licensing;

/// <summary>Immutable row for reseller CSV / handoff (no ECDSA private material).</summary>
public sealed record IssuedLicenseRecord(
    string KeyId,
    string LicenseKey,
    string Tier,
    string Holder,
    DateTimeOffset IssuedUtc,
    DateTimeOffset UpdatesUntilUtc,
    string ResellerCode);

/// <summary>
/// Batch Path B issuance for resellers (PB, KVR, APD, ADSR, BS, …). Signs payload bytes with
/// a SHA-256 digest signer callback so the signing key can live outside this process.
/// Key IDs use the classic Path B shape: <c>{CODE}-{year4}-{seq5}</c> (e.g. PB-2025-00042).
/// Use a unique <c>ResellerCode</c> per partner storefront. <c>LF1-</c> is the signed license wire prefix only.
/// </summary>
public static class LicenseBatchIssuer
{
    /// <summary>Wraps an ES256 ECDsa signer for maintainer tooling.</summary>
    public static Func<byte[], Task<byte[]>> CreateLocalDigestSigner(ECDsa privateKey)
    {
        ArgumentNullException.ThrowIfNull(privateKey);
        // Signs the digest that was already computed rather than hashing again, and asks for the
        // fixed 64-byte r-then-s form that this class's length checks require; the returned
        // delegate captures privateKey, so the key must not be disposed while the delegate is
        // still in use.
        return digest => Task.FromResult(privateKey.SignHash(digest, DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
    }

    public static async Task<string> SignLicenseWithDigestSignerAsync(
        LicensePayload payload,
        Func<byte[], Task<byte[]>> signSha256DigestAsync)
    {
        ArgumentNullException.ThrowIfNull(payload);
        ArgumentNullException.ThrowIfNull(signSha256DigestAsync);

        // Only the digest crosses the callback boundary, while these same payloadBytes are
        // embedded in the key, so the signature covers exactly the encoded text a verifier will
        // read.
        byte[] payloadBytes = LicenseCrypto.SerializePayload(payload);
        byte[] digest = SHA256.HashData(payloadBytes);
        byte[] signature = await signSha256DigestAsync(digest).ConfigureAwait(false);
        // A signer that returns DER or any other length is rejected here, before any key string is
        // built.
        if (signature.Length != 64)
            throw new CryptographicException(
                $"Expected 64-byte IEEE P1363 ES256 signature, got {signature.Length} bytes.");

        return "LF1-"
               + LicenseCrypto.Base64UrlEncode(payloadBytes)
               + "."
               + LicenseCrypto.Base64UrlEncode(signature);
    }

    public static async Task<string> SignRevocationListWithDigestSignerAsync(
        IEnumerable<string> revokedKeyIds,
        long versionMs,
        DateTimeOffset issuedUtc,
        Func<byte[], Task<byte[]>> signSha256DigestAsync)
    {
        ArgumentNullException.ThrowIfNull(revokedKeyIds);
        ArgumentNullException.ThrowIfNull(signSha256DigestAsync);

        // Blank IDs are dropped, fingerprints are deduplicated ignoring case, then sorted
        // ordinally so the same set of IDs produces identical payload bytes whatever the input
        // order; an empty input still yields a signed list with no Ids.
        var fingerprints = revokedKeyIds
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(LicenseRevocation.FingerprintAll)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(fp => fp, StringComparer.Ordinal)
            .ToList();

        var payload = new RevocationListPayload
        {
            V = 1,
            Product = "studiomaster",
            Version = versionMs,
            IssuedUtc = issuedUtc,
            Ids = fingerprints,
        };

        byte[] payloadBytes = JsonSerializer.SerializeToUtf8Bytes(payload, LicenseCrypto.PayloadJsonOptions);
        // Unlike license keys, the digest is taken over LicenseRevocation.BuildSigningBytes of the
        // payload rather than the raw bytes, so a verifier has to rebuild the same signing bytes
        // before checking the signature.
        byte[] digest = SHA256.HashData(LicenseRevocation.BuildSigningBytes(payloadBytes));
        byte[] signature = await signSha256DigestAsync(digest).ConfigureAwait(false);
        if (signature.Length != 64)
            throw new CryptographicException(
                $"Expected 64-byte IEEE P1363 ES256 signature, got {signature.Length} bytes.");

        return "SM-REV1."
               + LicenseCrypto.Base64UrlEncode(payloadBytes)
               + "."
               + LicenseCrypto.Base64UrlEncode(signature);
    }

    public static async Task<IReadOnlyList<IssuedLicenseRecord>> GenerateBatchAsync(
        LicenseBatchRequest request,
        Func<byte[], Task<byte[]>> signSha256DigestAsync)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(signSha256DigestAsync);

        if (string.IsNullOrWhiteSpace(request.ResellerCode))
            throw new ArgumentException("ResellerCode is required (e.g. PB, KVR, APD, ADSR, BS).", nameof(request));
        // All validation runs before any signing, so a rejected request never reaches the signer.
        if (request.Count is < 1 or > 50_000)
            throw new ArgumentOutOfRangeException(nameof(request), "Batch count must be between 1 and 50,000.");
        if (request.StartSequence < 1)
            throw new ArgumentOutOfRangeException(nameof(request), "StartSequence must be >= 1.");

        // The tier is trimmed and lowercased before matching, so " Pro " is accepted and stored as
        // "pro" in both the payload and the record.
        string normalizedTier = request.Tier.Trim().ToLowerInvariant();
        switch (normalizedTier)
        {
            case "standard":
            case "pro":
            case "studio":
                break;
            default:
                throw new ArgumentException(
                    $"Unsupported license tier '{request.Tier}'. Expected standard, pro, or studio.",
                    nameof(request));
        }

        // Embed a short alphanumeric code in Key ID for support lookup and per-partner sequences.
        string code = new string(request.ResellerCode.Trim().ToUpperInvariant()
            .Where(char.IsLetterOrDigit)
            .ToArray());
        // Non-alphanumeric characters are stripped after uppercasing, so " ab-1 " becomes "AB1",
        // while a code made only of punctuation such as "--" ends up empty and is rejected.
        if (code.Length == 0)
            throw new ArgumentException("ResellerCode must contain alphanumeric characters.", nameof(request));

        DateTimeOffset issued = request.IssuedUtc ?? DateTimeOffset.UtcNow;
        // UpdateMonths is clamped, so 0 gives one month and 200 gives 120 months after issue;
        // AddMonths keeps the day of the month where it exists and otherwise uses the last day of
        // the month.
        DateTimeOffset updatesUntil = issued.AddMonths(Math.Clamp(request.UpdateMonths, 1, 120));
        // The year tag comes from the UTC form of the single issue time shared by the whole batch,
        // so an offset timestamp near midnight can carry a different year than its local date.
        int keySequenceYear = issued.UtcDateTime.Year;
        string yearTag = keySequenceYear.ToString("D4", CultureInfo.InvariantCulture);

        string holderBase = string.IsNullOrWhiteSpace(request.HolderTemplate)
            ? $"{code} Store Customer"
            : request.HolderTemplate.Trim();

        var records = new List<IssuedLicenseRecord>(request.Count);
        for (int i = 0; i < request.Count; i++)
        {
            // With StartSequence 42 and code AB1 the first ID is AB1-{year}-00042; D5 is only a
            // minimum width, so sequence 123456 prints all six digits. Nothing here compares
            // sequences with earlier batches, so the caller's StartSequence decides whether IDs
            // repeat.
            int seq = request.StartSequence + i;
            string keyId = $"{code}-{yearTag}-{seq:D5}";
            // Every {seq} token, matched case-insensitively, becomes the padded number, so
            // "Customer {SEQ}" gives "Customer 00042"; a template without the token gives every
            // key the same holder.
            string holder = holderBase.Replace("{seq}", seq.ToString("D5", CultureInfo.InvariantCulture),
                StringComparison.OrdinalIgnoreCase);

            var payload = new LicensePayload
            {
                V = 1,
                Product = "studiomaster",
                KeyId = keyId,
                Tier = normalizedTier,
                Holder = holder,
                IssuedUtc = issued,
                UpdatesUntilUtc = updatesUntil,
            };

            // Keys are signed one at a time in sequence order, so records follow sequence order,
            // and a signer failure ends the call without returning any partial batch.
            string licenseKey = await SignLicenseWithDigestSignerAsync(payload, signSha256DigestAsync).ConfigureAwait(false);
            records.Add(new IssuedLicenseRecord(
                keyId, licenseKey, normalizedTier, holder, issued, updatesUntil, code));
        }

        return records;
    }

    /// <summary>
    /// Reseller CSV: <c>key_id,license_key,tier,updates_until_utc,reseller</c> (comma-escaped).
    /// Ship alongside your storefront SKU list; copy <c>license_key</c> into the marketplace SERIALS field.
    /// </summary>
    public static string FormatResellerCsv(IReadOnlyList<IssuedLicenseRecord> records)
    {
        ArgumentNullException.ThrowIfNull(records);

        // The capacity is only an initial size estimate; longer rows just grow the builder.
        var sb = new StringBuilder(records.Count * 220 + 64);
        sb.AppendLine("key_id,license_key,tier,updates_until_utc,reseller");
        foreach (IssuedLicenseRecord row in records)
        {
            sb.Append(EscapeCsv(row.KeyId)).Append(',')
              .Append(EscapeCsv(row.LicenseKey)).Append(',')
              .Append(EscapeCsv(row.Tier)).Append(',')
              .Append(row.UpdatesUntilUtc.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))
              .Append(',')
              .AppendLine(EscapeCsv(row.ResellerCode));
        }

        return sb.ToString();
    }

    /// <summary>One bare license key per line (<c>LF1-</c> signed wire prefix) — paste into portal License Keys when bulk-importing.</summary>
    public static string FormatSerialsTxt(IReadOnlyList<IssuedLicenseRecord> records)
    {
        ArgumentNullException.ThrowIfNull(records);

        var sb = new StringBuilder(records.Count * 180);
        foreach (IssuedLicenseRecord row in records)
            sb.AppendLine(row.LicenseKey);

        return sb.ToString();
    }

    /// <summary>Machine-readable handoff sheet (JSON array).</summary>
    public static string FormatManifestJson(IReadOnlyList<IssuedLicenseRecord> records)
    {
        ArgumentNullException.ThrowIfNull(records);
        // Unlike the CSV, the JSON includes holder and issue time, with camelCase property names.
        return JsonSerializer.Serialize(records, ManifestJsonOptions);
    }

    private static readonly JsonSerializerOptions ManifestJsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private static string EscapeCsv(string value)
    {
        // A field is quoted only when it holds a comma, quote or line break, with inner quotes
        // doubled, so a"b becomes "a""b"; all other values pass through unchanged.
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
            return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
        return value;
    }
}
