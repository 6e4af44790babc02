/*
 * Opens the real main window headlessly with an audio file loaded and runs every English guided
 * tour step by step. It collects each step whose target control is missing, hidden, no more than 2
 * pixels wide or high, or not placed in the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using StudioMaster.App.Composition;
using StudioMaster.App.GuidedTours;
using StudioMaster.App.Views;
using StudioMaster.Core.Projects;
using Xunit;

namespace StudioMaster.Tests;

public class MainWindowTourTests
{
    [AvaloniaFact]
    public async Task EveryTourStepPointsAtAVisibleControl()
    {
        // Preferences are saved before the view model is composed, so it starts in English with
        // telemetry off.
        var store = new UserPreferencesStore();
        var prefs = store.Load();
        prefs.TelemetryOptOut = true;
        prefs.Language = "en";
        store.Save(prefs);
        using var vm = AppCompositionRoot.CreateMainWindowViewModel();
        var window = new MainWindow { DataContext = vm, Width = 1440, Height = 900 };
        window.Show();
        await vm.LoadAudioFileAsync(TestAudio.WriteSineWav(Path.Combine(TestEnvironment.NewDir(), "mix.wav"), 220, -18, 4, 44100));
        Assert.True(vm.HasAudio, vm.StatusMessage);

        var missing = new List<string>();
        foreach (var tour in GuidedTourCatalog.GetCatalog("en"))
        {
            vm.Tour.Start(tour.Id);
            for (var i = 0; i < tour.Steps.Count; i++)
            {
                // Pending UI jobs and layout run first, so the lookup sees the target as the
                // current step left it.
                Dispatcher.UIThread.RunJobs();
                window.UpdateLayout();
                var target = window.FindControl<Control>(vm.Tour.TargetName);
                if (target is null || !target.IsEffectivelyVisible || target.Bounds.Width <= 2 || target.Bounds.Height <= 2
                    || target.TranslatePoint(default, window) is null)
                    missing.Add($"{tour.Id} step {i + 1}: {vm.Tour.TargetName}");
                vm.Tour.NextStep();
            }
        }
        window.Close();
        Assert.Empty(missing);
    }
}
