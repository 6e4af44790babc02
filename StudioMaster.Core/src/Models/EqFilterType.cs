/*
 * EQ band filter shapes; the explicit values keep each shape's integer fixed even if members are
 * reordered.
 */
namespace StudioMaster.Core.Models;

public enum EqFilterType
{
    LowShelf = 0,
    Bell = 1,
    HighShelf = 2,
    HighPass = 3,
    LowPass = 4,
    TiltShelf = 5,
    Notch = 6
}
