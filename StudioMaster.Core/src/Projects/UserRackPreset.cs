/*
 * Describes a user-saved rack preset: which preset, genre and character it selects, plus the full
 * mastering parameters. Each new instance gets a fresh identity and creation time.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Projects;

public sealed class UserRackPreset
{
    /// <summary>
    /// The N format gives 32 hex digits with no hyphens. A value stored in JSON replaces it on
    /// load.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "Custom Preset";
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

    public string PresetId { get; set; } = "spotify_standard";
    public string GenreId { get; set; } = "rock_grunge";
    public string CharacterId { get; set; } = "balanced";

    public MasteringParams Params { get; set; } = new();
}
