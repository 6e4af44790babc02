/*
 * Owns a native engine pointer and destroys it through sm_engine_destroy when disposed or
 * finalized.
 */
using System.Runtime.InteropServices;

namespace StudioMaster.NativeInterop;

internal sealed class EngineSafeHandle : SafeHandle
{
    public EngineSafeHandle()
        : base(IntPtr.Zero, ownsHandle: true)
    {
    }

    public EngineSafeHandle(IntPtr existingHandle)
        : base(IntPtr.Zero, ownsHandle: true)
    {
        SetHandle(existingHandle);
    }

    /// <summary>
    /// Zero counts as invalid, so an empty handle is never passed to sm_engine_destroy.
    /// </summary>
    public override bool IsInvalid => handle == IntPtr.Zero;

    protected override bool ReleaseHandle()
    {
        NativeMethods.sm_engine_destroy(handle);
        return true;
    }
}
