/*
 * Keeps global preferences, including the recent-files list, in user_prefs.json. Load never throws
 * on a missing or bad file and returns defaults instead, while Save rewrites the whole file.
 */
using System.Text.Json;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Projects;

/// <summary>
/// Préférences globales de l'application stockées dans %AppData%\StudioMaster\user_prefs.json.
/// </summary>
public sealed class UserPreferences
{
    public string Language { get; set; } = "fr";
    public bool HasSeenWelcomeTour { get; set; }
    public List<string> CompletedTours { get; set; } = new();
    public string? LastOpenedFolder { get; set; }
    public List<string> RecentFiles { get; set; } = [];

    /// <summary>
    /// Moves filePath to the front, dropping any earlier entry that differs only in case, then cuts
    /// the list to maxItems. For example, adding a new path to six entries removes the oldest one.
    /// A maxItems of 0 leaves the list empty, and a negative value makes RemoveRange throw.
    /// </summary>
    public void AddRecentFile(string filePath, int maxItems = 6)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        // The list is settable and may be null after deserializing or a caller's assignment, so it
        // is recreated first.
        RecentFiles ??= [];
        RecentFiles.RemoveAll(p => string.Equals(p, filePath, StringComparison.OrdinalIgnoreCase));
        RecentFiles.Insert(0, filePath);
        if (RecentFiles.Count > maxItems)
        {
            RecentFiles.RemoveRange(maxItems, RecentFiles.Count - maxItems);
        }
    }
}

public sealed class UserPreferencesStore : IUserPreferencesRepository
{
    private readonly string _filePath;

    public UserPreferencesStore(string? customDirectory = null)
    {
        var dir = customDirectory ?? UserPresetStore.GetDefaultAppDataDirectory();
        _filePath = Path.Combine(dir, "user_prefs.json");
    }

    public UserPreferences Load()
    {
        if (!File.Exists(_filePath))
        {
            return new UserPreferences();
        }

        // Read failures as well as parse failures end in the defaults below, so a broken file
        // never stops startup.
        try
        {
            var json = File.ReadAllText(_filePath);
            var result = JsonSerializer.Deserialize<UserPreferences>(json, StudioMasterJson.Options);
            if (result is not null)
            {
                // Lists written as null in the file are replaced so callers can iterate them
                // without checks.
                result.CompletedTours ??= [];
                result.RecentFiles ??= [];
                return result;
            }
        }
        catch
        {
            // ignore parse errors
        }

        return new UserPreferences();
    }

    public void Save(UserPreferences prefs)
    {
        ArgumentNullException.ThrowIfNull(prefs);
        var dir = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrWhiteSpace(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var json = JsonSerializer.Serialize(prefs, StudioMasterJson.Options);
        File.WriteAllText(_filePath, json);
    }
}
