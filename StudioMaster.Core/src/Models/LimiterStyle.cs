/*
 * Limiter character presets, ranging from transparent to modern loud.
 */
namespace StudioMaster.Core.Models;

public enum LimiterStyle
{
    Transparent,
    Punchy,
    Dynamic,
    ModernLoud
}
