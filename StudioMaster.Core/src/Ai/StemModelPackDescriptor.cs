/*
 * Describes the stem separation engine tiers, a catalog record for an optional ONNX model pack
 * with its hardware minimums, and the install-status snapshot built for each pack. CanRunOn checks
 * a machine profile against the pack's RAM and VRAM minimums, allowing a little slack on each.
 * StemModelManager builds InstalledStemModelState rows from these records.
 */
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Ai;

public enum StemEngineMode
{
    /// <summary>Built-in spectral ratio masking at 44.1 kHz (fast, no AI model).</summary>
    AnalyticRealtime = 0,

    /// <summary>ONNX Runtime 4-stem neural separation at model native rate (e.g. 44.1 kHz).</summary>
    NeuralFast = 1,

    /// <summary>High-fidelity vocal/instrumental neural pack at model native rate (GPU recommended).</summary>
    NeuralStudioHd = 2,
}

/// <summary>Catalog entry for optional ONNX stem separation packs.</summary>
public sealed record StemModelPack(
    string Id,
    string DisplayName,
    string FileName,
    long ApproximateSizeMb,
    string ExpectedSha256Hex,
    string DownloadUrl,
    string LicenseNotice,
    StemEngineMode EngineTier = StemEngineMode.NeuralFast,
    double MinRamGb = 8.0,
    double MinGpuVramGb = 0.0)
{
    /// <summary>Returns whether this pack meets minimum specs on the given machine profile.</summary>
    public bool CanRunOn(MachineHardwareProfile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        // 0.5 GB of slack lets a machine that reports slightly under the minimum pass, e.g.
        // TotalRamGb 7.6 + 0.5 = 8.1 ≥ MinRamGb 8.0.
        var enoughRam = profile.Hardware.TotalRamGb + 0.5 >= MinRamGb;
        if (!enoughRam)
        {
            return false;
        }

        // Packs needing 0.5 GB VRAM or less, including the default 0.0, pass on RAM alone, and GPU
        // fields are never read.
        if (MinGpuVramGb <= 0.5)
        {
            return true;
        }

        // VRAM gets 0.3 GB of slack, e.g. an estimate of 3.8 + 0.3 = 4.1 meets MinGpuVramGb 4.0. A
        // profile with SupportsNeuralStudioHd set passes even when this check fails.
        var accelerated = profile.Hardware.HasGpuAcceleration &&
                          profile.Hardware.EstimatedGpuVramGb + 0.3 >= MinGpuVramGb;
        return accelerated || profile.SupportsNeuralStudioHd;
    }
}

public enum StemModelPackStatus
{
    NotInstalled = 0,
    Verified = 1,
    ChecksumMismatch = 2
}

/// <summary>
/// For NotInstalled, FileSizeBytes is 0 and ActualSha256Hex is null. Otherwise both describe the
/// file at FullPath.
/// </summary>
public sealed record InstalledStemModelState(
    StemModelPack Pack,
    StemModelPackStatus Status,
    string FullPath,
    long FileSizeBytes,
    string? ActualSha256Hex);
