/*
 * Creates the main window and its view model at desktop startup, then applies command-line options
 * in two stages: language and genre right away, and file loading, audit runs and tours only once
 * the window has opened. ParseArgs turns the argument array into five optional values. The Opened
 * handler loads audio first, so a later audit or tour sees the loaded file. An audit shuts the app
 * down and skips any tour. The view model is disposed when the desktop lifetime exits.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using StudioMaster.App.Diagnostics;
using StudioMaster.App.Composition;
using StudioMaster.App.ViewModels;

namespace StudioMaster.App;

public partial class App : Avalonia.Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var vm = AppCompositionRoot.CreateMainWindowViewModel();
            var mainWindow = new Views.MainWindow
            {
                DataContext = vm
            };

            desktop.MainWindow = mainWindow;
            // Disposing on Exit ties the view model's lifetime to the application, so it runs on a
            // normal close and after the audit's Shutdown.
            desktop.Exit += (_, _) => vm.Dispose();

            // Parse CLI args
            var (loadPath, auditDir, genreId, tourId, langCode) = ParseArgs(desktop.Args ?? Array.Empty<string>());

            // Language and genre are set before the window opens, so they are already in place
            // when it first shows.
            if (!string.IsNullOrWhiteSpace(langCode))
            {
                vm.SetLanguageByCode(langCode!);
            }

            if (genreId is not null)
            {
                vm.SelectGenreById(genreId);
            }

            mainWindow.Opened += async (_, _) =>
            {
                // Auto-load file if provided
                if (loadPath is not null && System.IO.File.Exists(loadPath))
                {
                    await vm.LoadAudioFileAsync(loadPath);
                }

                // UI audit mode
                if (auditDir is not null)
                {
                    await UiAuditRunner.RunAsync(mainWindow, vm, auditDir);
                    desktop.Shutdown();
                    return;
                }

                if (!string.IsNullOrWhiteSpace(tourId))
                {
                    await System.Threading.Tasks.Task.Delay(220);
                    vm.Tour.Start(tourId!);
                }
                else if (vm.Tour.ShouldShowWelcomeTour)
                {
                    await System.Threading.Tasks.Task.Delay(450);
                    vm.Tour.Start("quickstart");
                }
            };
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Each option takes the next argument only when one exists, so a trailing "--load" is ignored.
    /// Later values overwrite earlier ones: "a.wav --load b.wav" yields b.wav. Option names match
    /// case-insensitively, and unknown options are skipped.
    /// </summary>
    private static (string? loadPath, string? auditDir, string? genreId, string? tourId, string? langCode) ParseArgs(
        string[] args)
    {
        string? loadPath = null;
        string? auditDir = null;
        string? genreId = null;
        string? tourId = null;
        string? langCode = null;

        for (var i = 0; i < args.Length; i++)
        {
            if (string.Equals(args[i], "--load", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                loadPath = args[++i];
            }
            else if (string.Equals(args[i], "--ui-audit", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                auditDir = args[++i];
            }
            else if (string.Equals(args[i], "--genre", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                genreId = args[++i];
            }
            else if (string.Equals(args[i], "--tour", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                tourId = args[++i];
            }
            else if (string.Equals(args[i], "--lang", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                langCode = args[++i];
            }
            else if (!args[i].StartsWith('-') && System.IO.File.Exists(args[i]))
            {
                // A bare argument is used as the load path only if it doesn't start with a dash
                // and names an existing file. Otherwise it is ignored.
                loadPath = args[i];
            }
        }

        return (loadPath, auditDir, genreId, tourId, langCode);
    }
}
