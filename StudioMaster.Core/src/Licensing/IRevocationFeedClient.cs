/*
 * Contract for fetching a revocation feed as raw text from a URI, asynchronously and with
 * cancellation. Parsing and verification happen elsewhere, on the returned string.
 */
using System.Net.Http;
using System.Text.Json;

namespace StudioMaster.Core.Licensing;

/// <summary>
/// Pluggable HTTP fetch surface for an LUF2 revocation list endpoint (ETag-friendly).
/// </summary>
public interface IRevocationFeedClient
{
    Task<string?> FetchRawFeedAsync(Uri feedUri, CancellationToken cancellationToken = default);
}
