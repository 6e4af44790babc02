/*
 * Holds an enable flag and one dB gain offset plus mute and solo flags for each of four stems, all
 * off and zero by default; Clone copies every field.
 */
using System.Text.Json.Serialization;

namespace StudioMaster.Core.Models;

public sealed class StemRebalanceConfig
{
    public bool Enabled { get; set; }

    public double VocalsDb { get; set; }

    public double DrumsDb { get; set; }

    public double BassDb { get; set; }

    public double OtherDb { get; set; }

    public bool VocalsMute { get; set; }
    public bool DrumsMute { get; set; }
    public bool BassMute { get; set; }
    public bool OtherMute { get; set; }
    public bool VocalsSolo { get; set; }
    public bool DrumsSolo { get; set; }
    public bool BassSolo { get; set; }
    public bool OtherSolo { get; set; }

    public StemRebalanceConfig Clone() => new()
    {
        Enabled = Enabled,
        VocalsDb = VocalsDb,
        DrumsDb = DrumsDb,
        BassDb = BassDb,
        OtherDb = OtherDb,
        VocalsMute = VocalsMute,
        DrumsMute = DrumsMute,
        BassMute = BassMute,
        OtherMute = OtherMute,
        VocalsSolo = VocalsSolo,
        DrumsSolo = DrumsSolo,
        BassSolo = BassSolo,
        OtherSolo = OtherSolo
    };
}
