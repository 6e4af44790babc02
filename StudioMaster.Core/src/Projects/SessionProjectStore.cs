/*
 * Writes a mastering session to a .smproj JSON file and reads it back using the shared serializer
 * options. On load, a missing parameter block or notes list is replaced with an empty one, so
 * callers can use them without null checks.
 */
using System.IO;
using System.Text.Json;
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Projects;

/// <summary>
/// Property initializers supply the values used when a key is absent from the JSON, because the
/// deserializer only overwrites properties that are present.
/// </summary>
public sealed class SessionProjectDocument
{
    public int SchemaVersion { get; set; } = 1;
    public string AppVersion { get; set; } = "1.3.0";
    public DateTime SavedUtc { get; set; } = DateTime.UtcNow;
    public string? AudioFilePath { get; set; }
    public string SessionName { get; set; } = "Untitled Master";
    public string PresetId { get; set; } = "spotify_standard";
    public string GenreId { get; set; } = "rock_grunge";
    public string CharacterId { get; set; } = "balanced";
    public double AutoMasterIntensity { get; set; } = 0.65;
    public List<string> AutoMasterNotes { get; set; } = [];
    public MasteringParams Params { get; set; } = new();
}

public static class SessionProjectStore
{
    public static void Save(string filePath, SessionProjectDocument document)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        ArgumentNullException.ThrowIfNull(document);
        var dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrWhiteSpace(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Changes the caller's document, so after saving it holds the save time.
        document.SavedUtc = DateTime.UtcNow;
        var json = JsonSerializer.Serialize(document, StudioMasterJson.Options);
        // Writes straight to the target path. A failure part-way through can leave a partial file,
        // and any I/O exception reaches the caller.
        File.WriteAllText(filePath, json);
    }

    public static SessionProjectDocument Load(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        // A missing or unreadable file throws here, so callers must handle it.
        var json = File.ReadAllText(filePath);
        // A file containing only the JSON literal null deserializes to null and is turned into
        // InvalidDataException.
        var doc = JsonSerializer.Deserialize<SessionProjectDocument>(json, StudioMasterJson.Options)
                  ?? throw new InvalidDataException("Fichier de session .smproj invalide.");
        // An explicit null in the file overrides the initializer, so these restore empty values.
        doc.Params ??= new MasteringParams();
        doc.AutoMasterNotes ??= [];
        return doc;
    }
}
