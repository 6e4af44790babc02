/*
 * Implements the session repository by passing each call directly to SessionProjectStore, so it
 * has the same exceptions and side effects.
 */
using StudioMaster.Core.Abstractions;

namespace StudioMaster.Core.Projects;

public sealed class FileSessionProjectRepository : ISessionProjectRepository
{
    public void Save(string filePath, SessionProjectDocument document)
        => SessionProjectStore.Save(filePath, document);

    public SessionProjectDocument Load(string filePath) => SessionProjectStore.Load(filePath);
}
