using System.Runtime.CompilerServices;

// The app's stores share one application-data folder, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace StudioMaster.Tests;

/// <summary>
/// Points HOME and the XDG / APPDATA folders at a fresh temporary directory before any test runs,
/// so every store that resolves ApplicationData (…/LufsForge) writes only under it. The folders
/// must exist: .NET returns an empty ApplicationData path for a missing folder.
/// </summary>
internal static class TestEnvironment
{
    public static string Root { get; } = Path.Combine(Path.GetTempPath(), "studiomaster-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Init()
    {
        foreach (var (name, sub) in new[] { ("HOME", ""), ("XDG_CONFIG_HOME", ".config"), ("XDG_DATA_HOME", ".local/share"), ("APPDATA", "AppData/Roaming"), ("LOCALAPPDATA", "AppData/Local") })
            Environment.SetEnvironmentVariable(name, Directory.CreateDirectory(Path.Combine(Root, sub)).FullName);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
    }

    /// <summary>A new empty folder under <see cref="Root"/>.</summary>
    public static string NewDir() => Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
}
