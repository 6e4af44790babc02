/*
 * Describes a multiband compressor as a list of crossover frequencies, a list of per-band
 * compressor settings, an overall enable flag and a mix amount. MultibandConfig owns both lists.
 * Clone copies them element by element, so a copy shares no list or band object with its source.
 */
using System.Collections.Generic;
using System.Linq;

namespace StudioMaster.Core.Models;

/// <summary>
/// A band built with new gets these initializer values, which match no entry of CreateDefaultBands;
/// for example, the first default band uses 28 ms attack and 150 ms release instead of 18 and 110.
/// </summary>
public sealed class MultibandBandConfig
{
    public bool Enabled { get; set; } = true;

    public bool Solo { get; set; }

    public double ThresholdDb { get; set; } = -18.0;

    public double Ratio { get; set; } = 1.8;

    public double AttackMs { get; set; } = 18.0;

    public double ReleaseMs { get; set; } = 110.0;

    public double MakeupDb { get; set; }

    public double KneeDb { get; set; } = 6.0;

    public MultibandBandConfig Clone() => new()
    {
        Enabled = Enabled,
        Solo = Solo,
        ThresholdDb = ThresholdDb,
        Ratio = Ratio,
        AttackMs = AttackMs,
        ReleaseMs = ReleaseMs,
        MakeupDb = MakeupDb,
        KneeDb = KneeDb
    };
}

public sealed class MultibandConfig
{
    public bool Enabled { get; set; }

    /// <summary>
    /// The defaults give three crossover points, while CreateDefaultBands gives four bands; this
    /// class does not relate the two counts.
    /// </summary>
    public List<double> CrossoverHz { get; set; } = [250.0, 2000.0, 6000.0];

    public double Mix { get; set; } = 1.0;

    public List<MultibandBandConfig> Bands { get; set; } = CreateDefaultBands();

    /// <summary>
    /// Returns new band objects on every call, so no two configs share bands. From the first band
    /// to the fourth, attack falls from 28 to 8 ms and release from 150 to 65 ms.
    /// </summary>
    public static List<MultibandBandConfig> CreateDefaultBands() =>
    [
        new MultibandBandConfig { Enabled = true, ThresholdDb = -18.0, Ratio = 1.8, AttackMs = 28.0, ReleaseMs = 150.0, MakeupDb = 0.0, KneeDb = 6.0 },
        new MultibandBandConfig { Enabled = true, ThresholdDb = -19.0, Ratio = 1.7, AttackMs = 18.0, ReleaseMs = 110.0, MakeupDb = 0.0, KneeDb = 6.0 },
        new MultibandBandConfig { Enabled = true, ThresholdDb = -20.0, Ratio = 1.8, AttackMs = 12.0, ReleaseMs = 85.0, MakeupDb = 0.0, KneeDb = 6.0 },
        new MultibandBandConfig { Enabled = true, ThresholdDb = -22.0, Ratio = 1.6, AttackMs = 8.0, ReleaseMs = 65.0, MakeupDb = 0.0, KneeDb = 6.0 }
    ];

    public MultibandConfig Clone() => new()
    {
        Enabled = Enabled,
        CrossoverHz = [.. CrossoverHz],
        Mix = Mix,
        Bands = [.. Bands.Select(b => b.Clone())]
    };
}
