/*
 * Declares saving and loading a SessionProjectDocument at a given file path.
 */
using StudioMaster.Core.Projects;
namespace StudioMaster.Core.Abstractions;
public interface ISessionProjectRepository {
    void Save(string filePath, SessionProjectDocument document);
    SessionProjectDocument Load(string filePath);
}
