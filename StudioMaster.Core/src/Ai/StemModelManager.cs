/*
 * Finds, hashes and installs ONNX stem model files in a single models directory. InspectCatalog
 * runs InspectPack on each pack. InspectPack resolves the pack's FileName under that directory,
 * hashes the file and classifies it as NotInstalled, Verified or ChecksumMismatch.
 * InstallFromLocalFile hashes the source before copying, so a mismatching file never reaches the
 * directory, then re-inspects the copy. Every hash comes from ComputeFileSha256Hex as lowercase
 * hex and is compared case-insensitively with the trimmed expected value. When ExpectedSha256Hex
 * is blank, no comparison is made and any existing file is reported as Verified.
 */
using System.Security.Cryptography;
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Ai;

/// <summary>Installs verified optional ONNX stem packs under the user's local models directory.</summary>
public sealed class StemModelManager
{
    /// <summary>
    /// Sizes are approximate megabytes for display. MinRamGb and MinGpuVramGb feed CanRunOn. The
    /// first entry keeps the default MinGpuVramGb of 0, so only RAM decides it.
    /// </summary>
    public static IReadOnlyList<StemModelPack> OfficialCatalog { get; } =
    [
        new StemModelPack(
            "scnet_fast_4s_fp16",
            "SCNet Fast 4-Stem Pack (FP16 ONNX, MIT)",
            "scnet_fast_4s_fp16.onnx",
            76,
            string.Empty,
            "https://releases.example/ai-packs/scnet_fast_4s_fp16.onnx",
            "MIT: Optional local fast CPU/GPU 4-stem pack (Vocals / Drums / Bass / Other)",
            EngineTier: StemEngineMode.NeuralFast,
            MinRamGb: 8.0),
        new StemModelPack(
            "htdemucs_v4_4s_fp16",
            "HTDemucs v4 4-Stem Master Pack (FP16 ONNX, MIT)",
            "htdemucs_v4_4s_fp16.onnx",
            84,
            string.Empty,
            "https://releases.example/ai-packs/htdemucs_v4_4s_fp16.onnx",
            "MIT: Optional local balanced 4-stem pack (Vocals / Drums / Bass / Other)",
            EngineTier: StemEngineMode.NeuralFast,
            MinRamGb: 8.0,
            MinGpuVramGb: 2.0),
        new StemModelPack(
            "melband_roformer_studio_hd",
            "Mel-Band RoFormer Studio HD Pack (FP16 ONNX, MIT)",
            "melband_roformer_studio_hd.onnx",
            240,
            string.Empty,
            "https://releases.example/ai-packs/melband_roformer_studio_hd.onnx",
            "MIT: Optional local Studio HD vocal/instrumental separation pack (DirectML/GPU recommended)",
            EngineTier: StemEngineMode.NeuralStudioHd,
            MinRamGb: 12.0,
            MinGpuVramGb: 4.0)
    ];

    /// <summary>
    /// The directory is not created here. Only InstallFromLocalFile creates it, so inspection
    /// against a missing directory simply reports NotInstalled.
    /// </summary>
    private readonly string _modelsDirectory;

    public StemModelManager(string? modelsDirectory = null)
    {
        // A null, empty or whitespace argument falls back to a "models" subfolder of the default
        // app-data directory.
        _modelsDirectory = string.IsNullOrWhiteSpace(modelsDirectory)
            ? Path.Combine(UserPresetStore.GetDefaultAppDataDirectory(), "models")
            : modelsDirectory;
    }

    public string ModelsDirectory => _modelsDirectory;

    public IReadOnlyList<InstalledStemModelState> InspectCatalog(IReadOnlyList<StemModelPack>? catalog = null)
    {
        // A null catalog means the official one. Rows keep catalog order, and duplicate packs
        // produce duplicate rows.
        var source = catalog ?? OfficialCatalog;
        var rows = new List<InstalledStemModelState>(source.Count);
        foreach (var pack in source)
        {
            rows.Add(InspectPack(pack));
        }

        return rows;
    }

    public InstalledStemModelState InspectPack(StemModelPack pack)
    {
        ArgumentNullException.ThrowIfNull(pack);
        var fullPath = Path.Combine(_modelsDirectory, pack.FileName);
        // Only presence is checked at this point. A missing file yields a row with size 0, no hash
        // and the path where the file is expected.
        if (!File.Exists(fullPath))
        {
            return new InstalledStemModelState(pack, StemModelPackStatus.NotInstalled, fullPath, 0, null);
        }

        var length = new FileInfo(fullPath).Length;
        // The whole file is hashed on every call, so the cost grows with file size, e.g. roughly
        // 240 MB for the Studio HD pack.
        var actualHex = ComputeFileSha256Hex(fullPath);
        if (!string.IsNullOrWhiteSpace(pack.ExpectedSha256Hex) &&
            !string.Equals(actualHex, pack.ExpectedSha256Hex.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return new InstalledStemModelState(pack, StemModelPackStatus.ChecksumMismatch, fullPath, length,
                actualHex);
        }

        return new InstalledStemModelState(pack, StemModelPackStatus.Verified, fullPath, length, actualHex);
    }

    /// <summary>Copies a local file into the models folder (offline install). Verifies SHA-256 when expected hash is set.</summary>
    public InstalledStemModelState InstallFromLocalFile(
        StemModelPack pack,
        string sourceFilePath)
    {
        ArgumentNullException.ThrowIfNull(pack);
        ArgumentException.ThrowIfNullOrWhiteSpace(sourceFilePath);

        if (!File.Exists(sourceFilePath))
        {
            throw new FileNotFoundException("ONNX stem model file not found.", sourceFilePath);
        }

        // Hashing the source first means a mismatch throws InvalidDataException and leaves any
        // previously installed file untouched.
        var actualHex = ComputeFileSha256Hex(sourceFilePath);
        if (!string.IsNullOrWhiteSpace(pack.ExpectedSha256Hex) &&
            !string.Equals(actualHex, pack.ExpectedSha256Hex.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(
                $"SHA-256 mismatch for {pack.FileName}: expected {pack.ExpectedSha256Hex}, got {actualHex}.");
        }

        // Directory creation does nothing when the directory already exists.
        Directory.CreateDirectory(_modelsDirectory);
        var destination = Path.Combine(_modelsDirectory, pack.FileName);
        // With overwrite enabled, an earlier install with the same FileName is replaced.
        File.Copy(sourceFilePath, destination, overwrite: true);
        // The copy is hashed again by InspectPack, so the returned row reflects what is on disk.
        return InspectPack(pack);
    }

    /// <summary>
    /// File.OpenRead throws if the path is missing. The result is always 64 lowercase hex
    /// characters.
    /// </summary>
    public static string ComputeFileSha256Hex(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }
}
