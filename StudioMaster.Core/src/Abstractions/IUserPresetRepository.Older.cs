/*
 * Declares listing, saving and deleting user rack presets; a save returns the preset record and a
 * delete reports its outcome as a bool.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Abstractions;

public interface IUserPresetRepository
{
    List<Projects.UserRackPreset> LoadAll();

    Projects.UserRackPreset SavePreset(string name, string presetId, string genreId, string characterId, MasteringParams parameters);

    bool DeletePreset(string id);
}
