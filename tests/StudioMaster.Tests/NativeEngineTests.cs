/*
 * Drives StudioMasterEngine and NativeLicenseVerifier through their public calls. Sine files from
 * TestAudio are loaded, measured, analysed and exported, and the returned reports are compared
 * with the level, frequency and format each file was written with. Each test creates and disposes
 * its own engine and loads a file before any call that needs audio; the error test shows which
 * calls work without one.
 */
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;
using StudioMaster.NativeInterop;
using Xunit;

namespace StudioMaster.Tests;

/// <summary>
/// The engine as AppCompositionRoot.CreateNativeEngine creates it, over the native DSP stand-in
/// built from stubs/studio_master_dsp, on sine files written by the tests.
/// </summary>
public class NativeEngineTests
{
    [Fact]
    public void ALoadedSineMeasuresTheLevelItWasWrittenWith()
    {
        using var engine = new StudioMasterEngine();
        // A 5-second 1 kHz sine at −18 dBFS and 48 kHz.
        var report = engine.LoadFile(TestAudio.WriteSineWav(Path.Combine(TestEnvironment.NewDir(), "sine.wav"), 1000, -18, 5, 48000));

        Assert.Equal(-18, report.IntegratedLufs, 0.2);
        Assert.Equal(-18, report.SamplePeakDbfs, 0.05);
        Assert.Equal(-18, report.TruePeakDbtp, 0.1);
        // The loudest spectrum bin, looked up by index in the parallel frequency list, must lie
        // near 1 kHz.
        Assert.InRange(report.SpectrumFreqsHz[report.SpectrumDb.IndexOf(report.SpectrumDb.Max())], 900, 1100);
        // Matches the writer's 16-bit stereo header and the 5 s of frames it wrote.
        Assert.Equal((48000u, (ushort)2, (ushort?)16, 5.0), (report.SourceInfo.SampleRate, report.SourceInfo.Channels, report.SourceInfo.BitDepth, report.SourceInfo.DurationSecs));
        Assert.Empty(report.SourceInfo.Warnings);
    }

    [Theory]
    [InlineData(ExportFormat.Wav, null, BitDepth.Pcm16, BitDepth.Pcm16)]
    [InlineData(ExportFormat.Flac, 48000, BitDepth.Float32, BitDepth.Pcm24)] // FLAC holds no float: written as 24-bit
    public void AnExportMeetsTheTargetLoudnessUnderTheCeiling(ExportFormat format, int? targetSampleRate, BitDepth asked, BitDepth written)
    {
        using var engine = new StudioMasterEngine();
        var dir = TestEnvironment.NewDir();
        engine.LoadFile(TestAudio.WriteSineWav(Path.Combine(dir, "in.wav"), 1000, -24, 4, 44100));
        var p = new MasteringParams
        {
            LimiterTargetLufs = -12, LimiterCeilingDbtp = -1, ExportBitDepth = asked,
            ExportFormat = format, TargetSampleRate = (uint?)targetSampleRate,
        };

        // The file name takes the enum name as its extension, for example out.Flac.
        var report = engine.ExportMaster(p, Path.Combine(dir, "out." + format));

        // "After" is measured on the written file.
        var rate = (uint)(targetSampleRate ?? 44100);
        Assert.Equal(-12, report.After.IntegratedLufs, 0.5);
        Assert.True(report.After.TruePeakDbtp < -1, $"true peak {report.After.TruePeakDbtp}");
        // The written format is the upper-cased enum name, and the bit depth reported on the file
        // is 16 for Pcm16 and 24 otherwise.
        Assert.Equal((rate, rate, format.ToString().ToUpperInvariant(), (ushort?)(written == BitDepth.Pcm16 ? 16 : 24), written),
            (report.OutputSampleRate, report.After.SourceInfo.SampleRate, report.After.SourceInfo.Format, report.After.SourceInfo.BitDepth, report.OutputBitDepth));
        Assert.Equal(4, report.After.SourceInfo.DurationSecs, 0.01);
        // Before is measured on the loaded source, which was written at −24 dBFS.
        Assert.Equal(-24, report.Before.IntegratedLufs, 0.2);
    }

    [Fact]
    public void TheAiGenreFollowsTheSpectrum()
    {
        using var engine = new StudioMasterEngine();
        var dir = TestEnvironment.NewDir();
        engine.LoadFile(TestAudio.WriteSineWav(Path.Combine(dir, "bass.wav"), 60, -18, 5, 48000));
        // AnalyzeAiMix works on whichever file was loaded last.
        var bass = engine.AnalyzeAiMix();
        engine.LoadFile(TestAudio.WriteSineWav(Path.Combine(dir, "bright.wav"), 8000, -18, 5, 48000));
        var bright = engine.AnalyzeAiMix();

        // A 60 Hz sine lies nearest a genre with the most low end, an 8 kHz one a genre with the most air.
        Assert.Equal(("dnb_dubstep", "trance_edm"), (bass.DetectedGenreId, bright.DetectedGenreId));
        // The detected genre is the first entry of TopGenres.
        Assert.Equal(bass.DetectedGenreId, bass.TopGenres[0].GenreId);
        Assert.Contains(GenreProfiles.AllEnglish, g => g.Id == bright.DetectedGenreId && g.Name == bright.DetectedGenreName);
    }

    [Fact]
    public void CallsWithoutAudioOrOnAnUnreadableFileFailWithTheLibraryMessage()
    {
        using var engine = new StudioMasterEngine();
        // The app sends its params at start-up, before any file is loaded.
        Assert.Equal(128, engine.UpdateParams(new MasteringParams()).FreqsHz.Count);
        Assert.Equal("No audio file loaded.", Assert.Throws<NativeEngineException>(() => engine.PreviewAnalyze(new MasteringParams())).Message);
        Assert.Equal("No audio file loaded.", Assert.Throws<NativeEngineException>(engine.Play).Message);

        var bad = Path.Combine(TestEnvironment.NewDir(), "bad.wav");
        File.WriteAllText(bad, "not audio");
        // A file that is not audio fails with a message starting with its quoted path.
        Assert.StartsWith($"Cannot read audio file '{bad}'", Assert.Throws<NativeEngineException>(() => engine.LoadFile(bad)).Message);
    }

    [Fact]
    public void TheLicenceAndRevocationEntryPointsRefuse()
    {
        var verifier = new NativeLicenseVerifier();

        var licence = verifier.Verify("SM1-any.key");
        var list = verifier.VerifyRevocationList("""{"v":1,"ids":[]}""");

        // Both refuse and give no payload; the revocation list is not accepted even with an empty
        // id list.
        Assert.Equal((LicenseValidationStatus.InvalidSignature, null), (licence.Status, licence.Payload));
        Assert.Equal((false, null), (list.IsValid, list.Payload));
        Assert.Contains("stand-in", list.ErrorMessage);
    }
}
