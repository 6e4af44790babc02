/*
 * Declares an attempt to open a URL that reports success as a bool.
 */
namespace StudioMaster.Core.Abstractions;

public interface IExternalLinkOpener
{
    bool TryOpenUrl(string url);
}
