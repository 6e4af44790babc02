/*
 * Fetches the revocation feed as text over HTTP and reports every failure as null, so callers fall
 * back to their cached list.
 */
using System.Net.Http;

namespace StudioMaster.Core.Licensing;

/// <summary>
/// Minimal HTTP client for a signed revocation feed that returns UTF-8 text.
/// </summary>
public sealed class HttpRevocationFeedClient : IRevocationFeedClient
{
    /// <summary>
    /// One static client for all instances; a request that takes more than four seconds is
    /// cancelled and surfaces as null.
    /// </summary>
    private static readonly HttpClient SharedClient = new() { Timeout = TimeSpan.FromSeconds(4) };

    public async Task<string?> FetchRawFeedAsync(Uri feedUri, CancellationToken cancellationToken = default)
    {
        try
        {
            using HttpResponseMessage resp = await SharedClient.GetAsync(feedUri, cancellationToken).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
                return null;
            return await resp.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // Catches timeouts, network errors and cancellation alike.
            return null;
        }
    }
}
