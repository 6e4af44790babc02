/*
 * Channel views: full stereo, mid, side, or only the left or right channel.
 */
namespace StudioMaster.Core.Models;

public enum ChannelMode
{
    Stereo,
    Mid,
    Side,
    Left,
    Right
}
