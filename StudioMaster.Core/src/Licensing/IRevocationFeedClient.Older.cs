/*
 * Fetches the raw revocation feed text from a given URI, asynchronously and cancellably.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace StudioMaster.Core.Licensing;

public interface IRevocationFeedClient
{
    Task<string> FetchRawFeedAsync(Uri feedUri, CancellationToken cancellationToken = default);
}
