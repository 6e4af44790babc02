/*
 * Supplies the built-in sound-character profiles as three parallel lists in French, English and
 * Spanish. The lists share the same Ids in the same order, so an Id chosen from one language's
 * list maps to the same entry in the others.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Presets;

/// <summary>
/// Profils de caractère sonore appliqués par dessus une signature d'instrument/genre.
/// </summary>
public sealed record CharacterProfile(
    string Id,
    string Name,
    string ShortTag,
    string Description);

public static class CharacterProfiles
{
    /// <summary>
    /// Matching ignores case, so "FR" and "Es" work. Any code other than fr or es gets English, and
    /// a null code throws NullReferenceException from ToLowerInvariant.
    /// </summary>
    public static IReadOnlyList<CharacterProfile> GetLocalized(string languageCode)
        => languageCode.ToLowerInvariant() switch
        {
            "fr" => All,
            "es" => AllSpanish,
            _ => AllEnglish,
        };

    /// <summary>
    /// Searches only the French list, so callers get French names. An unknown Id falls back to the
    /// first entry, balanced. For example, GetById("Punchy") finds punchy, while GetById("lofi")
    /// returns balanced.
    /// </summary>
    public static CharacterProfile GetById(string id)
        => All.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase))
           ?? All[0];

    /// <summary>
    /// Order matters: index 0 is the GetById fallback and the default CharacterId of
    /// UserRackPreset.
    /// </summary>
    public static IReadOnlyList<CharacterProfile> All { get; } =
    [
        new CharacterProfile("balanced", "Équilibré (Genre)", "AUTO",
            "Respecte fidèlement la signature du genre musical sélectionné sans coloration additionnelle."),
        new CharacterProfile("transparent", "Transparent / Studio", "PURE",
            "Dynamique et transitoires préservés, saturation minimale, idéal pour un master naturel audiophile."),
        new CharacterProfile("punchy", "Punchy / Moderne", "PUNCH",
            "Compression Glue plus ferme, Pré-Clipper 4× renforcé et présence affirmée pour un impact commercial maximal."),
        new CharacterProfile("analog", "Chaleureux / Analogique", "WARM",
            "Couleur Tube/Tape accentuée, assise grave veloutée et aigus soyeux sans agressivité numérique."),
        new CharacterProfile("vocal", "Clair / Vocal", "VOCAL",
            "Médiums voix centrés (Mid 1–3 kHz), bas-médiums nettoyés et air stéréo maîtrisé."),
    ];

    /// <summary>
    /// This list and the Spanish one must gain the same Ids as All when a profile is added, since
    /// GetById only searches All and GetLocalized returns them unchanged.
    /// </summary>
    public static IReadOnlyList<CharacterProfile> AllEnglish { get; } =
    [
        new CharacterProfile("balanced", "Balanced (Genre)", "AUTO",
            "Follows the selected genre signature faithfully with zero extra coloration."),
        new CharacterProfile("transparent", "Transparent / Studio", "PURE",
            "Preserves natural transients and dynamics with minimal saturation."),
        new CharacterProfile("punchy", "Punchy / Modern", "PUNCH",
            "Firmer Glue bus compression, 4× Pre-Clipper density and forward presence."),
        new CharacterProfile("analog", "Warm / Analog", "WARM",
            "Richer Tube/Tape harmonic warmth, velvety lows and silky highs."),
        new CharacterProfile("vocal", "Clear / Vocal", "VOCAL",
            "Mid-focused vocal clarity (1–3 kHz), clean low-mids and controlled stereo air."),
    ];

    public static IReadOnlyList<CharacterProfile> AllSpanish { get; } =
    [
        new CharacterProfile("balanced", "Equilibrado (Género)", "AUTO",
            "Respeta la firma tonal del género musical seleccionado sin coloración extra."),
        new CharacterProfile("transparent", "Transparente / Estudio", "PURE",
            "Preserva transitorios y dinámica natural con saturación mínima."),
        new CharacterProfile("punchy", "Punchy / Moderno", "PUNCH",
            "Compresión Glue más firme, Pre-Clipper 4× y presencia comercial."),
        new CharacterProfile("analog", "Cálido / Analógico", "WARM",
            "Color Tube/Tape acentuado, graves sedosos y agudos suaves."),
        new CharacterProfile("vocal", "Claro / Vocal", "VOCAL",
            "Enfoque Mid 1–3 kHz para la voz, medios-graves limpios y aire estéreo controlado."),
    ];
}
