/*
 * Dither options: none, TPDF, or TPDF with noise shaping.
 */
namespace StudioMaster.Core.Models;

public enum DitherMode
{
    None,
    Tpdf,
    TpdfNoiseShaped
}
