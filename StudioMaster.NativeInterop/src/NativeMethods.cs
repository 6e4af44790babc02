/*
 * Declares the native entry points as LibraryImport partial methods, which the source generator
 * fills in with marshalling code. Strings marked Utf8 are passed as null-terminated UTF-8, and a
 * null string becomes a null pointer. Most calls take the IntPtr engine handle from
 * sm_engine_create and return an IntPtr. In the verifier, the pointers returned by the two verify
 * calls are read as UTF-8 JSON envelopes and then released with sm_free_string.
 */
using System.Runtime.InteropServices;

namespace StudioMaster.NativeInterop;

/// <summary>
/// P/Invoke surface for <c>studio_master_dsp</c>.
/// </summary>
internal static partial class NativeMethods
{
    /// <summary>
    /// Resolved by the runtime's normal native library probing, which adds platform prefixes and
    /// extensions such as .dll or .so.
    /// </summary>
    private const string LibraryName = "studio_master_dsp";

    [LibraryImport(LibraryName)]
    internal static partial IntPtr sm_engine_create();

    /// <summary>
    /// Paired with sm_engine_create; EngineSafeHandle calls it when a non-zero handle is released.
    /// </summary>
    [LibraryImport(LibraryName)]
    internal static partial void sm_engine_destroy(IntPtr handle);

    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_load_file(IntPtr handle, string pathUtf8);

    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_load_reference(IntPtr handle, string pathUtf8);

    [LibraryImport(LibraryName)]
    internal static partial void sm_clear_reference(IntPtr handle);

    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_update_params(IntPtr handle, string paramsJson);

    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_auto_master(
        IntPtr handle,
        string presetIdUtf8,
        string? genreIdUtf8,
        double intensity);

    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_auto_master_v2(
        IntPtr handle,
        string presetIdUtf8,
        string? genreIdUtf8,
        string? characterIdUtf8,
        double intensity);

    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_preview_analyze(IntPtr handle, string? paramsJson);

    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_export_master(
        IntPtr handle,
        string paramsJson,
        string outputPathUtf8);

    /// <summary>
    /// The out struct is written by native code, so its managed layout must match the native one
    /// exactly.
    /// </summary>
    [LibraryImport(LibraryName)]
    internal static unsafe partial uint sm_get_live_meters(IntPtr handle, out LiveMetersNative outMeters);

    /// <summary>
    /// Frees a string pointer returned by this library; the verifier calls it once per non-null
    /// result, after copying the text.
    /// </summary>
    [LibraryImport(LibraryName)]
    internal static partial void sm_free_string(IntPtr ptr);

    [LibraryImport(LibraryName)]
    internal static partial IntPtr sm_match_reference(IntPtr handle, double amount);

    [LibraryImport(LibraryName)]
    internal static partial IntPtr sm_analyze_ai_mix(IntPtr handle);

    [LibraryImport(LibraryName)]
    internal static partial IntPtr sm_playback_play(IntPtr handle);

    [LibraryImport(LibraryName)]
    internal static partial void sm_playback_pause(IntPtr handle);

    [LibraryImport(LibraryName)]
    internal static partial void sm_playback_stop(IntPtr handle);

    [LibraryImport(LibraryName)]
    internal static partial void sm_playback_seek(IntPtr handle, double seconds);

    /// <summary>
    /// Flags are passed as uint rather than bool, which keeps the signature clear of
    /// LibraryImport's explicit bool marshalling rules.
    /// </summary>
    [LibraryImport(LibraryName)]
    internal static partial void sm_playback_set_ab(IntPtr handle, uint bypass, uint loudnessMatched);

    [LibraryImport(LibraryName)]
    internal static partial void sm_playback_set_listen_mode(IntPtr handle, uint mode, uint loudnessMatched);

    [LibraryImport(LibraryName)]
    internal static partial void sm_playback_set_loop(IntPtr handle, uint enabled, double startSecs, double endSecs);

    [LibraryImport(LibraryName)]
    internal static partial IntPtr sm_list_audio_devices();

    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_set_audio_device(IntPtr handle, string? deviceNameUtf8);

    /// <summary>
    /// The array is pinned for the call and filled in place; native code receives only maxPoints as
    /// a size limit, never the array length itself.
    /// </summary>
    [LibraryImport(LibraryName)]
    internal static unsafe partial uint sm_get_vectorscope_samples(
        IntPtr handle,
        [Out] float[] outInterleavedLr,
        uint maxPoints);

    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_get_eq_curve(
        string? paramsJson,
        uint sampleRate,
        uint numPoints);

    /// <summary>
    /// A null spkiDer array is passed as a null pointer; spkiLen must give its byte length, since
    /// native code sees no array length.
    /// </summary>
    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_verify_license_v1(
        string? keyUtf8,
        byte[]? spkiDer,
        uint spkiLen,
        long buildUtcUnixSecs,
        string? extraRevokedCsvUtf8);

    /// <summary>
    /// Verify an update revocation list. Returns a JSON envelope with
    /// <c>data.{v, product, version, issuedUtc, ids}</c> on success.
    /// </summary>
    [LibraryImport(LibraryName, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr sm_verify_revocation_list_v1(
        string rawListUtf8,
        byte[]? spkiDer,
        uint spkiLen,
        long nowUtcUnixSecs,
        long minVersionMs);
}
