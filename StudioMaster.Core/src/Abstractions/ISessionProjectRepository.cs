using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Abstractions;

/// <summary>Persist a mastering session as a JSON file (<c>.smproj</c>).</summary>
public interface ISessionProjectRepository
{
    /// <summary>Persists session JSON to <paramref name="filePath"/>.</summary>
    void Save(string filePath, SessionProjectDocument document);

    /// <summary>Loads session JSON; returns a fresh document if the file is missing.</summary>
    SessionProjectDocument Load(string filePath);
}
