/*
 * Opens only absolute HTTPS URLs through the system shell, reporting success or failure as a bool
 * instead of throwing.
 */
using System.Diagnostics;
using StudioMaster.Core.Abstractions;

namespace StudioMaster.App.Services;

/// <summary>
/// Default <see cref="IExternalLinkOpener"/>: hands an HTTPS URL to the OS's own
/// handler via <see cref="Process.Start"/> + <c>UseShellExecute = true</c>.
/// </summary>
public sealed class OsExternalLinkOpener : IExternalLinkOpener
{
    public bool TryOpenUrl(string url)
    {
        // Relative URLs and every other scheme, such as "http" or "file", are rejected before
        // anything starts.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Any exception from Process.Start is caught and reported as false.
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = uri.AbsoluteUri,
                UseShellExecute = true
            });
            return true;
        }
        catch
        {
            return false;
        }
    }
}
