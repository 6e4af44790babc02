/*
 * Exception type that carries only a plain message, with no inner exception or code.
 */
namespace StudioMaster.NativeInterop;

public sealed class NativeEngineException : Exception
{
    public NativeEngineException(string message)
        : base(message)
    {
    }
}
