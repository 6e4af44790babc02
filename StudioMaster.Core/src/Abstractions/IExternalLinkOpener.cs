/*
 * Contract for asking the host to open a URL. TryOpenUrl returns whether that succeeded.
 */
using StudioMaster.Core.Models;
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Abstractions;

/// <summary>Open user-selected https URLs (Help → updates, pricing, etc.) without pulling Avalonia into Core.</summary>
public interface IExternalLinkOpener
{
    bool TryOpenUrl(string url);
}
