/*
 * Keeps the user's saved rack presets as one JSON list in a single file, and finds the default
 * folder for that file, first copying known files over from a legacy sibling folder. Each save or
 * delete reads the whole list through LoadAll, changes it in memory and rewrites the file through
 * Persist. That file is the only shared state, and nothing coordinates two instances writing at
 * once. Before storing, saving resets listening-only settings on a clone of the parameters.
 */
using System.Text.Json;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Projects;

public sealed class UserPresetStore : IUserPresetRepository
{
    private readonly string _filePath;

    /// <summary>
    /// When no directory is given, the default folder is resolved here, so the legacy copy can run
    /// as a side effect of constructing the store.
    /// </summary>
    public UserPresetStore(string? customDirectory = null)
    {
        var root = customDirectory ?? GetDefaultAppDataDirectory();
        _filePath = Path.Combine(root, "user_presets.json");
    }

    /// <summary>
    /// Répertoire canonique : %APPDATA%\LufsForge (aligné licence, revocations, prefs).
    /// </summary>
    public static string GetDefaultAppDataDirectory()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // If the system gives no profile folder, the application's own folder is used as the root
        // instead.
        if (string.IsNullOrWhiteSpace(appData))
            appData = AppContext.BaseDirectory;

        var canonical = Path.Combine(appData, "LufsForge");
        MigrateLegacyStudioMasterFilesIfNeeded(appData, canonical);
        return canonical;
    }

    /// <summary>
    /// Copie unique des anciens fichiers (StudioMaster) vers LufsForge si la cible est absente.
    /// Ne supprime jamais le dossier legacy.
    /// </summary>
    private static void MigrateLegacyStudioMasterFilesIfNeeded(string appDataRoot, string canonicalDir)
    {
        var legacyDir = Path.Combine(appDataRoot, "StudioMaster");
        // The comparison ignores case, so the copy can never run from a folder onto itself.
        if (string.Equals(legacyDir, canonicalDir, StringComparison.OrdinalIgnoreCase))
            return;
        if (!Directory.Exists(legacyDir))
            return;

        string[] knownFiles =
        {
            "license.smlic",
            "revocations.smrev",
            "user_presets.json",
            "user_prefs.json",
            "user_preferences.json"
        };

        foreach (var name in knownFiles)
        {
            try
            {
                var src = Path.Combine(legacyDir, name);
                var dst = Path.Combine(canonicalDir, name);
                // Files already in the target are never overwritten and only missing ones are
                // copied, so later launches change nothing.
                if (!File.Exists(src) || File.Exists(dst))
                    continue;

                Directory.CreateDirectory(canonicalDir);
                File.Copy(src, dst, overwrite: false);
            }
            catch
            {
                // best-effort — ne bloque pas le premier lancement
            }
        }
    }

    public List<UserRackPreset> LoadAll()
    {
        if (!File.Exists(_filePath))
            return new();

        try
        {
            var json = File.ReadAllText(_filePath);
            // A missing file, an unreadable file or malformed JSON all give an empty list, and a
            // JSON null also becomes empty.
            return JsonSerializer.Deserialize<List<UserRackPreset>>(json, StudioMasterJson.Options) ?? new();
        }
        catch
        {
            // The unreadable file is copied to .bak first, so the next save or delete, which
            // rewrites the file from this empty list, does not erase the presets it held.
            try { File.Copy(_filePath, _filePath + ".bak", overwrite: true); } catch { }
            return new();
        }
    }

    public UserRackPreset SavePreset(string name, string presetId, string genreId, string characterId, MasteringParams parameters)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(parameters);

        var all = LoadAll();
        var cleanName = name.Trim();
        // Names are unique regardless of case, so saving "Loud" replaces an existing "loud" entry,
        // and the new entry gets a fresh Id.
        all.RemoveAll(p => string.Equals(p.Name, cleanName, StringComparison.OrdinalIgnoreCase));

        var preset = new UserRackPreset
        {
            Id = Guid.NewGuid().ToString("N"),
            Name = cleanName,
            CreatedUtc = DateTime.UtcNow,
            PresetId = presetId,
            GenreId = genreId,
            CharacterId = characterId,
            Params = parameters.Clone()
        };

        // Neutralise les modes transitoires pour ne pas polluer le preset live
        preset.Params.SoloEqBand = null;
        preset.Params.Metadata = null;
        preset.Params.CodecSimulation = CodecSimulationMode.Off;
        preset.Params.CodecDeltaOnly = false;
        preset.Params.MonitorMode = MonitorMode.Studio;
        if (preset.Params.Multiband?.Bands is not null)
        {
            foreach (var b in preset.Params.Multiband.Bands)
                b.Solo = false;
        }

        // Inserting at index 0 keeps the list newest first.
        all.Insert(0, preset);
        Persist(all);
        return preset;
    }

    public bool DeletePreset(string id)
    {
        var all = LoadAll();
        // Ids match regardless of case, and the file is rewritten only when at least one entry was
        // removed.
        var removed = all.RemoveAll(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase)) > 0;
        if (removed)
            Persist(all);
        return removed;
    }

    private void Persist(List<UserRackPreset> presets)
    {
        var dir = Path.GetDirectoryName(_filePath);
        // A bare file name has no directory part, and then the file is written to the current
        // folder without creating one.
        if (!string.IsNullOrWhiteSpace(dir))
            Directory.CreateDirectory(dir);

        var json = JsonSerializer.Serialize(presets, StudioMasterJson.Options);
        File.WriteAllText(_filePath, json);
    }
}
