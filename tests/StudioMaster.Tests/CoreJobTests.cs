/*
 * Tests core services that need no user interface: the localized preset, genre and character
 * catalogues and their fallbacks, QC evaluation and its markdown report, session project files,
 * user rack presets, preferences, localization, release notes, the hardware advisor and the build
 * timestamp. Tests that write files give the store under test a folder from TestEnvironment.NewDir
 * and check both what the store returns and what a second instance reads back from disk. Several
 * theories pack their expectations into compact forms, such as one letter per QC check or a tuple
 * of advisor outputs.
 */
using System.Text.Json;
using StudioMaster.Core.Ai;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.Core.Projects;
using StudioMaster.Core.QualityControl;
using StudioMaster.Core.ReleaseNotes;
using Xunit;

namespace StudioMaster.Tests;

public class CoreJobTests
{
    [Theory]
    [InlineData("fr", "Club / EDM / Master Fort", "CLASSIQUE", "Chaleureux / Analogique")]
    [InlineData("en", "Club / EDM / Loud Master", "CLASSICAL", "Warm / Analog")]
    [InlineData("es", "Club / EDM / Máster Potente", "CLÁSICA", "Cálido / Analógico")]
    public void PresetGenreAndCharacterLookupIsLocalizedAndFallsBackToTheFirstEntry(string lang, string club, string classicalTag, string analog)
    {
        // Ids match regardless of case: CLUB_commercial finds club_commercial, with its localized
        // name and a -9 LUFS target.
        var preset = PlatformPresets.GetById("CLUB_commercial", lang);
        Assert.Equal(("club_commercial", club, -9.0), (preset.Id, preset.Name, preset.TargetLufs));
        // An unknown id returns the very same instance as the first localized entry, whose id is
        // spotify_standard.
        Assert.Same(PlatformPresets.GetLocalized(lang)[0], PlatformPresets.GetById("no_such_target", lang));
        Assert.Equal("spotify_standard", PlatformPresets.GetById("no_such_target", lang).Id);
        Assert.Equal(classicalTag, GenreProfiles.GetById("classical", lang).ShortTag);
        // ambient resolves to the first genre entry, the same instance an unknown id gets.
        Assert.Same(GenreProfiles.GetLocalized(lang)[0], GenreProfiles.GetById("ambient", lang));
        Assert.Equal(analog, CharacterProfiles.GetLocalized(lang).Single(c => c.Id == "analog").Name);
        // lofi likewise resolves to balanced, and the overload without a language is used here.
        Assert.Equal("balanced", CharacterProfiles.GetById("lofi").Id);
    }

    [Fact]
    public void LanguageListsStayParallelAndAPresetSeedsItsTargetParams()
    {
        // Facts joins every field except the name, so the French, English and Spanish lists must
        // match in order and in values and may differ only in their names.
        static string Facts(PlatformPreset p) => $"{p.Id} {p.TargetLufs} {p.MaxTruePeakDbtp} {p.RecommendedSampleRate} {p.RecommendedBitDepth} {p.RecommendedDither} {p.RecommendedFormat}";
        Assert.Equal(PlatformPresets.All.Select(Facts), PlatformPresets.AllEnglish.Select(Facts));
        Assert.Equal(PlatformPresets.All.Select(Facts), PlatformPresets.AllSpanish.Select(Facts));
        Assert.Equal(17, GenreProfiles.All.Count);
        Assert.Equal(GenreProfiles.All.Select(g => g.Id), GenreProfiles.AllEnglish.Select(g => g.Id));
        Assert.Equal(GenreProfiles.All.Select(g => g.Id), GenreProfiles.AllSpanish.Select(g => g.Id));
        Assert.Equal(CharacterProfiles.All.Select(c => c.Id), CharacterProfiles.AllSpanish.Select(c => c.Id));
        Assert.Equal(CharacterProfiles.All.Select(c => c.Id), CharacterProfiles.AllEnglish.Select(c => c.Id));
        // An unsupported code such as de gets the English list instance itself.
        Assert.Same(PlatformPresets.AllEnglish, PlatformPresets.GetLocalized("de"));
        // Without a language, GetById looks in All, where pop is the third genre.
        Assert.Same(GenreProfiles.All[2], GenreProfiles.GetById("pop"));

        // CreateBaseParams copies a preset's targets into a rack: spotify_loud gives -10.5 LUFS, a
        // -2 dBTP ceiling and a 55 ms release, and cd_distributor gives 16-bit output with
        // noise-shaped TPDF dither and an 85 ms release.
        var loud = PlatformPresets.GetById("spotify_loud").CreateBaseParams();
        Assert.Equal((-10.5, -2.0, 55.0), (loud.LimiterTargetLufs, loud.LimiterCeilingDbtp, loud.LimiterReleaseMs));
        var cd = PlatformPresets.GetById("cd_distributor").CreateBaseParams();
        Assert.Equal((BitDepth.Pcm16, DitherMode.TpdfNoiseShaped, 85.0), (cd.ExportBitDepth, cd.DitherMode, cd.LimiterReleaseMs));
    }

    /// <summary>
    /// Fills only the metrics that QC reads; the defaults (correlation 0.8, 9 dB crest, no clipped
    /// samples) give all passes in the first theory row.
    /// </summary>
    private static AnalysisReport Report(double lufs, double tp, double corr = 0.8, double crest = 9.0, ulong clipped = 0) => new()
    {
        IntegratedLufs = lufs, TruePeakDbtp = tp, StereoCorrelation = corr, CrestFactorDb = crest, ClippedSamples = clipped
    };

    // Statuses in report order: Spotify, Apple Music, YouTube / Tidal, distributors, phase & dynamics.
    [Theory]
    [InlineData(-14.0, -1.5, 44100u, BitDepth.Pcm24, 0.8, 9.0, 0ul, "PPPPP")]
    [InlineData(-12.0, -1.5, 192000u, BitDepth.Pcm16, 0.1, 9.0, 0ul, "FWPWW")] // loud master needs -2 dBTP; 16-bit; odd rate; weak correlation
    [InlineData(-9.0, -0.5, 48000u, BitDepth.Pcm24, -0.2, 9.0, 3ul, "FFFFF")]
    [InlineData(-7.0, -2.0, 48000u, BitDepth.Pcm24, 0.8, 3.0, 0ul, "WWPPW")] // too loud for Spotify and Apple; low crest
    [InlineData(-45.0, -10.0, 44100u, BitDepth.Pcm24, 0.8, 3.0, 0ul, "WPPPP")] // too quiet; crest check skipped below -40 LUFS
    public void QcEvaluationPassesWarnsAndFailsPerPlatform(double lufs, double tp, uint sr, BitDepth depth, double corr, double crest, ulong clipped, string expected)
    {
        // Takes the first letter of each check's status name, in report order, so -14 LUFS at -1.5
        // dBTP, 44.1 kHz and 24-bit gives PPPPP.
        var qc = QcEvaluator.Evaluate(Report(lufs, tp, corr, crest, clipped), sr, depth, new JsonLocalizationService("en"));
        Assert.Equal(expected, string.Concat(qc.Checks.Select(c => c.Status.ToString()[0])));
        // HasFailures and HasWarnings must agree with whether any F or W letter appears.
        Assert.Equal((expected.Contains('F'), expected.Contains('W')), (qc.HasFailures, qc.HasWarnings));
    }

    [Fact]
    public void QcMarkdownReportComparesBeforeAndAfterAndListsEachCheck()
    {
        var before = Report(-20.0, -4.0);
        // This after report at 192 kHz and 16-bit matches the second theory row, so its checks are
        // FWPWW.
        var after = Report(-12.0, -1.5, corr: 0.1, clipped: 0);
        var export = new ExportReport
        {
            OutputPath = "/out/master.wav", OutputSampleRate = 192000, OutputBitDepth = BitDepth.Pcm16,
            OutputFormat = ExportFormat.Wav, AppliedLimiterDriveDb = 1.5, Before = before, After = after
        };
        var md = QcEvaluator.BuildMarkdownReport(export, QcEvaluator.Evaluate(after, 192000, BitDepth.Pcm16));

        // No source path is set on the export report, so the report prints N/A.
        Assert.Contains("- **Source** : `N/A`", md);
        Assert.Contains("`Wav` / `Pcm16` / `192000 Hz`", md);
        // The limiter drive of 1.5 is printed with a sign and two decimals.
        Assert.Contains("`+1.50 dB`", md);
        Assert.Contains("| Integrated Loudness | -20.00 LUFS | **-12.00 LUFS** |", md);
        Assert.Contains("| True Peak (4x) | -4.00 dBTP | **-1.50 dBTP** |", md);
        // Takes each line starting with "- [" and keeps its bracketed tag, so FAIL, WARN, OK,
        // WARN, WARN mirrors FWPWW in report order.
        Assert.Equal(["[FAIL]", "[WARN]", "[OK]", "[WARN]", "[WARN]"], md.Split('\n').Where(l => l.StartsWith("- [")).Select(l => l[2..(l.IndexOf(']') + 1)]));
    }

    [Fact]
    public void SessionProjectIsSavedAndLoadedBack()
    {
        var repo = new FileSessionProjectRepository();
        // The projects subfolder does not exist yet, so Save has to create it.
        var path = Path.Combine(TestEnvironment.NewDir(), "projects", "song.smproj");
        var doc = new SessionProjectDocument
        {
            AudioFilePath = "/music/song.wav", SessionName = "Song", PresetId = "cd_distributor", GenreId = "techno",
            CharacterId = "punchy", AutoMasterNotes = ["note"], Params = PlatformPresets.GetById("cd_distributor").CreateBaseParams()
        };
        doc.Params.EqBands[2].GainDb = 1.5;
        // A solo band and metadata are set so the round trip covers them too.
        doc.Params.Multiband.Bands[1].Solo = true;
        doc.Params.Metadata = new TrackMetadata { Title = "Song" };
        repo.Save(path, doc);

        // Enums are written by name under snake_case keys.
        Assert.Contains("\"export_bit_depth\": \"Pcm16\"", File.ReadAllText(path));
        // Both documents are compared as serialized JSON, so every field has to survive the save
        // and the load.
        Assert.Equal(JsonSerializer.Serialize(doc, StudioMasterJson.Options), JsonSerializer.Serialize(repo.Load(path), StudioMasterJson.Options));
    }

    [Fact]
    public void SessionLoadRestoresNullBlocksAndRejectsANullDocument()
    {
        var dir = TestEnvironment.NewDir();
        // params and auto_master_notes are null in the file; Load replaces them with an empty note
        // list and a default rack of 8 EQ bands.
        File.WriteAllText(Path.Combine(dir, "a.smproj"), """{"session_name":"A","params":null,"auto_master_notes":null}""");
        var doc = SessionProjectStore.Load(Path.Combine(dir, "a.smproj"));
        Assert.Equal(("A", 0, 8), (doc.SessionName, doc.AutoMasterNotes.Count, doc.Params.EqBands.Count));
        File.WriteAllText(Path.Combine(dir, "b.smproj"), "null");
        // A file that holds only the JSON null is rejected with InvalidDataException.
        Assert.Throws<InvalidDataException>(() => SessionProjectStore.Load(Path.Combine(dir, "b.smproj")));
    }

    [Fact]
    public void UserRackPresetIsSavedListedAndDeleted()
    {
        var dir = TestEnvironment.NewDir();
        var store = new UserPresetStore(dir);
        // Solo band, codec simulation, mono monitoring and the multiband solo must all be reset by
        // saving, while the 1.3 stereo width must be kept.
        var live = new MasteringParams { SoloEqBand = 2, CodecSimulation = CodecSimulationMode.SpotifyOgg160, MonitorMode = MonitorMode.MonoSum, StereoWidth = 1.3 };
        live.Multiband.Bands[0].Solo = true;
        var replaced = store.SavePreset("Loud", "spotify_loud", "techno", "punchy", live);
        // " loud " trimmed is the same name as Loud when case is ignored, so it replaces the first
        // preset and is stored as loud.
        store.SavePreset(" loud ", "club_commercial", "house", "analog", live);
        store.SavePreset("Soft", "spotify_standard", "pop", "balanced", new MasteringParams());

        Assert.True(File.Exists(Path.Combine(dir, "user_presets.json")));
        // A second store instance reads the file, so the order comes from disk: newest first, Soft
        // and then loud.
        var all = new UserPresetStore(dir).LoadAll();
        Assert.Equal(["Soft", "loud"], all.Select(p => p.Name));
        var loud = all[1];
        Assert.Equal(("club_commercial", "house", "analog", 1.3), (loud.PresetId, loud.GenreId, loud.CharacterId, loud.Params.StereoWidth));
        Assert.Equal((null, CodecSimulationMode.Off, MonitorMode.Studio, false), (loud.Params.SoloEqBand, loud.Params.CodecSimulation, loud.Params.MonitorMode, loud.Params.Multiband.Bands[0].Solo));
        // The caller's rack still has solo band 2, because saving clears the solo band only on its
        // clone.
        Assert.Equal(2u, live.SoloEqBand);

        // The first preset left the list when it was replaced, so deleting its id finds nothing
        // and returns false.
        Assert.False(store.DeletePreset(replaced.Id));
        // An upper-cased id still matches, because ids compare regardless of case.
        Assert.True(store.DeletePreset(loud.Id.ToUpperInvariant()));
        Assert.Equal(["Soft"], store.LoadAll().Select(p => p.Name));
    }

    [Fact]
    public void PreferencesAreSavedAndLoadedWithRecentFiles()
    {
        var dir = TestEnvironment.NewDir();
        var store = new UserPreferencesStore(dir);
        var prefs = store.Load();
        // A store over an empty folder returns defaults, with French as the language.
        Assert.Equal("fr", prefs.Language);
        prefs.Language = "es";
        prefs.LowGpuMode = true;
        prefs.CompletedTours.Add("welcome");
        // Seven paths, a to g, are added and then /M/C.WAV. The expected list has six entries: the
        // lower-case c entry is dropped as a case-insensitive duplicate, the new spelling goes
        // first, and the oldest entry, a, falls off.
        foreach (var name in "abcdefg")
            prefs.AddRecentFile($"/m/{name}.wav");
        prefs.AddRecentFile("/M/C.WAV");
        store.Save(prefs);

        var back = new UserPreferencesStore(dir).Load();
        Assert.Equal(("es", true, "welcome"), (back.Language, back.LowGpuMode, back.CompletedTours.Single()));
        Assert.Equal(["/M/C.WAV", "/m/g.wav", "/m/f.wav", "/m/e.wav", "/m/d.wav", "/m/b.wav"], back.RecentFiles);

        // Save leaves no .tmp file behind in the folder.
        Assert.Empty(Directory.GetFiles(dir, "*.tmp"));
        File.WriteAllText(Path.Combine(dir, "user_prefs.json"), "{ broken");
        // A corrupt preferences file makes Load return the defaults again, so the language is fr.
        Assert.Equal("fr", store.Load().Language);
    }

    [Fact]
    public void LocalizationFallsBackForAMissingKeyAndAnUnknownLanguage()
    {
        var dir = TestEnvironment.NewDir();
        // The extra language file declares the code zz, a blank string and a template that refers
        // to a missing argument.
        File.WriteAllText(Path.Combine(dir, "drop-in.json"), """{"_meta.code":"zz","Test.Blank":"","Test.Bad":"{1}"}""");
        var en = new JsonLocalizationService("en");
        var englishKey = en.GetKeys("en").First();

        // The requested code is trimmed and lower-cased before it is matched.
        var zz = new JsonLocalizationService(" ZZ ", dir);
        Assert.Equal("zz", zz.CurrentLanguage);
        // A key that zz lacks falls back to the English text.
        Assert.Equal(en.GetString(englishKey), zz.GetString(englishKey));
        // The blank entry is not used, and the key itself is returned.
        Assert.Equal("Test.Blank", zz.GetString("Test.Blank"));
        Assert.Equal("No.Such.Key", en.GetString("No.Such.Key"));
        // A template whose placeholder index is out of range comes back as written instead of
        // throwing.
        Assert.Equal("{1}", zz.Format("Test.Bad", 5));

        var unknown = new JsonLocalizationService("de", dir);
        // An unknown language falls back to fr.
        Assert.Equal("fr", unknown.CurrentLanguage);
        var changes = 0;
        unknown.LanguageChanged += (_, _) => changes++;
        // SetLanguage returns false for an unknown code and raises no event; "ES " is normalized
        // to es, which raises LanguageChanged exactly once.
        Assert.False(unknown.SetLanguage("de"));
        Assert.True(unknown.SetLanguage("ES "));
        Assert.Equal(("es", 1), (unknown.CurrentLanguage, changes));
    }

    [Fact]
    public void ReleaseNotesAreListedPerLanguageNewestFirst()
    {
        Assert.Equal("2.3.1", BuildMetadata.AppVersion);
        // The app version must equal the newest version in the catalogue.
        Assert.Equal(ReleaseNotesCatalog.LatestVersion, BuildMetadata.AppVersion);
        var english = ReleaseNotesCatalog.GetForLanguage("en");
        // A regional code and an upper-case code are checked alongside English.
        foreach (var notes in new[] { ReleaseNotesCatalog.GetForLanguage("fr-CA"), english, ReleaseNotesCatalog.GetForLanguage("ES") })
        {
            Assert.Equal("v" + BuildMetadata.AppVersion, notes[0].Version);
            // Versions are parsed without their v prefix, so the order is checked by number and
            // not as text.
            var versions = notes.Select(n => Version.Parse(n.Version.TrimStart('v'))).ToList();
            Assert.Equal(versions.OrderDescending(), versions);
            Assert.Equal(notes.Select(n => n.Date).OrderDescending(StringComparer.Ordinal), notes.Select(n => n.Date));
            // Every language must list the same versions and dates as English, with the same
            // number of features and fixes for each.
            Assert.Equal(english.Select(n => (n.Version, n.Date, n.Features.Count, n.Fixes.Count)), notes.Select(n => (n.Version, n.Date, n.Features.Count, n.Fixes.Count)));
        }
        // The first French feature differs from the English one, so the lists are actually
        // translated.
        Assert.NotEqual(english[0].Features[0], ReleaseNotesCatalog.GetForLanguage("fr")[0].Features[0]);
        // An unsupported language gets the English list instance itself.
        Assert.Same(english, ReleaseNotesCatalog.GetForLanguage("de"));
    }

    [Fact]
    public void HardwareAdvisorRecommendsForThisMachine()
    {
        var profile = HardwareCapabilityAdvisor.DetectCurrentMachine();
        // Evaluating the detected hardware again gives an equal profile, so the profile depends
        // only on the hardware snapshot.
        Assert.Equal(profile, HardwareCapabilityAdvisor.Evaluate(profile.Hardware));
        Assert.True(profile.Hardware.LogicalCores >= 1 && profile.Hardware.TotalRamGb >= 1.0);
        Assert.StartsWith("Recommended", profile.GetRecommendationReason("en"));
    }

    [Theory]
    [InlineData(8, true, 16.0, 8.0, true, StemEngineMode.NeuralStudioHd, "melband_roformer_studio_hd", 2, 5)]
    [InlineData(16, true, 32.0, 0.0, false, StemEngineMode.NeuralFast, "scnet_fast_4s_fp16", 10, 42)] // HD-capable CPU still gets Fast
    [InlineData(8, true, 8.0, 2.0, false, StemEngineMode.NeuralFast, "htdemucs_v4_4s_fp16", 20, 84)]
    [InlineData(2, false, 4.0, 0.0, false, StemEngineMode.AnalyticRealtime, "", 55, 180)]
    public void HardwareAdvisorFollowsItsThresholds(int cores, bool avx2, double ramGb, double vramGb, bool gpu, StemEngineMode mode, string pack, int fastSecs, int hdSecs)
    {
        // Each row gives cores, AVX2, RAM and VRAM in GB and the GPU flag, then the expected mode,
        // model pack and estimated seconds per three-minute track for fast and HD; the second row
        // shows that 16 cores and 32 GB without a GPU still get the fast mode.
        var p = HardwareCapabilityAdvisor.Evaluate(new MachineHardwareSnapshot(cores, avx2, false, ramGb, gpu ? "GPU" : "", vramGb, gpu));
        Assert.Equal((mode, pack, fastSecs, hdSecs), (p.RecommendedMode, p.RecommendedPackId, p.EstimatedFastSecsPer3Min, p.EstimatedHdSecsPer3Min));
    }

    /// <summary>
    /// Pins LicenseCrypto.AppBuildUtc to a fixed UTC midnight value.
    /// </summary>
    [Fact]
    public void BuildDateFallsBackTo2026December10()
        => Assert.Equal(new DateTimeOffset(2026, 12, 10, 0, 0, 0, TimeSpan.Zero), LicenseCrypto.AppBuildUtc);
}
