/*
 * Defines the audio engine the rest of the code drives. It covers loading a track and an optional
 * reference, pushing processing parameters, analysis and auto-master suggestions, export, playback
 * and listening controls, live meters and output-device choice. Being IDisposable, it must be
 * released by its owner. The album batch uses only LoadFile followed by ExportMaster.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Abstractions;

public interface IMasteringEngine : IDisposable
{
    AnalysisReport LoadFile(string filePath);

    AnalysisReport LoadReference(string filePath);

    void ClearReference();

    ReferenceMatchSuggestion MatchReference(double amount);

    EqCurveResponse UpdateParams(MasteringParams parameters);

    AutoMasterSuggestion AutoMaster(string presetId, string genreId, string characterId, double intensity);

    AiMixAnalysis AnalyzeAiMix();

    PreviewAnalysisResult PreviewAnalyze(MasteringParams parameters);

    ExportReport ExportMaster(MasteringParams parameters, string outputPath);

    void Play();

    void Pause();

    void Stop();

    void Seek(double seconds);

    void SetAb(bool bypass, bool loudnessMatched);

    void SetListenMode(ListenSourceMode mode, bool loudnessMatched);

    void SetLoop(bool enabled, double startSecs, double endSecs);

    LiveMeters GetLiveMeters();

    IReadOnlyList<AudioOutputDevice> ListAudioDevices();

    string SetAudioDevice(string deviceName);

    int GetVectorscopeSamples(float[] interleavedLr);
}
