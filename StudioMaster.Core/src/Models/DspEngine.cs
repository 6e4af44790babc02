/*
 * Plain data holders passed between the audio engine and its callers: facts about the loaded
 * source, loudness and level measurements, preview and export outcomes, automatic and
 * reference-based mastering suggestions, genre guesses with mix diagnostics, and EQ curve points.
 * They carry no logic, and every property is a public get/set. Most reference-type members start
 * as empty strings or empty lists, so callers can append without null checks.
 */
using System.Collections.Generic;

namespace StudioMaster.Core.Models;

public sealed class SourceInfo
{
    public uint SampleRate { get; set; }
    public ushort Channels { get; set; }
    /// <summary>
    /// Nullable so that a source whose bit depth is not reported can still be described.
    /// </summary>
    public ushort? BitDepth { get; set; }
    public double DurationSecs { get; set; }
    public ulong TotalFrames { get; set; }
    public string Format { get; set; } = string.Empty;
    public bool IsLossy { get; set; }
    public string FilePath { get; set; } = string.Empty;
    public List<string> Warnings { get; set; } = new();
}

public sealed class AnalysisReport
{
    /// <summary>
    /// Until measured, loudness values sit at -70 LUFS and level values at -120 dB. An unanalysed
    /// report therefore reads as near silence rather than 0 dB, which would mean full scale.
    /// </summary>
    public double IntegratedLufs { get; set; } = -70.0;
    public double ShortTermMaxLufs { get; set; } = -70.0;
    public double MomentaryMaxLufs { get; set; } = -70.0;
    public double SamplePeakDbfs { get; set; } = -120.0;
    public double TruePeakDbtp { get; set; } = -120.0;
    public double RmsDbfs { get; set; } = -120.0;
    /// <summary>
    /// Correlation starts at 1.0, the value for identical left and right channels.
    /// </summary>
    public double StereoCorrelation { get; set; } = 1.0;

    public List<float> SpectrumFreqsHz { get; set; } = new();
    public List<float> SpectrumDb { get; set; } = new();
    public List<float[]> WaveformPeaks { get; set; } = new();

    public double LoudnessRangeLu { get; set; }
    public double CrestFactorDb { get; set; }
    public double DcOffsetLeft { get; set; }
    public double DcOffsetRight { get; set; }
    public ulong ClippedSamples { get; set; }

    /// <summary>
    /// Declared non-null but starts as null, so whoever builds a report must assign it before
    /// anything reads through it.
    /// </summary>
    public SourceInfo SourceInfo { get; set; } = null!;
    public double ChorusStartSecs { get; set; }
    public double ChorusEndSecs { get; set; }
    public double ChorusLufs { get; set; } = -70.0;
    public List<float> ChorusSpectrumDb { get; set; } = new();
}

public sealed class PreviewAnalysisResult
{
    public AnalysisReport After { get; set; } = new();
    public double AppliedLimiterDriveDb { get; set; }
    public double AppliedSafetyTrimDb { get; set; }
    public double LoudnessMatchDeltaDb { get; set; }
}

public sealed class ExportReport
{
    public string OutputPath { get; set; } = string.Empty;
    public uint OutputSampleRate { get; set; }
    public BitDepth OutputBitDepth { get; set; }
    public ExportFormat OutputFormat { get; set; }
    public double AppliedLimiterDriveDb { get; set; }
    public double AppliedSafetyTrimDb { get; set; }
    public AnalysisReport Before { get; set; } = new();
    public AnalysisReport After { get; set; } = new();
}

public sealed class AutoMasterSuggestion
{
    public string PresetId { get; set; } = string.Empty;
    public string GenreId { get; set; } = string.Empty;
    public string CharacterId { get; set; } = "balanced";
    public MasteringParams Params { get; set; } = new();
    public double AppliedDriveDb { get; set; }
    public List<string> Notes { get; set; } = new();
}

public sealed class ReferenceMatchSuggestion
{
    public MasteringParams Params { get; set; } = new();
    /// <summary>
    /// Defaults to -14.0, the same target the spotify_standard preset uses.
    /// </summary>
    public double ReferenceLufs { get; set; } = -14.0;
    public double TargetLufsDeltaDb { get; set; }
    public List<string> Notes { get; set; } = new();
}

public sealed class GenrePrediction
{
    public string GenreId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public double Confidence { get; set; }
}

public sealed class MixDiagnosticIssue
{
    public string Code { get; set; } = string.Empty;
    /// <summary>
    /// Severity is free text defaulting to "info"; no set of allowed values is enforced here.
    /// </summary>
    public string Severity { get; set; } = "info";
    public string Detail { get; set; } = string.Empty;
    public double? FreqHz { get; set; }
    public double? ValueDb { get; set; }
}

public sealed class AiMixAnalysis
{
    public string DetectedGenreId { get; set; } = "auto";
    public string DetectedGenreName { get; set; } = string.Empty;
    public double Confidence { get; set; }
    public List<GenrePrediction> TopGenres { get; set; } = new();
    public List<MixDiagnosticIssue> Issues { get; set; } = new();
    public double ChorusStartSecs { get; set; }
    public double ChorusEndSecs { get; set; }
    /// <summary>
    /// Unlike in AnalysisReport, ChorusLufs here has no explicit default and so starts at 0.0, not
    /// -70.0.
    /// </summary>
    public double ChorusLufs { get; set; }
}

public sealed class EqCurveResponse
{
    public List<float> FreqsHz { get; set; } = new();
    public List<float> StereoDb { get; set; } = new();
    public List<float> MidDb { get; set; } = new();
    public List<float> SideDb { get; set; } = new();
}

public sealed class AudioOutputDevice
{
    public string Name { get; set; } = string.Empty;
    public bool IsDefault { get; set; }
}
