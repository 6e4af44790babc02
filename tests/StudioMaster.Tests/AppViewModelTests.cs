/*
 * Drives the main window view model through its public properties and commands, on sine WAV files
 * written for each test. NewViewModel saves preferences before building the view model: telemetry
 * is opted out and the requested language is set. Each test then loads audio, a session or album
 * tracks and checks what the view model exposes, covering metrology, rack edits, snapshot slots
 * with undo and redo, export gating, album export, user presets and language switching. Effects
 * that land later are polled through WaitUntil rather than awaited after a fixed sleep. The
 * distribution export test skips the view model and calls the engine and export service directly.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using StudioMaster.App.Composition;
using StudioMaster.App.ViewModels;
using StudioMaster.Core.Export;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.Core.Projects;
using StudioMaster.NativeInterop;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(StudioMaster.Tests.AppViewModelTests))]

namespace StudioMaster.Tests;

/// <summary>
/// The main window's view model as AppCompositionRoot builds it, over the native stand-in, on WAV
/// files written here. Runs on Avalonia's headless dispatcher so the debounce timers tick.
/// </summary>
public class AppViewModelTests
{
    /// <summary>
    /// The assembly attribute names this class as the test application, so this builder starts the
    /// real App on the headless platform that AvaloniaFact tests need.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<StudioMaster.App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    private static MainWindowViewModel NewViewModel(string language = "en")
    {
        // Telemetry stays off: the opt-out is read from the stored preferences.
        var store = new UserPreferencesStore();
        // Loading the stored preferences first and saving them back changes only the opt-out and
        // the language and keeps every other stored setting.
        var prefs = store.Load();
        prefs.TelemetryOptOut = true;
        prefs.Language = language;
        store.Save(prefs);
        // The view model is built only after Save, so it starts in the requested language; the
        // language test relies on starting in French.
        return AppCompositionRoot.CreateMainWindowViewModel();
    }

    /// <summary>
    /// Each file goes into the folder TestEnvironment.NewDir returns for that call; the default
    /// four seconds is what the first test's duration check expects.
    /// </summary>
    private static string WriteWav(string name, double seconds = 4.0) =>
        TestAudio.WriteSineWav(Path.Combine(TestEnvironment.NewDir(), name), 220, -18, seconds, 44100);

    private static async Task WaitUntil(Func<bool> condition)
    {
        // Polls up to 100 times, 50 ms apart, so about 5 seconds in all, then asserts once more so
        // a condition still false fails the test.
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>
    /// Reduces the rack to one comparable string from the ratio, saturation switch, input trim,
    /// stereo width and every EQ band gain; settings outside these are not compared.
    /// </summary>
    private static string Rack(MainWindowViewModel vm) => string.Join("|",
        vm.CompRatio, vm.SaturationEnabled, vm.InputTrimDb, vm.StereoWidth, string.Join(",", vm.EqBands.Select(b => b.GainDb)));

    [AvaloniaFact]
    public async Task LoadingAFileFillsMetrologyQcAndWaveform()
    {
        using var vm = NewViewModel();
        // Awaiting the load means metrology, QC and both waveforms are filled before any assert
        // runs.
        await vm.LoadAudioFileAsync(WriteWav("mix.wav"));

        // The status message is the assert message, so a failed load reports its reason.
        Assert.True(vm.HasAudio, vm.StatusMessage);
        Assert.Equal("mix.wav", vm.LoadedFileName);
        // The last argument is the precision, so 4.0 is compared to one decimal place.
        Assert.Equal(4.0, vm.DurationSecs, 1);
        Assert.NotEmpty(vm.WaveformPeaks);
        Assert.NotEmpty(vm.AfterWaveformPeaks);
        Assert.EndsWith(" LUFS", vm.Metrology.BeforeLufsText);
        Assert.EndsWith(" LUFS", vm.Metrology.AfterLufsText);
        Assert.NotEqual("-", vm.Metrology.DeltaLufsText);
        Assert.Equal(5, vm.Metrology.QcChecks.Count);
        // With no metadata given, the title is expected to be the file name without its extension.
        Assert.Equal("mix", vm.MetaTitle);
    }

    [AvaloniaFact]
    public async Task ARackChangeUpdatesTheEqCurveAndThenThePreview()
    {
        using var vm = NewViewModel();
        await vm.LoadAudioFileAsync(WriteWav("mix.wav"));
        // The old curve and spectrum are kept as references so the asserts below can detect that
        // new objects replaced them.
        var curve = vm.EqCurve!;
        var after = vm.AfterSpectrumDb;

        var band = vm.EqBands[3];
        band.GainDb = 6;

        // The curve follows at once; the preview after the 180 ms analysis debounce.
        Assert.NotSame(curve, vm.EqCurve);
        // Takes the first curve point at or above band 3's frequency; a 6 dB boost must raise the
        // curve there by more than 3 dB.
        var i = vm.EqCurve!.FreqsHz.FindIndex(f => f >= band.FreqHz);
        Assert.True(vm.EqCurve.StereoDb[i] > curve.StereoDb[i] + 3);
        Assert.True(vm.CanUndo);
        // The after spectrum changes only once the analysis debounce has run, so it is polled
        // instead of checked at once.
        await WaitUntil(() => !ReferenceEquals(after, vm.AfterSpectrumDb));
    }

    [AvaloniaFact]
    public async Task AutoMasterFillsTheSlotsAndUndoRedoAndSlotsRestoreTheRack()
    {
        using var vm = NewViewModel();
        await vm.LoadAudioFileAsync(WriteWav("mix.wav"));
        var start = Rack(vm);
        // Export settings chosen just before are not the rack's to change.
        vm.ExportBitDepth = BitDepth.Pcm16;
        vm.ExportFormat = ExportFormat.Flac;
        await vm.RunAutoMasterCommand.ExecuteAsync(null);
        var primary = Rack(vm);
        Assert.NotEqual(start, primary);
        Assert.Equal((BitDepth.Pcm16, ExportFormat.Flac), (vm.ExportBitDepth, vm.ExportFormat));

        // Slots 1 and 2 must each hold a rack that differs from the primary, and returning to slot
        // 0 must bring the primary back.
        vm.SwitchSnapshotSlotCommand.Execute("1");
        var variation = Rack(vm);
        Assert.True(vm.IsSlot1Active);
        Assert.NotEqual(primary, variation);
        vm.SwitchSnapshotSlotCommand.Execute("2");
        Assert.NotEqual(variation, Rack(vm));
        vm.SwitchSnapshotSlotCommand.Execute("0");
        Assert.Equal(primary, Rack(vm));

        // The new ratio becomes a new undo step, so one undo returns to the primary rack and a
        // redo brings 7.5 back.
        vm.CompRatio = 7.5;
        vm.UndoRackCommand.Execute(null);
        Assert.Equal(primary, Rack(vm));
        Assert.True(vm.CanRedo);
        vm.RedoRackCommand.Execute(null);
        Assert.Equal(7.5, vm.CompRatio);
        // Slot 1 still holds its variation, because each slot keeps its own state and its own undo
        // and redo history.
        vm.SwitchSnapshotSlotCommand.Execute("1");
        Assert.Equal(variation, Rack(vm));
    }

    [AvaloniaFact]
    public async Task AProGatedExportOpensTheProModalWithItsReason()
    {
        using var vm = NewViewModel();
        await vm.LoadAudioFileAsync(WriteWav("mix.wav"));
        var output = Path.Combine(TestEnvironment.NewDir(), "master.wav");

        // The export is expected to be refused: the Pro modal opens, its reason doubles as the
        // status message, and no output file exists.
        await vm.ExportSingleMasterAsync(output);

        Assert.True(vm.Licensing.IsProModalOpen);
        Assert.False(string.IsNullOrWhiteSpace(vm.Licensing.ProModalReason));
        Assert.Equal(vm.Licensing.ProModalReason, vm.StatusMessage);
        Assert.False(File.Exists(output));
    }

    [Fact]
    public async Task DistributionExportWritesTheMasterItsQcReportAndAPack()
    {
        // Runs as a plain Fact because this path needs no view model and no dispatcher.
        using var engine = new StudioMasterEngine();
        engine.LoadFile(WriteWav("song.wav", 2));
        var service = new DistributionExportService(engine, new JsonLocalizationService("en"));
        var dir = TestEnvironment.NewDir();
        var rack = new MasteringParams();

        // The promo MP3 is written only where ffmpeg is installed (.ci/run installs it).
        var ffmpeg = OptionalMp3Transcoder.IsFfmpegAvailable();
        // The QC report is always an extra, and the promo MP3 is listed and written only when
        // ffmpeg was found, in that order.
        var single = await service.ExportSingleAsync(rack, Path.Combine(dir, "song_master.wav"), new SingleExportOptions(true, true, ffmpeg));
        Assert.True(File.Exists(Path.Combine(dir, "song_master.wav")));
        Assert.Equal(ffmpeg ? ["song_master.qc.md", "song_master.promo.mp3"] : new[] { "song_master.qc.md" }, single.Extras);
        Assert.Equal(ffmpeg, File.Exists(Path.Combine(dir, "song_master.promo.mp3")));
        Assert.Contains("Spotify", File.ReadAllText(Path.Combine(dir, "song_master.qc.md")));

        var pack = await service.ExportDistributionPackAsync(rack, "song", Path.Combine(dir, "pack"), includeQcReports: true);
        Assert.Equal(PlatformPresets.AllEnglish.Count, pack.ExportedCount);
        // Zip pairs the presets and the reports by position, so the reports must come back in the
        // same order as PlatformPresets.AllEnglish.
        foreach (var (preset, report) in PlatformPresets.AllEnglish.Zip(pack.Reports))
        {
            // Each master is named after the preset id; a preset that recommends FLAC with id x
            // gives song_x.flac, any other format gives song_x.wav.
            var master = Path.Combine(dir, "pack", $"song_{preset.Id}{(preset.RecommendedFormat == ExportFormat.Flac ? ".flac" : ".wav")}");
            Assert.True(File.Exists(master), master);
            Assert.True(File.Exists(Path.ChangeExtension(master, ".qc.md")));
            Assert.Equal(preset.RecommendedBitDepth, report.OutputBitDepth);
        }
    }

    [AvaloniaFact]
    public async Task TheAlbumBatchExportsTwoTracksWithTheirManifest()
    {
        using var vm = NewViewModel();
        vm.Album.AddAudioFiles([WriteWav("intro.wav", 2), WriteWav("outro.wav", 2)]);
        vm.Album.Artist = "Band";
        // Each track gets an ISRC here, and the manifest must carry the ISRC of every track.
        vm.Album.AutoAssignIsrcCommand.Execute(null);
        var dir = TestEnvironment.NewDir();

        await vm.Album.ExportAlbumAsync(dir);

        // Names join the two-digit track number, the artist and the source file name; the progress
        // text explains a missing file.
        Assert.True(File.Exists(Path.Combine(dir, "01 - Band - intro.wav")), vm.Album.ProgressText);
        Assert.True(File.Exists(Path.Combine(dir, "02 - Band - outro.qc.md")));
        Assert.True(File.Exists(Path.Combine(dir, "ALBUM_QC_REPORT.md")));
        using var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "album_manifest.json")));
        var tracks = manifest.RootElement.GetProperty("tracks");
        Assert.Equal(2, tracks.GetArrayLength());
        // The second manifest entry must carry the ISRC shown for the second track.
        Assert.Equal(vm.Album.Tracks[1].Isrc, tracks[1].GetProperty("isrc").GetString());
        // Both busy flags must be clear once the album export has finished.
        Assert.False(vm.Album.IsExporting);
        Assert.False(vm.IsBusy);
    }

    [AvaloniaFact]
    public async Task OpeningASavedSessionRestoresTheRack()
    {
        var path = Path.Combine(TestEnvironment.NewDir(), "song.smproj");
        // The session file is written before the view model exists, so everything asserted below
        // comes from loading it.
        new FileSessionProjectRepository().Save(path, new SessionProjectDocument
        {
            SessionName = "song",
            AudioFilePath = WriteWav("song.wav"),
            PresetId = "club_commercial",
            GenreId = "pop",
            Params = new MasteringParams
            {
                CompRatio = 3.5,
                StereoWidth = 1.3,
                EqPhaseMode = EqPhaseMode.LinearPhase,
                StemRebalance = new StemRebalanceConfig { Enabled = true, VocalsDb = 2 },
                Metadata = new TrackMetadata { Title = "Song", Artist = "Band" }
            }
        });
        using var vm = NewViewModel();

        await vm.LoadSessionProjectAsync(path);

        Assert.True(vm.HasAudio, vm.StatusMessage);
        Assert.Equal(("club_commercial", "pop"), (vm.SelectedPreset!.Id, vm.SelectedGenre!.Id));
        // The linear-phase EQ mode in the file shows up as EqLinearPhase being true.
        Assert.Equal((3.5, 1.3, true), (vm.CompRatio, vm.StereoWidth, vm.EqLinearPhase));
        Assert.Equal((true, 2.0), (vm.Stems.Enabled, vm.Stems.VocalsDb));
        Assert.Equal(("Song", "Band"), (vm.MetaTitle, vm.MetaArtist));
    }

    [AvaloniaFact]
    public void AUserPresetRoundTrips()
    {
        using var vm = NewViewModel();
        vm.CompRatio = 5.5;
        vm.EqBands[0].GainDb = -2;
        vm.Sessions.NewUserPresetName = "Round trip";
        vm.SaveUserPresetCommand.Execute(null);

        vm.ResetRackCommand.Execute(null);
        // Reset has to change the ratio, or restoring 5.5 afterwards would prove nothing.
        Assert.NotEqual(5.5, vm.CompRatio);
        // Applies the user preset the view model has selected; the test expects the one just saved
        // to be selected.
        vm.ApplySelectedUserPresetCommand.Execute(null);

        Assert.Equal((5.5, -2.0), (vm.CompRatio, vm.EqBands[0].GainDb));
        // A new store reads the file in the default folder, so the preset must have been written
        // to disk and not only kept in memory.
        Assert.Contains(new UserPresetStore().LoadAll(), p => p.Name == "Round trip");
    }

    [AvaloniaFact]
    public void SwitchingLanguageRelocalizesPresetsAndGenres()
    {
        using var vm = NewViewModel("fr");
        // The selection is made in French by id, so it must still be selected after the language
        // changes.
        vm.SelectedPreset = vm.Presets.Single(p => p.Id == "club_commercial");

        vm.SetLanguageByCode("en");
        Assert.Equal(PlatformPresets.AllEnglish.Select(p => p.Name), vm.Presets.Select(p => p.Name));
        Assert.Equal(GenreProfiles.AllEnglish.Select(g => g.Name), vm.Genres.Select(g => g.Name));
        // The selected preset keeps its id and now shows the English name.
        Assert.Equal("Club / EDM / Loud Master", vm.SelectedPreset!.Name);

        vm.SetLanguageByCode("es");
        Assert.Equal(PlatformPresets.AllSpanish.Select(p => p.Name), vm.Presets.Select(p => p.Name));
        Assert.Equal(GenreProfiles.AllSpanish.Select(g => g.Name), vm.Genres.Select(g => g.Name));
        // A fresh store load shows that the language change was saved to the preferences.
        Assert.Equal("es", new UserPreferencesStore().Load().Language);
    }
}
