/*
 * Supplies the built-in genre mastering profiles as a single list, with names and descriptions in
 * French and no per-language variants, plus a case-insensitive lookup by Id.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Presets;

/// <summary>
/// Profils masters ciblés par style musical.
/// </summary>
public sealed record GenreProfile(
    string Id,
    string Name,
    string ShortTag,
    string Description);

public static class GenreProfiles
{
    /// <summary>
    /// Unknown Ids fall back to the first entry, rock_grunge, which is also UserRackPreset's
    /// default GenreId. For example, GetById("TECHNO") returns techno, but GetById("jazz") returns
    /// rock_grunge rather than jazz_acoustic, because only the whole Id is matched.
    /// </summary>
    public static GenreProfile GetById(string id)
        => All.FirstOrDefault(g => string.Equals(g.Id, id, StringComparison.OrdinalIgnoreCase))
           ?? All[0];

    /// <summary>
    /// Ids are the keys a saved preset keeps in GenreId, so a preset saved with an Id later renamed
    /// here would get rock_grunge back from GetById; names and tags can change without that effect.
    /// auto_neutral comes last and is not the fallback.
    /// </summary>
    public static IReadOnlyList<GenreProfile> All { get; } =
    [
        new GenreProfile("rock_grunge", "Rock / Grunge", "ROCK",
            "Assise basse/kick tendue, débouage guitares 265 Hz, mordant 1.2–2.8 kHz, saturation Tube 4× et Pré-Clipper pour une forte puissance sonore."),
        new GenreProfile("hard_rock_metal", "Hard Rock / Metal", "METAL",
            "Graves ultra-serrés, guitares palm-mute propres, Pré-Clipper ferme et limiteur rapide 8× pour impact maximal."),
        new GenreProfile("pop", "Pop / Modern Pop", "POP",
            "Voix en avant (Mid 1.2 kHz), Air brillant 12.5 kHz, compression Glue moderne et largeur stéréo polie."),
        new GenreProfile("hiphop_trap", "Hip-Hop / Rap / Trap", "HIP-HOP",
            "Sub 808 profond (52 Hz), voix dégagée, Pré-Clipper marqué pour kick/clap percutants."),
        new GenreProfile("techno", "Techno / Industrial", "TECHNO",
            "Mono Maker 140 Hz béton pour club, kick/sub massif, Glue ferme + Pré-Clipper 4× haute densité."),
        new GenreProfile("house", "House / Tech House", "HOUSE",
            "Groove basse/kick (62 Hz), Tape chaud 4×, ouverture stéréo progressive et release musical."),
        new GenreProfile("trance_edm", "Trance / Progressive / EDM", "TRANCE",
            "Supersaws nettoyés (280 Hz), Side Air euphorique 8.5–13 kHz, largeur stéréo étendue et punch maximal."),
        new GenreProfile("dnb_dubstep", "Drum & Bass / Dubstep", "DNB",
            "Sub 48 Hz massif, médiums neuro/snare puissants, Pré-Clipper 4× + Limiteur 8× ultra-rapide."),
        new GenreProfile("disco_funk", "Disco / Funk / Nu-Disco", "DISCO",
            "Basse slap chaleureuse, guitares/cuivres précis, Tape analogique et respiration rythmique."),
        new GenreProfile("rnb_soul", "R&B / Soul / Neo-Soul", "R&B",
            "Sub velouté, chaleur Tube, voix intime et dynamique douce préservée."),
        new GenreProfile("reggae_dub", "Reggae / Dub", "DUB",
            "Basse reine (62 Hz), Tape vintage, aigus doux sans agressivité."),
        new GenreProfile("jazz_acoustic", "Jazz / Acoustique", "JAZZ",
            "Interventions chirurgicales ultra-légères, dynamique LRA naturelle préservée, zéro clipping."),
        new GenreProfile("classical", "Classique / Orchestral", "CLASSIQUE",
            "Transparence maximale, compression désactivée, image stéréo naturelle intacte."),
        new GenreProfile("indie_lofi", "Indie / Lo-Fi / Folk", "INDIE",
            "Chaleur Tape organique, grain médium préservé et dynamique musicale."),
        new GenreProfile("auto_neutral", "Auto / Neutre Équilibré", "NEUTRE",
            "Analyse spectrale et dynamique polyvalente adaptée à tout type de mix."),
    ];
}
