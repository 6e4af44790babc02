/*
 * Opens only absolute HTTPS URLs through the OS shell. It returns false for any other input, or
 * when the process launch throws, so callers never see an exception.
 */
using System.Diagnostics;
using StudioMaster.Core.Abstractions;

namespace StudioMaster.App.Services;

/// <summary>
/// Apre URL HTTPS nel browser predefinito del sistema operativo.
/// </summary>
public sealed class OsExternalLinkOpener : IExternalLinkOpener
{
    public bool TryOpenUrl(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
            !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            return false;

        try
        {
            // Shell execution passes the normalized absolute URI to the system's default handler.
            Process.Start(new ProcessStartInfo
            {
                FileName = uri.AbsoluteUri,
                UseShellExecute = true,
            });
            return true;
        }
        catch
        {
            return false;
        }
    }
}
