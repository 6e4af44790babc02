/*
 * Keeps the revoked key id list current: it verifies a cached copy from disk and, when a feed
 * address is given, a freshly downloaded copy. The highest accepted version is held in memory and
 * raised by each accepted document. Any newer download must be checked against that version before
 * it is trusted. A download that is missing or fails verification never replaces the cache, and
 * the caller then gets the cached result.
 */
using System.IO;
using System.Text;
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Licensing;

public sealed record RevocationSyncResult(bool Updated, long VersionMs, IReadOnlyList<string> RevokedFingerprints);

/// <summary>
/// Pulls the signed revocation list from a remote feed, verifies it,
/// persists it under AppData, and returns the revoked key ids.
/// </summary>
public sealed class RevocationSyncService
{
    private readonly byte[]? _publicKeySpkiDer;
    private readonly INativeLicenseVerifier? _nativeVerifier;
    private readonly IRevocationFeedClient _feedClient;
    private readonly string _cacheFilePath;
    /// <summary>
    /// Starts at zero per instance and is primed by LoadCached; it is never persisted separately
    /// from the cached document.
    /// </summary>
    private long _highestAcceptedVersionMs;

    public RevocationSyncService(
        byte[]? publicKeySpkiDer = null,
        string? storageDirectory = null,
        INativeLicenseVerifier? nativeVerifier = null,
        IRevocationFeedClient? feedClient = null)
    {
        _publicKeySpkiDer = publicKeySpkiDer;
        _nativeVerifier = nativeVerifier;
        _feedClient = feedClient ?? new HttpRevocationFeedClient();
        string baseDir = storageDirectory ?? UserPresetStore.GetDefaultAppDataDirectory();
        _cacheFilePath = Path.Combine(baseDir, "revocations.smrev");
    }

    /// <summary>
    /// Loads the last cached revocation document (if any) and primes the monotonic version counter.
    /// Does not use the network.
    /// </summary>
    public RevocationSyncResult LoadCached(DateTimeOffset? nowUtc = null)
    {
        if (!File.Exists(_cacheFilePath))
            return new RevocationSyncResult(false, 0L, Array.Empty<string>());

        try
        {
            string raw = File.ReadAllText(_cacheFilePath, Encoding.UTF8);
            // A minimum of zero means any validly signed cached document is accepted, whatever its
            // version.
            RevocationVerificationResult v = VerifyRaw(raw, nowUtc, minVersionMs: 0L);
            if (!v.IsValid || v.Payload is null)
                return new RevocationSyncResult(false, 0L, Array.Empty<string>());

            // Max keeps a higher version that was accepted earlier in this instance from being
            // lowered by an older file.
            _highestAcceptedVersionMs = Math.Max(_highestAcceptedVersionMs, v.Payload.Version);
            return new RevocationSyncResult(false, v.Payload.Version, v.Payload.Ids);
        }
        catch
        {
            return new RevocationSyncResult(false, 0L, Array.Empty<string>());
        }
    }

    /// <summary>
    /// Opportunistic refresh: downloads the feed if <paramref name="feedUri"/> is non-null, verifies,
    /// enforces monotonic versions (rollback resistance), caches, and returns the verified id list.
    /// </summary>
    public async Task<RevocationSyncResult> SyncOpportunisticAsync(
        Uri? feedUri,
        DateTimeOffset? nowUtc = null,
        CancellationToken cancellationToken = default)
    {
        // Runs first so the version floor reflects the cache before the download is judged.
        RevocationSyncResult cached = LoadCached(nowUtc);
        if (feedUri is null)
            return cached;

        string? raw = await _feedClient.FetchRawFeedAsync(feedUri, cancellationToken).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(raw))
            return cached;

        // The download must pass the version floor set by the cache or by earlier syncs; a
        // rejected one leaves the cache untouched.
        RevocationVerificationResult verified = VerifyRaw(raw, nowUtc, _highestAcceptedVersionMs);
        if (!verified.IsValid || verified.Payload is null)
            return cached;

        _highestAcceptedVersionMs = verified.Payload.Version;

        string? dir = Path.GetDirectoryName(_cacheFilePath);
        if (!string.IsNullOrWhiteSpace(dir))
            Directory.CreateDirectory(dir);

        // The raw signed text is stored, so LoadCached re-verifies it on the next start rather
        // than trusting parsed ids.
        await File.WriteAllTextAsync(_cacheFilePath, raw.Trim(), Encoding.UTF8, cancellationToken).ConfigureAwait(false);
        return new RevocationSyncResult(true, verified.Payload.Version, verified.Payload.Ids);
    }

    /// <summary>
    /// Uses the same verifier choice as the license service: native when injected, otherwise
    /// LicenseRevocation with the default key when none was given.
    /// </summary>
    private RevocationVerificationResult VerifyRaw(
        string raw,
        DateTimeOffset? nowUtc,
        long minVersionMs)
    {
        if (_nativeVerifier is null)
        {
            return LicenseRevocation.Verify(
                raw,
                _publicKeySpkiDer ?? LicenseCrypto.DefaultPublicKeySpki,
                nowUtc,
                minVersionMs);
        }

        return _nativeVerifier.VerifyRevocationList(raw, _publicKeySpkiDer, nowUtc, minVersionMs);
    }
}
