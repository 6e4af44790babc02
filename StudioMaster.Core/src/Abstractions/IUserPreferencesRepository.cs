/*
 * Contract for loading and saving the whole UserPreferences object. Save takes the full set, so a
 * single field changes by loading, modifying and saving back.
 */
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Abstractions;

/// <summary>Persist simple UI/audio preferences (e.g. last export path).</summary>
public interface IUserPreferencesRepository
{
    UserPreferences Load();
    void Save(UserPreferences prefs);
}
