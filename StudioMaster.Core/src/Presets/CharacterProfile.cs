/*
 * Holds the five sound character profiles in French, English and Spanish, and returns a list by
 * language code or a single French profile by id. All three lists use the same ids in the same
 * order, so an id taken from one language resolves in the others.
 */
namespace StudioMaster.Core.Presets;

public sealed record CharacterProfile(
    string Id,
    string Name,
    string ShortTag,
    string Description);

public static class CharacterProfiles
{
    /// <summary>
    /// Only exact two-letter codes match, after lower-casing: "FR" gives French, but "fr-CA", "de"
    /// and every other code give English.
    /// </summary>
    public static IReadOnlyList<CharacterProfile> GetLocalized(string languageCode) => languageCode.ToLowerInvariant() switch
    {
        "fr" => All,
        "es" => AllSpanish,
        _ => AllEnglish
    };

    /// <summary>
    /// This searches only the French list, so the result is always in French whatever language is
    /// shown. An unknown id such as "lofi" returns All[0], "balanced".
    /// </summary>
    public static CharacterProfile GetById(string id)
        => All.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase)) ?? All[0];

    /// <summary>
    /// Serves as the fallback list for GetById, so "balanced" has to stay at index 0.
    /// </summary>
    public static IReadOnlyList<CharacterProfile> All { get; } = new[]
    {
        new CharacterProfile("balanced", "Équilibré (Genre)", "AUTO", "Respecte fidèlement la signature du genre musical sélectionné sans coloration additionnelle."),
        new CharacterProfile("transparent", "Transparent / Studio", "PURE", "Dynamique et transitoires préservés, saturation minimale, idéal pour un master naturel audiophile."),
        new CharacterProfile("punchy", "Punchy / Moderne", "PUNCH", "Compression Glue plus ferme, Pré-Clipper 4× renforcé et présence affirmée pour un impact commercial maximal."),
        new CharacterProfile("analog", "Chaleureux / Analogique", "WARM", "Couleur Tube/Tape accentuée, assise grave veloutée et aigus soyeux sans agressivité numérique."),
        new CharacterProfile("vocal", "Clair / Vocal", "VOCAL", "Médiums voix centrés (Mid 1–3 kHz), bas-médiums nettoyés et air stéréo maîtrisé.")
    };

    /// <summary>
    /// Ids and order have to match the French list exactly, because lookups by id are shared across
    /// languages.
    /// </summary>
    public static IReadOnlyList<CharacterProfile> AllEnglish { get; } = new[]
    {
        new CharacterProfile("balanced", "Balanced (Genre)", "AUTO", "Follows the selected genre signature faithfully with zero extra coloration."),
        new CharacterProfile("transparent", "Transparent / Studio", "PURE", "Preserves natural transients and dynamics with minimal saturation."),
        new CharacterProfile("punchy", "Punchy / Modern", "PUNCH", "Firmer Glue bus compression, 4× Pre-Clipper density and forward presence."),
        new CharacterProfile("analog", "Warm / Analog", "WARM", "Richer Tube/Tape harmonic warmth, velvety lows and silky highs."),
        new CharacterProfile("vocal", "Clear / Vocal", "VOCAL", "Mid-focused vocal clarity (1–3 kHz), clean low-mids and controlled stereo air.")
    };

    /// <summary>
    /// Spanish entries keep the same ids, order and ShortTag values as the other two lists.
    /// </summary>
    public static IReadOnlyList<CharacterProfile> AllSpanish { get; } = new[]
    {
        new CharacterProfile("balanced", "Equilibrado (Género)", "AUTO", "Respeta la firma tonal del género musical seleccionado sin coloración extra."),
        new CharacterProfile("transparent", "Transparente / Estudio", "PURE", "Preserva transitorios y dinámica natural con saturación mínima."),
        new CharacterProfile("punchy", "Punchy / Moderno", "PUNCH", "Compresión Glue más firme, Pre-Clipper 4× y presencia comercial."),
        new CharacterProfile("analog", "Cálido / Analógico", "WARM", "Color Tube/Tape acentuado, graves sedosos y agudos suaves."),
        new CharacterProfile("vocal", "Claro / Vocal", "VOCAL", "Enfoque Mid 1–3 kHz para la voz, medios-graves limpios y aire estéreo controlado.")
    };
}
