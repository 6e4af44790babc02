/*
 * Holds an enable flag and one dB gain offset for each of four stems, all off and zero by default;
 * Clone copies every field.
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

    public StemRebalanceConfig Clone() => new()
    {
        Enabled = Enabled,
        VocalsDb = VocalsDb,
        DrumsDb = DrumsDb,
        BassDb = BassDb,
        OtherDb = OtherDb
    };
}
