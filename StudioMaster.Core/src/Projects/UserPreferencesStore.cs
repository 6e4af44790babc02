/*
 * Holds the user's preferences and stores them as user_prefs.json in the app data directory or a
 * chosen directory. Loading never throws: a missing, broken or null file yields defaults. Saving
 * writes to a unique temporary file and then moves it over the target, so the real file is either
 * the old one or the complete new one.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Projects;

public sealed class UserPreferences
{
    public bool HasSeenWelcomeTour { get; set; }
    public List<string> CompletedTours { get; set; } = [];
    public string Language { get; set; } = "fr";
    public List<string> RecentFiles { get; set; } = [];
    public string? LastOpenedFolder { get; set; }
    public string PreferredStemEngineMode { get; set; } = "AnalyticRealtime";
    public bool TelemetryOptOut { get; set; } = false;
    public string? AnonymousInstanceId { get; set; }
    public bool LowGpuMode { get; set; }
    public string? PreferredNeuralPackId { get; set; }

    /// <summary>
    /// Keeps a most-recent-first list with no duplicates, ignoring case. With [a,b,c] and "C", the
    /// result is [C,a,b]. When a seventh path is added with the default limit of 6, the oldest
    /// entry is dropped.
    /// </summary>
    public void AddRecentFile(string filePath, int maxItems = 6)
    {
        if (string.IsNullOrWhiteSpace(filePath)) return;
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

        // Any exception, such as bad JSON or a locked file, is swallowed, and defaults are
        // returned.
        try
        {
            var json = File.ReadAllText(_filePath);
            var prefs = JsonSerializer.Deserialize<UserPreferences>(json, StudioMasterJson.Options);
            if (prefs != null)
            {
                prefs.CompletedTours ??= [];
                prefs.RecentFiles ??= [];
                return prefs;
            }
        }
        catch
        {
        }

        return new UserPreferences();
    }

    public void Save(UserPreferences prefs)
    {
        ArgumentNullException.ThrowIfNull(prefs);
        try
        {
            var dir = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrWhiteSpace(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var json = JsonSerializer.Serialize(prefs, StudioMasterJson.Options);
            // The process id and GUID make the temporary name unique, so concurrent saves never
            // write the same temporary file.
            var tempFilePath = $"{_filePath}.{Environment.ProcessId}.{Guid.NewGuid():N}.tmp";
            // Written as UTF-8 without a byte-order mark.
            File.WriteAllText(tempFilePath, json, new UTF8Encoding(false));
            try
            {
                File.Move(tempFilePath, _filePath, overwrite: true);
            }
            finally
            {
                try
                {
                    // After a successful move the temporary file no longer exists. This only
                    // cleans up after a failed move.
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }
                }
                catch
                {
                }
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
