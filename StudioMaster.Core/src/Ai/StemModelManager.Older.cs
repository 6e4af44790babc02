/*
 * Keeps a folder of optional ONNX stem-separation model files and reports whether each catalog
 * entry's file is absent, present with a matching SHA-256, or present with a different one.
 * InspectCatalog runs InspectPack over a given list or the built-in catalog. InstallFromLocalFile
 * hashes a chosen file, rejects a mismatch before copying, copies the file under the pack's
 * FileName and inspects the copy again. All hashing goes through ComputeFileSha256Hex.
 */
using System.Security.Cryptography;

namespace StudioMaster.Core.Ai;

/// <summary>
/// Declarative ONNX stem-model pack descriptor (Demucs v4 / BS-RoFormer, etc.).
/// </summary>
public sealed record StemModelPack(
    string Id,
    string DisplayName,
    string FileName,
    long ApproximateSizeMb,
    string ExpectedSha256Hex,
    string DownloadUrl,
    string LicenseNotice);

/// <summary>
/// FileSizeBytes is 0 and ActualSha256Hex is null when the file is missing; otherwise both come
/// from the file on disk.
/// </summary>
public sealed record InstalledStemModelState(
    StemModelPack Pack,
    StemModelPackStatus Status,
    string FullPath,
    long FileSizeBytes,
    string? ActualSha256Hex);

/// <summary>
/// User-imported / local ONNX stem pack catalog (HTDemucs, BS-RoFormer) with SHA-256 integrity.
/// </summary>
public sealed class StemModelManager
{
    /// <summary>
    /// Fixed for the life of the instance; every pack resolves to this folder joined with its
    /// FileName.
    /// </summary>
    private readonly string _modelsDirectory;

    /// <summary>
    /// A null or blank argument falls back to StudioMaster/models under the user's application-data
    /// folder. The folder is not created here, only on the first install.
    /// </summary>
    public StemModelManager(string? modelsDirectory = null)
    {
        _modelsDirectory = string.IsNullOrWhiteSpace(modelsDirectory)
            ? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "StudioMaster",
                "models")
            : modelsDirectory;
    }

    public string ModelsDirectory => _modelsDirectory;

    public IReadOnlyList<InstalledStemModelState> InspectCatalog(IReadOnlyList<StemModelPack>? catalog = null)
    {
        // A null catalog means OfficialCatalog; the returned states keep the catalog's order.
        var packs = catalog ?? OfficialCatalog;
        var states = new List<InstalledStemModelState>(packs.Count);
        foreach (var pack in packs)
        {
            states.Add(InspectPack(pack));
        }

        return states;
    }

    /// <summary>
    /// The whole file is hashed on every call. A blank expected hash skips the comparison, so any
    /// present file is reported Verified; otherwise the expected value is trimmed and compared
    /// ignoring case.
    /// </summary>
    public InstalledStemModelState InspectPack(StemModelPack pack)
    {
        ArgumentNullException.ThrowIfNull(pack);
        var path = Path.Combine(_modelsDirectory, pack.FileName);
        if (!File.Exists(path))
        {
            return new InstalledStemModelState(pack, StemModelPackStatus.NotInstalled, path, 0, null);
        }

        var info = new FileInfo(path);
        var sha256 = ComputeFileSha256Hex(path);
        if (!string.IsNullOrWhiteSpace(pack.ExpectedSha256Hex)
            && !string.Equals(sha256, pack.ExpectedSha256Hex.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return new InstalledStemModelState(pack, StemModelPackStatus.ChecksumMismatch, path, info.Length, sha256);
        }

        return new InstalledStemModelState(pack, StemModelPackStatus.Verified, path, info.Length, sha256);
    }

    /// <summary>
    /// The source is hashed before anything is copied, so a mismatch throws InvalidDataException
    /// and leaves the models folder untouched. An existing file of the same name is overwritten,
    /// and the returned state comes from hashing the copy again through InspectPack.
    /// </summary>
    public InstalledStemModelState InstallFromLocalFile(StemModelPack pack, string sourceFilePath)
    {
        ArgumentNullException.ThrowIfNull(pack);
        ArgumentException.ThrowIfNullOrWhiteSpace(sourceFilePath);
        if (!File.Exists(sourceFilePath))
        {
            throw new FileNotFoundException("ONNX stem model file not found.", sourceFilePath);
        }

        var sha256 = ComputeFileSha256Hex(sourceFilePath);
        if (!string.IsNullOrWhiteSpace(pack.ExpectedSha256Hex)
            && !string.Equals(sha256, pack.ExpectedSha256Hex.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(
                $"SHA-256 mismatch for {pack.FileName}: expected {pack.ExpectedSha256Hex}, got {sha256}.");
        }

        Directory.CreateDirectory(_modelsDirectory);
        var destination = Path.Combine(_modelsDirectory, pack.FileName);
        File.Copy(sourceFilePath, destination, overwrite: true);
        return InspectPack(pack);
    }

    /// <summary>
    /// Streams the file through SHA256.HashData and returns the 32-byte digest as 64 lowercase hex
    /// characters.
    /// </summary>
    public static string ComputeFileSha256Hex(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        var hash = SHA256.HashData(stream);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static IReadOnlyList<StemModelPack> OfficialCatalog { get; } =
    [
        new StemModelPack(
            Id: "htdemucs_4s_fp16",
            DisplayName: "HTDemucs 4-Stem Master Pack (FP16 ONNX)",
            FileName: "htdemucs_4s_fp16.onnx",
            ApproximateSizeMb: 84,
            ExpectedSha256Hex: string.Empty,
            DownloadUrl: "https://models.example/packs/htdemucs_4s_fp16.onnx",
            LicenseNotice: "MIT — Optional local neural pack (Vocals / Drums / Bass / Other)"),

        new StemModelPack(
            Id: "bs_roformer_vocals_fp16",
            DisplayName: "BS-RoFormer Vocal Isolation Pack (FP16 ONNX)",
            FileName: "bs_roformer_vocals_fp16.onnx",
            ApproximateSizeMb: 112,
            ExpectedSha256Hex: string.Empty,
            DownloadUrl: "https://models.example/packs/bs_roformer_vocals_fp16.onnx",
            LicenseNotice: "MIT — Optional local high-precision vocal separation pack"),
    ];
}
