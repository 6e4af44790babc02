/*
 * Shape of every JSON response: an Ok flag, typed Data and Error text.
 */
namespace StudioMaster.NativeInterop;

/// <summary>
/// JSON envelope for FFI responses.
/// </summary>
internal sealed class FfiEnvelope<T>
{
    public bool Ok { get; set; }

    public T? Data { get; set; }

    public string? Error { get; set; }
}
