/*
 * Declares loading and saving one UserPreferences object without any path argument.
 */
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Abstractions;

public interface IUserPreferencesRepository
{
    UserPreferences Load();

    void Save(UserPreferences prefs);
}
