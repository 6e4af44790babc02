/*
 * Main decides software rendering in a static flag before building the app, and BuildAvaloniaApp
 * reads that flag, so Main must set it first.
 */
using System;
using System.Linq;
using Avalonia;

namespace StudioMaster.App;

internal static class Program
{
    /// <summary>
    /// Defaults to false, so BuildAvaloniaApp called without Main uses normal rendering.
    /// </summary>
    private static bool _useSoftwareRender;

    [STAThread]
    public static void Main(string[] args)
    {
        // Whole arguments match, ignoring case: "--Software-Render" counts, but
        // "--software-render=1" does not.
        _useSoftwareRender = args.Any(a => string.Equals(a, "--software-render", StringComparison.OrdinalIgnoreCase));

        if (!_useSoftwareRender)
        {
            try
            {
                var prefs = new StudioMaster.Core.Projects.UserPreferencesStore().Load();
                if (prefs.LowGpuMode)
                {
                    _useSoftwareRender = true;
                }
            }
            catch
            {
            }
        }

        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        var builder = AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();

        if (_useSoftwareRender)
        {
            // Only the Win32 platform options carry the Software mode.
            builder = builder.With(new Avalonia.Win32PlatformOptions
            {
                RenderingMode = [Avalonia.Win32RenderingMode.Software]
            });
        }

        return builder;
    }
}
