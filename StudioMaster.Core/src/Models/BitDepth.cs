/*
 * Sample formats for exported audio: 16-bit or 24-bit integer PCM, or 32-bit float.
 */
namespace StudioMaster.Core.Models;

public enum BitDepth
{
    Pcm16,
    Pcm24,
    Float32
}
