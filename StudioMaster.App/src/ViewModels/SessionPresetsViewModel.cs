/*
 * Wraps the preset, preferences and session repositories for the view, filling the two observable
 * collections once at construction and rebuilding them from the repositories after each change.
 * Preferences are never cached: every read and write loads them fresh, changes one field and saves
 * them back. Saving a preset reloads the whole preset list and reselects the new entry, while
 * deleting removes only that entry locally. Session documents pass straight through to the session
 * repository.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Models;
using StudioMaster.Core.Projects;
using System.IO;

namespace StudioMaster.App.ViewModels;

public sealed partial class SessionPresetsViewModel : ObservableObject
{
    private readonly ISessionProjectRepository _sessionRepo;
    private readonly IUserPresetRepository _presetRepo;
    private readonly IUserPreferencesRepository _prefsRepo;

    [ObservableProperty]
    private UserRackPreset? _selectedUserPreset;

    public ObservableCollection<UserRackPreset> UserPresets { get; } = [];
    public ObservableCollection<RecentFileItem> RecentFiles { get; } = [];

    [ObservableProperty]
    private string _newUserPresetName = string.Empty;

    public SessionPresetsViewModel(
        ISessionProjectRepository sessionRepo,
        IUserPresetRepository presetRepo,
        IUserPreferencesRepository prefsRepo)
    {
        _sessionRepo = sessionRepo;
        _presetRepo = presetRepo;
        _prefsRepo = prefsRepo;

        foreach (var preset in _presetRepo.LoadAll())
            UserPresets.Add(preset);

        // Picks the first loaded preset, or null when the repository has none.
        SelectedUserPreset = UserPresets.FirstOrDefault();

        RefreshRecentFiles(_prefsRepo.Load());
    }

    public bool HasRecentFiles => RecentFiles.Count > 0;
    /// <summary>
    /// Loads preferences from the repository on every access.
    /// </summary>
    public string LastOpenedFolder => _prefsRepo.Load().LastOpenedFolder;

    /// <summary>
    /// Extracts the directory from a file or folder path and persists it as the
    /// last opened folder.
    /// </summary>
    public void RememberFolder(string fileOrFolderPath)
    {
        if (string.IsNullOrWhiteSpace(fileOrFolderPath))
            return;
        // A path naming an existing directory is kept as it is; anything else, such as
        // "C:\Music\mix.wav", is cut to its parent "C:\Music".
        string? folder = Directory.Exists(fileOrFolderPath)
            ? fileOrFolderPath
            : Path.GetDirectoryName(fileOrFolderPath);
        // A root path or a bare file name gives null or empty here, and nothing is saved.
        if (string.IsNullOrWhiteSpace(folder))
            return;

        var prefs = _prefsRepo.Load();
        // No save happens when the stored folder differs only in letter case.
        if (!string.Equals(prefs.LastOpenedFolder, folder, StringComparison.OrdinalIgnoreCase))
        {
            prefs.LastOpenedFolder = folder;
            _prefsRepo.Save(prefs);
        }
    }

    /// <summary>Records an opened file as a recent file (max 6).</summary>
    public void RecordRecentFile(string path)
    {
        var prefs = _prefsRepo.Load();
        // The cap of 6 is passed here, and the collection is then rebuilt from the list just
        // saved.
        prefs.AddRecentFile(path, maxItems: 6);
        _prefsRepo.Save(prefs);
        RefreshRecentFiles(prefs);
    }

    public UserRackPreset SavePreset(
        string fallbackTag,
        string presetId,
        string genreId,
        string characterId,
        MasteringParams currentParams)
    {
        // An empty or whitespace name falls back to the tag plus the current time, for example
        // "Warm (14:05)".
        var name = string.IsNullOrWhiteSpace(NewUserPresetName)
            ? $"{fallbackTag} ({DateTime.Now:HH:mm})"
            : NewUserPresetName.Trim();

        var saved = _presetRepo.SavePreset(name, presetId, genreId, characterId, currentParams);
        // The list is reloaded in full so its order matches what LoadAll returns, and the new
        // preset is found again by Id rather than by reference.
        UserPresets.Clear();
        foreach (var p in _presetRepo.LoadAll())
            UserPresets.Add(p);
        SelectedUserPreset = UserPresets.FirstOrDefault(p => p.Id == saved.Id);
        // The name box is cleared so the next save without a typed name uses the fallback again.
        NewUserPresetName = string.Empty;
        return saved;
    }

    public string? DeleteSelectedPreset()
    {
        // Returns null both when nothing is selected and when the repository reports the delete
        // failed, and the collection stays unchanged in either case.
        if (SelectedUserPreset is null)
            return null;
        // The name is taken before removal so it can still be returned.
        var name = SelectedUserPreset.Name;
        if (!_presetRepo.DeletePreset(SelectedUserPreset.Id))
            return null;
        UserPresets.Remove(SelectedUserPreset);
        SelectedUserPreset = UserPresets.FirstOrDefault();
        return name;
    }

    public void SaveSessionDocument(string filePath, SessionProjectDocument doc) =>
        _sessionRepo.Save(filePath, doc);

    public SessionProjectDocument LoadSessionDocument(string filePath) =>
        _sessionRepo.Load(filePath);

    private void RefreshRecentFiles(UserPreferences prefs)
    {
        RecentFiles.Clear();
        foreach (var path in prefs.RecentFiles)
        {
            // Blank entries are skipped, and each item shows only the file name while keeping the
            // full path.
            if (!string.IsNullOrWhiteSpace(path))
                RecentFiles.Add(new RecentFileItem(Path.GetFileName(path), path));
        }
        // HasRecentFiles is computed from the collection, so its change must be raised by hand.
        OnPropertyChanged(nameof(HasRecentFiles));
    }
}

public sealed record RecentFileItem(string FileName, string FullPath);
