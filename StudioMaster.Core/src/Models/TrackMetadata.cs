/*
 * Holds the text tags written with an export, plus a derived emptiness check and a copy method.
 * Each string defaults to empty and the track number to null.
 */
using System.Text.Json.Serialization;

namespace StudioMaster.Core.Models;

public sealed class TrackMetadata
{
    public string Title { get; set; } = string.Empty;

    public string Artist { get; set; } = string.Empty;

    public string Album { get; set; } = string.Empty;

    public ushort? TrackNumber { get; set; }

    public string Year { get; set; } = string.Empty;

    public string Isrc { get; set; } = string.Empty;

    public string Comment { get; set; } = string.Empty;

    /// <summary>
    /// Whitespace-only strings count as empty, but a TrackNumber of 0 does not, since only HasValue
    /// is tested; JsonIgnore keeps this out of saved JSON.
    /// </summary>
    [JsonIgnore]
    public bool IsEmpty =>
        string.IsNullOrWhiteSpace(Title) &&
        string.IsNullOrWhiteSpace(Artist) &&
        string.IsNullOrWhiteSpace(Album) &&
        !TrackNumber.HasValue &&
        string.IsNullOrWhiteSpace(Year) &&
        string.IsNullOrWhiteSpace(Isrc) &&
        string.IsNullOrWhiteSpace(Comment);

    public TrackMetadata Clone() => new()
    {
        Title = Title,
        Artist = Artist,
        Album = Album,
        TrackNumber = TrackNumber,
        Year = Year,
        Isrc = Isrc,
        Comment = Comment
    };
}
