/*
 * Contract for user rack presets stored as MasteringParams snapshots. It can load them all, save
 * one under a name with preset, genre and character ids, or delete one by id, where the bool
 * reports the outcome.
 */
using StudioMaster.Core.Models;
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Abstractions;

/// <summary>Filesystem-backed user presets (app data folder).</summary>
public interface IUserPresetRepository
{
    List<UserRackPreset> LoadAll();

    /// <summary>Persists a snapshot for this genre/character pair, replacing any previous row with the same key.</summary>
    UserRackPreset SavePreset(
        string name,
        string presetId,
        string genreId,
        string characterId,
        MasteringParams parameters);

    bool DeletePreset(string id);
}
