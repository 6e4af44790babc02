/*
 * Writes and reads session project documents as JSON at a path the caller gives. The static store
 * does the work, and the repository class forwards to it to serve ISessionProjectRepository.
 */
using System.Text.Json;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Projects;

/// <summary>
/// Sérialisation JSON des sessions <c>.smproj</c>.
/// </summary>
public static class SessionProjectStore
{
    public static void Save(string filePath, SessionProjectDocument document)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        ArgumentNullException.ThrowIfNull(document);

        // A bare file name has no directory part, so folder creation is skipped and the path
        // resolves against the working directory.
        var dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrWhiteSpace(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // The caller's document is stamped before serializing, so it keeps the new save time even
        // if the write then fails.
        document.SavedUtc = DateTime.UtcNow;
        var json = JsonSerializer.Serialize(document, StudioMasterJson.Options);
        File.WriteAllText(filePath, json);
    }

    public static SessionProjectDocument Load(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        var json = File.ReadAllText(filePath);
        // A file holding only the JSON literal null deserializes to null and is rejected; missing
        // Params or AutoMasterNotes get defaults below so callers need no null checks.
        var doc = JsonSerializer.Deserialize<SessionProjectDocument>(json, StudioMasterJson.Options)
            ?? throw new InvalidDataException("Fichier de session .smproj invalide.");
        doc.Params ??= new MasteringParams();
        doc.AutoMasterNotes ??= [];
        return doc;
    }
}

/// <summary>Implémentation fichier du dépôt de session.</summary>
public sealed class FileSessionProjectRepository : ISessionProjectRepository
{
    public void Save(string filePath, SessionProjectDocument document)
        => SessionProjectStore.Save(filePath, document);

    public SessionProjectDocument Load(string filePath)
        => SessionProjectStore.Load(filePath);
}
