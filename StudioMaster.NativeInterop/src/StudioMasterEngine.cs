/*
 * Bridges the app's mastering engine interface to a native DSP core over P/Invoke, with each call
 * passing an opaque engine handle and getting back a UTF-8 JSON envelope that ParseFfiResult turns
 * into a typed model or an exception. Every handle-based call holds a shared read lock, and
 * Dispose takes the write lock, so the handle is never released while a native call is running.
 * Settings and exports serialize MasteringParams to JSON before taking the lock. Playback
 * commands, live meters and vectorscope reads do nothing or return zeroes after disposal rather
 * than throwing, so polling code can keep running during shutdown.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Models;

namespace StudioMaster.NativeInterop;

/// <summary>
/// Implémentation C# du moteur qui dialogue avec le cœur DSP natif via P/Invoke (C-ABI).
/// </summary>
public sealed class StudioMasterEngine : IMasteringEngine, IDisposable
{
    /// <summary>
    /// Owns the native engine pointer, which is released only through Dispose.
    /// </summary>
    private readonly EngineSafeHandle _handle;
    private bool _disposed;
    /// <summary>
    /// Calls take the read lock so they can run concurrently, and Dispose takes the write lock to
    /// wait for them to drain.
    /// </summary>
    private readonly ReaderWriterLockSlim _lifetimeLock = new();

    /// <summary>
    /// Initialise le moteur DSP natif.
    /// </summary>
    /// <exception cref="NativeEngineException">Lancée si l'allocation côté natif échoue.</exception>
    public StudioMasterEngine()
    {
        var h = NativeMethods.sm_engine_create();
        // A zero pointer from the native side means allocation failed, so no handle is wrapped.
        if (h == IntPtr.Zero)
        {
            throw new NativeEngineException("Impossible d'initialiser le moteur DSP natif.");
        }

        _handle = new EngineSafeHandle(h);
    }

    /// <inheritdoc/>
    public AnalysisReport LoadFile(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        // The native side returns a JSON envelope holding the analysis, which is parsed and freed
        // inside the read lock.
        return WithHandle(h => ParseFfiResult<AnalysisReport>(NativeMethods.sm_load_file(h, filePath)));
    }

    /// <inheritdoc/>
    public AnalysisReport LoadReference(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        return WithHandle(h => ParseFfiResult<AnalysisReport>(NativeMethods.sm_load_reference(h, filePath)));
    }

    /// <inheritdoc/>
    public void ClearReference()
    {
        // After disposal this returns silently instead of throwing, like the other playback-style
        // commands.
        WithHandleNoThrow(NativeMethods.sm_clear_reference);
    }

    /// <inheritdoc/>
    public ReferenceMatchSuggestion MatchReference(double amount)
    {
        return WithHandle(h => ParseFfiResult<ReferenceMatchSuggestion>(NativeMethods.sm_match_reference(h, amount)));
    }

    /// <inheritdoc/>
    public EqCurveResponse UpdateParams(MasteringParams parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        // Serialization runs before the lock is taken, so a serialization error never touches the
        // native engine.
        var json = JsonSerializer.Serialize(parameters, StudioMasterJson.Options);
        return WithHandle(h => ParseFfiResult<EqCurveResponse>(NativeMethods.sm_update_params(h, json)));
    }

    /// <inheritdoc/>
    public AutoMasterSuggestion AutoMaster(
        string presetId,
        string genreId,
        string characterId,
        double intensity)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(presetId);
        // Blank genre and character fall back to fixed identifiers, and only the preset is
        // mandatory.
        var genre = string.IsNullOrWhiteSpace(genreId) ? "auto_neutral" : genreId;
        var character = string.IsNullOrWhiteSpace(characterId) ? "balanced" : characterId;
        return WithHandle(h => ParseFfiResult<AutoMasterSuggestion>(
            NativeMethods.sm_auto_master_v2(h, presetId, genre, character, intensity)));
    }

    /// <summary>Surcharge sans caractère, qui utilise « balanced ».</summary>
    public AutoMasterSuggestion AutoMaster(string presetId, string genreId, double intensity)
        => AutoMaster(presetId, genreId, "balanced", intensity);

    /// <summary>Compatibilité ascendante.</summary>
    public AutoMasterSuggestion AutoMaster(string presetId, double intensity)
        => AutoMaster(presetId, "auto_neutral", "balanced", intensity);

    /// <inheritdoc/>
    public AiMixAnalysis AnalyzeAiMix()
    {
        return WithHandle(h => ParseFfiResult<AiMixAnalysis>(NativeMethods.sm_analyze_ai_mix(h)));
    }

    /// <inheritdoc/>
    public PreviewAnalysisResult PreviewAnalyze(MasteringParams parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        var json = JsonSerializer.Serialize(parameters, StudioMasterJson.Options);
        return WithHandle(h => ParseFfiResult<PreviewAnalysisResult>(NativeMethods.sm_preview_analyze(h, json)));
    }

    /// <inheritdoc/>
    public ExportReport ExportMaster(MasteringParams parameters, string outputPath)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputPath);
        var json = JsonSerializer.Serialize(parameters, StudioMasterJson.Options);
        return WithHandle(h => ParseFfiResult<ExportReport>(NativeMethods.sm_export_master(h, json, outputPath)));
    }

    /// <inheritdoc/>
    public void Play()
    {
        // Unlike Pause and Stop, Play checks the native reply, so a failed start surfaces as a
        // NativeEngineException and calling it after disposal throws.
        WithHandle(h => ParseFfiResult<bool>(NativeMethods.sm_playback_play(h)));
    }

    /// <inheritdoc/>
    public void Pause()
    {
        WithHandleNoThrow(NativeMethods.sm_playback_pause);
    }

    /// <inheritdoc/>
    public void Stop()
    {
        WithHandleNoThrow(NativeMethods.sm_playback_stop);
    }

    /// <inheritdoc/>
    public void Seek(double seconds)
    {
        WithHandleNoThrow(h => NativeMethods.sm_playback_seek(h, seconds));
    }

    /// <inheritdoc/>
    public void SetAb(bool bypass, bool loudnessMatched)
    {
        // The native ABI takes flags as unsigned integers, with 1 for true and 0 for false.
        WithHandleNoThrow(h =>
            NativeMethods.sm_playback_set_ab(h, bypass ? 1U : 0U, loudnessMatched ? 1U : 0U));
    }

    /// <inheritdoc/>
    public void SetListenMode(ListenSourceMode mode, bool loudnessMatched)
    {
        // The enum is passed by its numeric value, so its members must keep the values the native
        // side expects.
        WithHandleNoThrow(h =>
            NativeMethods.sm_playback_set_listen_mode(h, (uint)mode, loudnessMatched ? 1U : 0U));
    }

    /// <inheritdoc/>
    public void SetLoop(bool enabled, double startSecs, double endSecs)
    {
        WithHandleNoThrow(h =>
            NativeMethods.sm_playback_set_loop(h, enabled ? 1U : 0U, startSecs, endSecs));
    }

    /// <inheritdoc/>
    public LiveMeters GetLiveMeters()
    {
        // Returns default, with all flags false and all readings zero, when the engine is disposed
        // or the native call reports failure, so a meter timer never has to catch exceptions.
        _lifetimeLock.EnterReadLock();
        try
        {
            if (_disposed)
            {
                return default;
            }

            // A zero return means the struct was not filled, and it is then ignored.
            var result = NativeMethods.sm_get_live_meters(_handle.DangerousGetHandle(), out var meters);
            if (result == 0)
            {
                return default;
            }

            // Native integer flags become booleans, with any nonzero value counting as true.
            return new LiveMeters(
                IsPlaying: meters.IsPlaying != 0U,
                IsBypassed: meters.IsBypassed != 0U,
                PositionSecs: meters.PositionSecs,
                DurationSecs: meters.DurationSecs,
                PeakLeftDb: meters.PeakLeftDb,
                PeakRightDb: meters.PeakRightDb,
                MomentaryLufs: meters.MomentaryLufs,
                CompGrDb: meters.CompGrDb,
                LimiterGrDb: meters.LimiterGrDb,
                StereoCorrelation: meters.StereoCorrelation,
                LoudnessMatchGainDb: meters.LoudnessMatchGainDb,
                LiveTruePeakDb: meters.LiveTruePeakDb);
        }
        finally
        {
            _lifetimeLock.ExitReadLock();
        }
    }

    /// <inheritdoc/>
    public IReadOnlyList<AudioOutputDevice> ListAudioDevices()
    {
        // Device listing needs no engine handle or lock, so it still works after disposal.
        return ParseFfiResult<List<AudioOutputDevice>>(NativeMethods.sm_list_audio_devices());
    }

    /// <inheritdoc/>
    public string SetAudioDevice(string deviceName)
    {
        return WithHandle(h => ParseFfiResult<string>(NativeMethods.sm_set_audio_device(h, deviceName)));
    }

    /// <inheritdoc/>
    public int GetVectorscopeSamples(float[] interleavedLr)
    {
        // The buffer holds interleaved left and right floats, so fewer than two elements cannot
        // hold a single pair.
        if (interleavedLr is null || interleavedLr.Length < 2)
        {
            return 0;
        }

        _lifetimeLock.EnterReadLock();
        try
        {
            if (_disposed)
            {
                return 0;
            }

            // Capacity is given in pairs, not floats: a 1025-element buffer allows 512 pairs and
            // the last float is left untouched. The return value is the number of pairs written.
            return (int)NativeMethods.sm_get_vectorscope_samples(
                _handle.DangerousGetHandle(), interleavedLr, (uint)(interleavedLr.Length / 2));
        }
        finally
        {
            _lifetimeLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Calcule la courbe d'égalisation en fréquence sans instance de moteur.
    /// </summary>
    public static EqCurveResponse ComputeEqCurve(MasteringParams parameters, uint sampleRate = 48000, uint numPoints = 128)
    {
        // Static and handle-free, so the curve can be computed before any engine exists.
        ArgumentNullException.ThrowIfNull(parameters);
        var json = JsonSerializer.Serialize(parameters, StudioMasterJson.Options);
        return ParseFfiResult<EqCurveResponse>(NativeMethods.sm_get_eq_curve(json, sampleRate, numPoints));
    }

    /// <summary>
    /// Runs a native call under the read lock and throws ObjectDisposedException after disposal.
    /// </summary>
    private T WithHandle<T>(Func<IntPtr, T> action)
    {
        _lifetimeLock.EnterReadLock();
        try
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return action(_handle.DangerousGetHandle());
        }
        finally
        {
            _lifetimeLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Same as WithHandle but silently skips the call after disposal.
    /// </summary>
    private void WithHandleNoThrow(Action<IntPtr> action)
    {
        _lifetimeLock.EnterReadLock();
        try
        {
            if (_disposed) return;
            action(_handle.DangerousGetHandle());
        }
        finally
        {
            _lifetimeLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Takes ownership of a native UTF-8 string, copies it, frees it, and then unwraps an envelope
    /// of the form Ok, Error, Data.
    /// </summary>
    private static T ParseFfiResult<T>(IntPtr ptr)
    {
        if (ptr == IntPtr.Zero)
        {
            throw new NativeEngineException("Réponse nulle du moteur natif.");
        }

        string jsonStr;
        try
        {
            // A null conversion becomes an empty string, and the deserializer then rejects it with
            // a JsonException.
            jsonStr = Marshal.PtrToStringUTF8(ptr) ?? string.Empty;
        }
        finally
        {
            // The native buffer is freed exactly once, even if the conversion throws, and is never
            // read afterwards.
            NativeMethods.sm_free_string(ptr);
        }

        // A literal JSON null deserializes to a null envelope and is reported as invalid.
        var envelope = JsonSerializer.Deserialize<FfiEnvelope<T>>(jsonStr, StudioMasterJson.Options)
                       ?? throw new NativeEngineException("Réponse JSON invalide du moteur natif.");

        if (!envelope.Ok)
        {
            // A native error message is passed through unchanged, with a generic message used only
            // when none is given.
            throw new NativeEngineException(envelope.Error ?? "Erreur inconnue du moteur natif.");
        }

        if (envelope.Data == null)
        {
            throw new NativeEngineException("Données manquantes dans la réponse du moteur natif.");
        }

        return envelope.Data;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Waits for every in-flight call holding the read lock, so the handle is not freed under a
        // running native call.
        _lifetimeLock.EnterWriteLock();
        try
        {
            // A repeated Dispose call is a no-op.
            if (_disposed)
            {
                return;
            }

            // The flag is set before the handle is released, and both happen under the write lock,
            // so no reader sees a released handle with the flag still false.
            _disposed = true;
            _handle.Dispose();
        }
        finally
        {
            _lifetimeLock.ExitWriteLock();
        }
    }
}

/// <summary>
/// Structure alignée sur le layout C-ABI des compteurs temps réel natifs.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LiveMetersNative
{
    /// <summary>
    /// Field order and types must match the native struct exactly, because the sequential layout is
    /// filled directly by sm_get_live_meters.
    /// </summary>
    public uint IsPlaying;
    public uint IsBypassed;
    /// <summary>
    /// The doubles follow two 4-byte integers, so under default alignment they start on an 8-byte
    /// boundary with no padding.
    /// </summary>
    public double PositionSecs;
    public double DurationSecs;
    public float PeakLeftDb;
    public float PeakRightDb;
    public float MomentaryLufs;
    public float CompGrDb;
    public float LimiterGrDb;
    public float StereoCorrelation;
    public float LoudnessMatchGainDb;
    public float LiveTruePeakDb;
}
