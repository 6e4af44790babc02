/*
 * Supplies one shared options instance so every model reads and writes the same JSON shape:
 * property names are matched regardless of case when reading, and enums are written as their
 * member names.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StudioMaster.Core.Models;

public static class StudioMasterJson
{
    /// <summary>
    /// Shared JSON options for all StudioMaster model types (snake_case, human-readable, include nulls).
    /// </summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };
}
