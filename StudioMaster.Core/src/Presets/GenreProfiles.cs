/*
 * Lists the seventeen genre profiles in French, English and Spanish, and returns either a whole
 * list for a language code or one profile by id. The three lists are parallel: each entry has the
 * same Id at the same position, and only Name, Description and sometimes ShortTag are translated.
 * Code that stores a genre should keep the Id, because ShortTag varies by language ("CLASSIQUE",
 * "CLASSICAL", "CLÁSICA") and Name can too. The figures inside the descriptions are display text
 * only; nothing here reads or parses them.
 */
namespace StudioMaster.Core.Presets;

/// <summary>
/// A display entry: Id is the stable key used for lookup, and the other three fields are shown to
/// the user.
/// </summary>
public sealed record GenreProfile(
    string Id,
    string Name,
    string ShortTag,
    string Description);

public static class GenreProfiles
{
    /// <summary>
    /// Picks a list by language code, falling back to English for anything unrecognised.
    /// </summary>
    public static IReadOnlyList<GenreProfile> GetLocalized(string languageCode)
    {
        // A null code becomes "en", and whitespace and case are removed, so " Es " gives Spanish.
        // Region forms such as "es-MX" do not match and give English.
        return (languageCode ?? "en").Trim().ToLowerInvariant() switch
        {
            "fr" => All,
            "es" => AllSpanish,
            _ => AllEnglish
        };
    }

    /// <summary>
    /// Returns the profile with a matching id, or the first entry of the chosen list when there is
    /// no match, so it never returns null. It throws only if the chosen list is empty.
    /// </summary>
    public static GenreProfile GetById(string id, string? languageCode = null)
    {
        // Without a language code the French list is used, unlike GetLocalized(null), which gives
        // English. For example, GetById("pop") returns the French entry, while GetById("pop",
        // "en") returns the English one.
        var source = languageCode is null ? All : GetLocalized(languageCode);
        // Ids match regardless of case, so "POP" finds "pop". An unknown id such as "ambient"
        // falls back to "rock_grunge" in the same language, because that entry sits at index 0 of
        // every list.
        return source.FirstOrDefault(g => string.Equals(g.Id, id, StringComparison.OrdinalIgnoreCase))
            ?? source[0];
    }

    /// <summary>
    /// Serves as the default list for GetById when no language is given, so its order and first
    /// entry decide the fallback result.
    /// </summary>
    public static IReadOnlyList<GenreProfile> All { get; } = new[]
    {
        new GenreProfile("rock_grunge", "Rock / Grunge", "ROCK", "Assise basse/kick tendue, débouage guitares 265 Hz, mordant 1.2 à 2.8 kHz, saturation Tube 4x et Pré-Clipper pour une forte puissance sonore."),
        new GenreProfile("hard_rock_metal", "Hard Rock / Metal", "METAL", "Graves ultra-serrés, guitares palm-mute propres, Pré-Clipper ferme et limiteur rapide 8x pour impact maximal."),
        new GenreProfile("pop", "Pop / Modern Pop", "POP", "Voix en avant (Mid 1.2 kHz), Air brillant 12.5 kHz, compression Glue moderne et largeur stéréo polie."),
        new GenreProfile("hiphop_trap", "Hip-Hop / Rap / Trap", "HIP-HOP", "Sub 808 profond (52 Hz), voix dégagée, Pré-Clipper marqué pour kick/clap percutants."),
        new GenreProfile("techno", "Techno / Industrial", "TECHNO", "Mono Maker 140 Hz béton pour club, kick/sub massif, Glue ferme + Pré-Clipper 4x haute densité."),
        new GenreProfile("house", "House / Tech House", "HOUSE", "Groove basse/kick (62 Hz), Tape chaud 4x, ouverture stéréo progressive et release musical."),
        new GenreProfile("trance_edm", "Trance / Progressive / EDM", "TRANCE", "Supersaws nettoyés (280 Hz), Side Air euphorique 8.5 à 13 kHz, largeur stéréo étendue et punch maximal."),
        new GenreProfile("dnb_dubstep", "Drum & Bass / Dubstep", "DNB", "Sub 48 Hz massif, médiums neuro/snare puissants, Pré-Clipper 4x + Limiteur 8x ultra-rapide."),
        new GenreProfile("disco_funk", "Disco / Funk / Nu-Disco", "DISCO", "Basse slap chaleureuse, guitares/cuivres précis, Tape analogique et respiration rythmique."),
        new GenreProfile("rnb_soul", "R&B / Soul / Neo-Soul", "R&B", "Sub velouté, chaleur Tube, voix intime et dynamique douce préservée."),
        new GenreProfile("reggae_dub", "Reggae / Dub", "DUB", "Basse reine (62 Hz), Tape vintage, aigus doux sans agressivité."),
        new GenreProfile("jazz_acoustic", "Jazz / Acoustique", "JAZZ", "Interventions chirurgicales ultra-légères, dynamique LRA naturelle préservée, zéro clipping."),
        new GenreProfile("classical", "Classique / Orchestral", "CLASSIQUE", "Transparence maximale, compression désactivée, image stéréo naturelle intacte."),
        new GenreProfile("indie_lofi", "Indie / Lo-Fi / Folk", "INDIE", "Chaleur Tape organique, grain médium préservé et dynamique musicale."),
        new GenreProfile("podcast_voice", "Podcast / Voix Off", "PODCAST", "Clarté vocale ciblée (-16 LUFS), Sub-HPF 78 Hz anti-plosives, De-Harsh anti-sibilance et compression régulière."),
        new GenreProfile("broadcast_ebu_r128", "Broadcast / TV (EBU R128)", "BROADCAST", "Conformité stricte TV / Radio EBU R128 (-23.0 LUFS, -1.0 dBTP, 48 kHz) avec transparence maximale."),
        new GenreProfile("auto_neutral", "Auto / Neutre Équilibré", "NEUTRE", "Analyse spectrale et dynamique polyvalente adaptée à tout type de mix.")
    };

    /// <summary>
    /// The English list, which GetLocalized returns for null and unrecognised codes. It has to keep
    /// the same ids in the same order as All.
    /// </summary>
    public static IReadOnlyList<GenreProfile> AllEnglish { get; } = new[]
    {
        new GenreProfile("rock_grunge", "Rock / Grunge", "ROCK", "Tight bass/kick foundation, 265 Hz guitar mud cleanup, 1.2 to 2.8 kHz bite, 4x Tube saturation and Pre-Clipper density."),
        new GenreProfile("hard_rock_metal", "Hard Rock / Metal", "METAL", "Ultra-tight lows, clean palm-mute guitars, firm Pre-Clipper and fast 8x limiter for maximum impact."),
        new GenreProfile("pop", "Pop / Modern Pop", "POP", "Forward vocals (Mid 1.2 kHz), crisp 12.5 kHz air, modern Glue bus compression and polished stereo width."),
        new GenreProfile("hiphop_trap", "Hip-Hop / Rap / Trap", "HIP-HOP", "Deep 808 sub (52 Hz), clear vocal pocket, assertive Pre-Clipper for hard-hitting kicks and claps."),
        new GenreProfile("techno", "Techno / Industrial", "TECHNO", "Rock-solid 140 Hz Mono Maker for club systems, heavy kick/sub, firm Glue and 4x Pre-Clipper density."),
        new GenreProfile("house", "House / Tech House", "HOUSE", "Warm bass/kick groove (62 Hz), 4x Tape color, progressive stereo spread and musical release."),
        new GenreProfile("trance_edm", "Trance / Progressive / EDM", "TRANCE", "Cleaned supersaws (280 Hz), euphoric Side Air (8.5 to 13 kHz), wide stereo field and peak punch."),
        new GenreProfile("dnb_dubstep", "Drum & Bass / Dubstep", "DNB", "Massive 48 Hz sub, authoritative snare/neuro mids, 4x Pre-Clipper and ultra-fast 8x limiter."),
        new GenreProfile("disco_funk", "Disco / Funk / Nu-Disco", "DISCO", "Warm slap bass, articulate guitars/horns, analog Tape sheen and rhythmic breathing."),
        new GenreProfile("rnb_soul", "R&B / Soul / Neo-Soul", "R&B", "Velvety sub-bass, Tube warmth, intimate vocal clarity and preserved smooth dynamics."),
        new GenreProfile("reggae_dub", "Reggae / Dub", "DUB", "Deep foundational bass (62 Hz), vintage Tape warmth and smooth non-fatiguing highs."),
        new GenreProfile("jazz_acoustic", "Jazz / Acoustic", "JAZZ", "Ultra-gentle surgical touch preserving natural LRA dynamics with zero clipping."),
        new GenreProfile("classical", "Classical / Orchestral", "CLASSICAL", "Maximum transparency, bus compression bypassed, natural concert stereo image preserved."),
        new GenreProfile("indie_lofi", "Indie / Lo-Fi / Folk", "INDIE", "Organic Tape warmth, authentic midrange character and musical dynamics."),
        new GenreProfile("podcast_voice", "Podcast / Voiceover", "PODCAST", "Focused vocal intelligibility (-16 LUFS), 78 Hz plosive Sub-HPF, De-Harsh sibilance control and smooth leveling."),
        new GenreProfile("broadcast_ebu_r128", "Broadcast / TV (EBU R128)", "BROADCAST", "Strict EBU R128 TV & Radio compliance (-23.0 LUFS, -1.0 dBTP, 48 kHz) with transparent dynamics."),
        new GenreProfile("auto_neutral", "Auto / Balanced Neutral", "NEUTRAL", "Versatile spectral and dynamic analysis adapted to any music mix.")
    };

    /// <summary>
    /// The Spanish list, kept parallel to the other two; only "classical" and "auto_neutral" have a
    /// translated ShortTag here.
    /// </summary>
    public static IReadOnlyList<GenreProfile> AllSpanish { get; } = new[]
    {
        new GenreProfile("rock_grunge", "Rock / Grunge", "ROCK", "Base grave/bombo firme, limpieza de barro en guitarras (265 Hz), mordida 1.2 a 2.8 kHz y saturación Tube 4x."),
        new GenreProfile("hard_rock_metal", "Hard Rock / Metal", "METAL", "Graves ultracontrolados, guitarras palm-mute limpias, Pre-Clipper firme y limitador rápido 8x."),
        new GenreProfile("pop", "Pop / Modern Pop", "POP", "Voz al frente (Mid 1.2 kHz), aire brillante 12.5 kHz, compresión Glue moderna y amplitud estéreo pulida."),
        new GenreProfile("hiphop_trap", "Hip-Hop / Rap / Trap", "HIP-HOP", "Sub 808 profundo (52 Hz), voz clara, Pre-Clipper firme para bombos y palmas potentes."),
        new GenreProfile("techno", "Techno / Industrial", "TECHNO", "Mono Maker 140 Hz sólido para club, bombo/sub masivo, Glue firme y Pre-Clipper 4x de alta densidad."),
        new GenreProfile("house", "House / Tech House", "HOUSE", "Groove bajo/bombo (62 Hz), cinta Tape cálida 4x, apertura estéreo progresiva y release musical."),
        new GenreProfile("trance_edm", "Trance / Progressive / EDM", "TRANCE", "Supersaws limpios (280 Hz), Side Air eufórico (8.5 a 13 kHz), imagen amplia y pegada máxima."),
        new GenreProfile("dnb_dubstep", "Drum & Bass / Dubstep", "DNB", "Sub 48 Hz masivo, medios potentes, Pre-Clipper 4x y limitador 8x ultrarrápido."),
        new GenreProfile("disco_funk", "Disco / Funk / Nu-Disco", "DISCO", "Bajo cálido, guitarras/metales precisos, cinta analógica Tape y respiración rítmica."),
        new GenreProfile("rnb_soul", "R&B / Soul / Neo-Soul", "R&B", "Sub aterciopelado, calidez Tube, voz íntima y dinámica suave preservada."),
        new GenreProfile("reggae_dub", "Reggae / Dub", "DUB", "Bajo profundo protagonista (62 Hz), cinta Tape vintage y agudos suaves sin fatiga."),
        new GenreProfile("jazz_acoustic", "Jazz / Acústico", "JAZZ", "Intervención quirúrgica muy sutil preservando dinámica natural LRA y cero clipping."),
        new GenreProfile("classical", "Clásica / Orquestal", "CLÁSICA", "Máxima transparencia, compresión desactivada e imagen estéreo natural intacta."),
        new GenreProfile("indie_lofi", "Indie / Lo-Fi / Folk", "INDIE", "Calidez orgánica Tape, carácter de medios preservado y dinámica musical."),
        new GenreProfile("podcast_voice", "Podcast / Voz en Off", "PODCAST", "Claridad vocal optimizada (-16 LUFS), Sub-HPF 78 Hz anti-plosivos, De-Harsh y nivelación suave."),
        new GenreProfile("broadcast_ebu_r128", "Broadcast / TV (EBU R128)", "BROADCAST", "Cumplimiento estricto TV y Radio EBU R128 (-23.0 LUFS, -1.0 dBTP, 48 kHz) con máxima transparencia."),
        new GenreProfile("auto_neutral", "Auto / Neutro Equilibrado", "NEUTRO", "Análisis espectral y dinámico versátil adaptado a cualquier tipo de mezcla.")
    };
}
