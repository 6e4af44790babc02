/*
 * Output channel layouts with explicit values 0 to 4. Stereo is 0 and so is the default value.
 */
namespace StudioMaster.Core.Models;

/// <summary>Output channel layout: stereo passthrough or mid/side decode for width control.</summary>
public enum ChannelMode
{
    Stereo = 0,
    /// <summary>
    /// Mid and Side each select one half of the mid/side decode.
    /// </summary>
    Mid = 1,
    Side = 2,

    /// <summary>Left channel duplicated to both outputs.</summary>
    Left = 3,

    /// <summary>Right channel duplicated to both outputs.</summary>
    Right = 4
}
