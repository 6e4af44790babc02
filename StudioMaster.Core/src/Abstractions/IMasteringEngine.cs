/*
 * Contract for the engine behind the shell. It loads a source file and an optional reference, each
 * returning an AnalysisReport. It applies MasteringParams for live processing, preview analysis
 * and export, and drives transport, looping and device selection. The UI also polls it for meters
 * and vectorscope frames.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Abstractions;

/// <summary>Headless mastering + audio I/O used by the Avalonia shell (and tests).</summary>
public interface IMasteringEngine : IDisposable
{
    AnalysisReport LoadFile(string filePath);

    /// <summary>
    /// The reference is separate from the source, and ClearReference drops it without touching the
    /// loaded source.
    /// </summary>
    AnalysisReport LoadReference(string filePath);

    void ClearReference();

    /// <summary>
    /// Hybrid reference match: silently match source loudness and return conservative parameter edits for the
    /// caller to apply on the UI dispatcher thread.
    /// </summary>
    ReferenceMatchSuggestion MatchReference(double amount);

    /// <summary>
    /// Returns the EQ curve response for the parameters just applied, so the UI can redraw its
    /// curve from each update.
    /// </summary>
    EqCurveResponse UpdateParams(MasteringParams parameters);

    AutoMasterSuggestion AutoMaster(string presetId, string genreId, string characterId, double intensity);

    AiMixAnalysis AnalyzeAiMix();

    PreviewAnalysisResult PreviewAnalyze(MasteringParams parameters);

    ExportReport ExportMaster(MasteringParams parameters, string outputPath);

    void Play();

    void Pause();

    void Stop();

    void Seek(double seconds);

    /// <summary>
    /// Bypass switches between processed and unprocessed audio, and loudnessMatched asks for
    /// level-matched comparison.
    /// </summary>
    void SetAb(bool bypass, bool loudnessMatched);

    void SetListenMode(ListenSourceMode mode, bool loudnessMatched);

    void SetLoop(bool enabled, double startSecs, double endSecs);

    /// <summary>
    /// Meant to be polled for a snapshot of current meter values.
    /// </summary>
    LiveMeters GetLiveMeters();

    IReadOnlyList<AudioOutputDevice> ListAudioDevices();

    string SetAudioDevice(string deviceName);

    /// <summary>Recent processed stereo frames for the UI vectorscope (interleaved L,R floats, -1…1).</summary>
    int GetVectorscopeSamples(float[] interleavedLr);
}
