/*
 * Keeps a local list of revoked license ids current. RevocationSyncService reads a signed cache
 * file, optionally fetches a newer signed feed through an IRevocationFeedClient (by default the
 * HTTP client here), verifies it and, if accepted, overwrites the cache. Both paths verify through
 * VerifyRaw and return the ids in a RevocationSyncResult for the caller to merge into the license
 * service. The highest accepted version is tracked and passed as the minimum version for network
 * feeds, so a feed is judged against what is already on disk. Failures return a result rather than
 * throwing, except a failed cache write.
 */
using System.Net.Http;
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Licensing;

/// <summary>
/// Fetches a signed revocation feed document over HTTPS using GET.
/// Never throws on transport errors: callers should keep the existing
/// revocation cache when null is returned.
/// </summary>
public sealed class HttpRevocationFeedClient : IRevocationFeedClient
{
    /// <summary>
    /// One static client is reused by every call, and its 4-second timeout surfaces as an exception
    /// that the catch below turns into null.
    /// </summary>
    private static readonly HttpClient SharedClient = new()
    {
        Timeout = TimeSpan.FromSeconds(4)
    };

    /// <inheritdoc />
    public async Task<string?> FetchRawFeedAsync(Uri feedUri, CancellationToken cancellationToken = default)
    {
        try
        {
            using var resp = await SharedClient.GetAsync(feedUri, cancellationToken).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
                return null;
            return await resp.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // The catch also absorbs cancellation through the token, so a cancelled fetch returns
            // null instead of throwing.
            return null;
        }
    }
}

/// <summary>
/// Result of attempting to sync the revocation list from disk/network.
/// </summary>
public sealed record RevocationSyncResult(
    bool Updated,
    long VersionMs,
    IReadOnlyList<string> RevokedFingerprints);

/// <summary>
/// Performs local revocation cache + optional opportunistic HTTPS refresh with a version gate.
/// Network is never required to validate a license.
/// </summary>
public sealed class RevocationSyncService
{
    private readonly byte[]? _publicKeySpkiDer;
    private readonly INativeLicenseVerifier? _nativeVerifier;
    private readonly IRevocationFeedClient _feedClient;
    private readonly string _cacheFilePath;
    /// <summary>
    /// Highest version taken from the cache or an accepted feed, handed to the verifier as the
    /// minimum for the next network feed.
    /// </summary>
    private long _highestAcceptedVersionMs;

    /// <summary>
    /// Initializes the revocation cache as <c>revocations.smrev</c> in the default app data directory (or <paramref name="storageDirectory"/>).
    /// </summary>
    public RevocationSyncService(
        byte[]? publicKeySpkiDer = null,
        string? storageDirectory = null,
        INativeLicenseVerifier? nativeVerifier = null,
        IRevocationFeedClient? feedClient = null)
    {
        _publicKeySpkiDer = publicKeySpkiDer;
        _nativeVerifier = nativeVerifier;
        _feedClient = feedClient ?? new HttpRevocationFeedClient();

        var dir = storageDirectory ?? UserPresetStore.GetDefaultAppDataDirectory();
        _cacheFilePath = Path.Combine(dir, "revocations.smrev");
    }

    /// <summary>
    /// Loads the last cached signed revocation list (if any) and returns the fingerprints for merge into the license service.
    /// Offline, no network.
    /// </summary>
    public RevocationSyncResult LoadCached(DateTimeOffset? nowUtc = null)
    {
        if (!File.Exists(_cacheFilePath))
            return new RevocationSyncResult(false, 0L, Array.Empty<string>());

        try
        {
            var raw = File.ReadAllText(_cacheFilePath, System.Text.Encoding.UTF8);
            // The cache is checked with a minimum version of 0, so any correctly signed cached
            // list is accepted regardless of versions seen before.
            var verification = VerifyRaw(raw, nowUtc, minVersionMs: 0L);
            if (!verification.IsValid || verification.Payload is null)
                return new RevocationSyncResult(false, 0L, Array.Empty<string>());

            _highestAcceptedVersionMs = Math.Max(_highestAcceptedVersionMs, verification.Payload.Version);
            return new RevocationSyncResult(false, verification.Payload.Version, verification.Payload.Ids);
        }
        catch
        {
            return new RevocationSyncResult(false, 0L, Array.Empty<string>());
        }
    }

    /// <summary>
    /// Opportunistically fetches a newer signed revocation feed from HTTPS. Verifies the feed signature
    /// against the highest accepted version, persists the signed text, and returns fingerprints.
    /// Any network/verification failure returns the cached result with <see cref="RevocationSyncResult.Updated"/> false.
    /// </summary>
    public async Task<RevocationSyncResult> SyncOpportunisticAsync(
        Uri feedUri,
        DateTimeOffset? nowUtc = null,
        CancellationToken cancellationToken = default)
    {
        // Loading the cache first both supplies the fallback result and lifts the version floor to
        // the cached list's version before the feed is checked.
        var cached = LoadCached(nowUtc);
        if (feedUri is null)
            return cached;

        var raw = await _feedClient.FetchRawFeedAsync(feedUri, cancellationToken).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(raw))
            return cached;

        var verified = VerifyRaw(raw, nowUtc, minVersionMs: _highestAcceptedVersionMs);
        if (!verified.IsValid || verified.Payload is null)
            return cached;

        _highestAcceptedVersionMs = verified.Payload.Version;

        var dir = Path.GetDirectoryName(_cacheFilePath);
        if (!string.IsNullOrWhiteSpace(dir))
            Directory.CreateDirectory(dir);
        // The cache is written only after verification succeeds and is trimmed of surrounding
        // whitespace; a write failure propagates as an exception.
        await File.WriteAllTextAsync(_cacheFilePath, raw.Trim(), System.Text.Encoding.UTF8, cancellationToken).ConfigureAwait(false);

        return new RevocationSyncResult(true, verified.Payload.Version, verified.Payload.Ids);
    }

    private RevocationVerificationResult VerifyRaw(string raw, DateTimeOffset? nowUtc, long minVersionMs)
    {
        if (_nativeVerifier is null)
        {
            // Only the managed path substitutes the bundled key when none was injected, while the
            // native verifier gets the possibly null key as is.
            var key = _publicKeySpkiDer ?? LicenseCrypto.DefaultPublicKeySpki;
            return LicenseRevocation.Verify(raw, key, nowUtc, minVersionMs);
        }

        return _nativeVerifier.VerifyRevocationList(raw, _publicKeySpkiDer, nowUtc, minVersionMs);
    }
}
