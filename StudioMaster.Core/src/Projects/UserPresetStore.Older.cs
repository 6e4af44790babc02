/*
 * Keeps user rack presets as one JSON array in user_presets.json. Every save or delete loads the
 * whole list, changes it in memory and rewrites the file. The default folder resolved here is also
 * used by the preferences store.
 */
using System.Text.Json;

using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Projects;

/// <summary>
/// Presets personnalisés sauvegardés dans <c>%AppData%\StudioMaster\user_presets.json</c>.
/// </summary>
public sealed class UserRackPreset
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = "Custom Preset";

    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

    public string PresetId { get; set; } = "spotify_standard";

    /// <summary>
    /// GenreId and CharacterId default to the first entries of GenreProfiles.All and
    /// CharacterProfiles.All, which are also their GetById fallbacks.
    /// </summary>
    public string GenreId { get; set; } = "rock_grunge";

    public string CharacterId { get; set; } = "balanced";

    public MasteringParams Params { get; set; } = new();
}

public sealed class UserPresetStore : IUserPresetRepository
{
    private readonly string _filePath;

    public UserPresetStore(string? customDirectory = null)
    {
        var dir = customDirectory ?? GetDefaultAppDataDirectory();
        _filePath = Path.Combine(dir, "user_presets.json");
    }

    /// <summary>
    /// Falls back to the application's base folder when the application data path is empty, then
    /// appends the StudioMaster subfolder.
    /// </summary>
    public static string GetDefaultAppDataDirectory()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        if (string.IsNullOrWhiteSpace(appData))
        {
            appData = AppContext.BaseDirectory;
        }

        return Path.Combine(appData, "StudioMaster");
    }

    public List<UserRackPreset> LoadAll()
    {
        if (!File.Exists(_filePath))
        {
            return [];
        }

        // A missing or unreadable file yields an empty list, so a later SavePreset rewrites the
        // file with just the new preset; an unreadable one is first copied to .bak.
        try
        {
            var json = File.ReadAllText(_filePath);
            return JsonSerializer.Deserialize<List<UserRackPreset>>(json, StudioMasterJson.Options) ?? [];
        }
        catch
        {
            try { File.Copy(_filePath, _filePath + ".bak", overwrite: true); } catch { }
            return [];
        }
    }

    public UserRackPreset SavePreset(
        string name,
        string presetId,
        string genreId,
        string characterId,
        MasteringParams parameters)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(parameters);

        var presets = LoadAll();
        var cleanName = name.Trim();
        // Names are trimmed and matched ignoring case, so saving "  Rock " replaces an existing
        // "rock". The newest preset goes first with a fresh Id.
        presets.RemoveAll(p => string.Equals(p.Name, cleanName, StringComparison.OrdinalIgnoreCase));

        var preset = new UserRackPreset
        {
            Id = Guid.NewGuid().ToString("N"),
            Name = cleanName,
            CreatedUtc = DateTime.UtcNow,
            PresetId = presetId,
            GenreId = genreId,
            CharacterId = characterId,
            Params = parameters.Clone(),
        };
        // SoloEqBand is always stored as null in a saved preset.
        preset.Params.SoloEqBand = null;
        presets.Insert(0, preset);
        Persist(presets);
        return preset;
    }

    public bool DeletePreset(string id)
    {
        var presets = LoadAll();
        // Ids match ignoring case. The file is written only when something was removed, so an
        // unknown id returns false and leaves the file untouched.
        var removed = presets.RemoveAll(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
        if (removed > 0)
        {
            Persist(presets);
        }

        return removed > 0;
    }

    private void Persist(List<UserRackPreset> presets)
    {
        var dir = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrWhiteSpace(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var json = JsonSerializer.Serialize(presets, StudioMasterJson.Options);
        File.WriteAllText(_filePath, json);
    }
}
