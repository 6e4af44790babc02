/*
 * Holds the fixed catalogue of mastering delivery targets and turns a chosen target into starting
 * mastering parameters. PlatformPresets keeps three parallel lists: French in All, English in
 * AllEnglish and Spanish in AllSpanish. They share the same Ids, order and numbers and differ only
 * in display text. Callers pick a list with GetLocalized or fetch one entry with GetById, then
 * call CreateBaseParams on the result to get a MasteringParams seeded with that target's loudness,
 * ceiling, rate, bit depth, dither and format. Lookups never fail: unrecognised language codes
 * fall back to English and unknown ids to the first entry of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Presets;

/// <summary>
/// Immutable description of one delivery target; as a positional record it compares by value, so
/// two entries with equal fields are equal even when they come from different lists. TargetLufs is
/// integrated loudness in LUFS and MaxTruePeakDbtp a true-peak ceiling in dBTP, both negative in
/// every shipped entry. RecommendedSampleRate is nullable: a null is passed through to the
/// parameters unchanged, and the archive entries use it where their descriptions speak of the
/// native rate. Id is the language-neutral key, while Name, PlatformBadge and Description are
/// display text only.
/// </summary>
public sealed record PlatformPreset(
    string Id,
    string Name,
    string PlatformBadge,
    string Description,
    double TargetLufs,
    double MaxTruePeakDbtp,
    uint? RecommendedSampleRate,
    BitDepth RecommendedBitDepth,
    DitherMode RecommendedDither,
    ExportFormat RecommendedFormat)
{
    /// <summary>
    /// Builds a new MasteringParams on every call, so callers may edit the result without affecting
    /// the preset or later calls. Only the listed properties are set, and every other setting keeps
    /// whatever default MasteringParams gives it. The limiter release is the one value that is
    /// derived rather than copied: targets of -11 LUFS or louder get a shorter 55 ms release,
    /// quieter ones 85 ms. For example, spotify_loud at -10.5 and club_commercial at -9.0 get 55
    /// ms, while cd_distributor at -12.0 and spotify_standard at -14.0 get 85 ms.
    /// </summary>
    public MasteringParams CreateBaseParams()
    {
        // Target and ceiling are copied as they are, with no extra margin added here; because the
        // release test is >=, exactly -11.0 counts as loud and -11.1 does not.
        return new MasteringParams
        {
            LimiterTargetLufs = TargetLufs,
            LimiterCeilingDbtp = MaxTruePeakDbtp,
            TargetSampleRate = RecommendedSampleRate,
            ExportBitDepth = RecommendedBitDepth,
            DitherMode = RecommendedDither,
            ExportFormat = RecommendedFormat,
            LimiterReleaseMs = TargetLufs >= -11.0 ? 55.0 : 85.0
        };
    }
}

/// <summary>
/// Static catalogue shared by the whole process; the three lists are built once when the class is
/// first used and are exposed only as read-only lists through getter-only properties. Adding or
/// changing a target means editing all three lists in step. Each entry must keep the same Id, the
/// same position and the same numbers, and the numbers repeated inside each Description string must
/// match too, or results and text will differ by language.
/// </summary>
public static class PlatformPresets
{
    /// <summary>
    /// Maps a language code to one of the three lists. A null code is treated as "en", and the code
    /// is trimmed and lower-cased with the invariant culture, so " FR " and "Fr" both select the
    /// French list. Only the exact values "fr" and "es" are recognised; anything else, including a
    /// regional tag such as "fr-CA", returns the English list.
    /// </summary>
    public static IReadOnlyList<PlatformPreset> GetLocalized(string languageCode)
    {
        // The result is the shared static list itself, not a copy.
        return (languageCode ?? "en").Trim().ToLowerInvariant() switch
        {
            "fr" => All,
            "es" => AllSpanish,
            _ => AllEnglish
        };
    }

    /// <summary>
    /// Finds a preset by Id using an ordinal, case-insensitive comparison, so "Spotify_Loud"
    /// matches "spotify_loud". The language only changes which display text the result carries,
    /// because the lists share Ids and numbers. When languageCode is omitted or null, the French
    /// list All is searched, not English as GetLocalized would choose for null. There is no
    /// not-found result: an unknown Id returns the first entry of the chosen list, which is
    /// spotify_standard in all three lists, so callers cannot tell a miss from a real match.
    /// </summary>
    public static PlatformPreset GetById(string id, string? languageCode = null)
    {
        // Only null skips GetLocalized; any non-null code, even an unrecognised one, goes through
        // it and so ends up in English.
        var presets = languageCode != null ? GetLocalized(languageCode) : All;
        // presets[0] works only while every list has at least one entry. FirstOrDefault returns
        // the first match, so if an Id were ever duplicated the later entry could never be
        // returned. A null id equals none of the non-null Ids and therefore also yields the first
        // entry.
        return presets.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase)) ?? presets[0];
    }

    /// <summary>
    /// French catalogue, also the default for GetById without a language. Entries are grouped as
    /// streaming, then production and archive, then radio, TV and podcast. This order is what
    /// callers iterating the list see, and it fixes which entry is presets[0]. Every target uses a
    /// -1.0 dBTP ceiling except spotify_loud at -2.0. Only cd_distributor drops to 16-bit with
    /// noise-shaped TPDF dither, and only archive_flac writes FLAC; the rest are 24-bit WAV with
    /// plain TPDF.
    /// </summary>
    public static IReadOnlyList<PlatformPreset> All { get; } =
    [
        // Standards de Plateforme Musicale & Streaming
        new PlatformPreset(
            Id: "spotify_standard",
            Name: "Spotify & Streaming Standard",
            PlatformBadge: "SPOTIFY",
            Description: "Standard streaming équilibré (-14 LUFS, -1.0 dBTP, WAV 24-bit / 44.1 kHz). Idéal pour préserver la dynamique sur Spotify, Deezer et Amazon Music.",
            TargetLufs: -14.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "spotify_loud",
            Name: "Spotify Loud Commercial",
            PlatformBadge: "SPOTIFY LOUD",
            Description: "Master commercial plus dense (-10.5 LUFS) avec plafond -2.0 dBTP conforme aux recommandations Spotify pour éviter toute distorsion AAC/Ogg.",
            TargetLufs: -10.5,
            MaxTruePeakDbtp: -2.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "apple_digital_masters",
            Name: "Apple Digital Masters (Apple Music)",
            PlatformBadge: "APPLE MUSIC",
            Description: "Optimisé pour Apple Music / Sound Check (-16 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz) avec grande réserve dynamique.",
            TargetLufs: -16.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "youtube_tidal",
            Name: "YouTube / Tidal / Amazon",
            PlatformBadge: "YT / TIDAL",
            Description: "Cible universelle vidéo et Hi-Res streaming (-14 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz).",
            TargetLufs: -14.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        // Standards de Production & Archivage
        new PlatformPreset(
            Id: "club_commercial",
            Name: "Club / EDM / Master Fort",
            PlatformBadge: "CLUB / EDM",
            Description: "Impact maximal pour DJ sets, clubs et sorties pop/électro modernes (-9.0 LUFS, -1.0 dBTP).",
            TargetLufs: -9.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "cd_distributor",
            Name: "CD / Distributeurs 16-bit (DistroKid, TuneCore)",
            PlatformBadge: "CD 16-BIT",
            Description: "Compatibilité universelle 44.1 kHz / 16-bit PCM avec Dithering TPDF Noise Shaped (-12 LUFS, -1.0 dBTP).",
            TargetLufs: -12.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm16,
            RecommendedDither: DitherMode.TpdfNoiseShaped,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "archive_flac",
            Name: "Archive Master Lossless (FLAC 24-bit)",
            PlatformBadge: "FLAC 24-BIT",
            Description: "Archivage sans perte haute résolution (-14 LUFS, -1.0 dBTP, fréquence native, FLAC 24-bit).",
            TargetLufs: -14.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: null,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Flac),

        // Standards Radio, TV & Podcast
        new PlatformPreset(
            Id: "podcast_stereo",
            Name: "Podcast / Voix Off Stéréo (-16 LUFS)",
            PlatformBadge: "PODCAST",
            Description: "Norme Apple Podcasts / Spotify Spoken Word (-16 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz) avec De-Harsh vocal.",
            TargetLufs: -16.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "broadcast_ebu_r128",
            Name: "Broadcast TV / Radio EBU R128 (-23 LUFS)",
            PlatformBadge: "EBU R128",
            Description: "Norme diffusion européenne EBU R128 (-23.0 LUFS strict, -1.0 dBTP, WAV 24-bit / 48 kHz).",
            TargetLufs: -23.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav)
    ];

    /// <summary>
    /// English catalogue, returned by GetLocalized for null and for any code other than fr or es.
    /// It mirrors All entry for entry, with the same Ids, order, loudness, ceiling, rate, bit
    /// depth, dither and format. Only Name and Description are translated, and the badges stay
    /// identical.
    /// </summary>
    public static IReadOnlyList<PlatformPreset> AllEnglish { get; } =
    [
        new PlatformPreset(
            Id: "spotify_standard",
            Name: "Spotify & Standard Streaming",
            PlatformBadge: "SPOTIFY",
            Description: "Balanced streaming standard (-14 LUFS, -1.0 dBTP, WAV 24-bit / 44.1 kHz). Preserves dynamics on Spotify, Deezer and Amazon Music.",
            TargetLufs: -14.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "spotify_loud",
            Name: "Spotify Loud Commercial",
            PlatformBadge: "SPOTIFY LOUD",
            Description: "Denser commercial master (-10.5 LUFS) with -2.0 dBTP ceiling matching Spotify loud recommendations to prevent AAC/Ogg clipping.",
            TargetLufs: -10.5,
            MaxTruePeakDbtp: -2.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "apple_digital_masters",
            Name: "Apple Digital Masters (Apple Music)",
            PlatformBadge: "APPLE MUSIC",
            Description: "Optimized for Apple Music / Sound Check (-16 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz) with generous dynamic headroom.",
            TargetLufs: -16.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "youtube_tidal",
            Name: "YouTube / Tidal / Amazon",
            PlatformBadge: "YT / TIDAL",
            Description: "Universal video and Hi-Res streaming target (-14 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz).",
            TargetLufs: -14.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "club_commercial",
            Name: "Club / EDM / Loud Master",
            PlatformBadge: "CLUB / EDM",
            Description: "Maximum impact for DJ sets, clubs and modern electronic/pop releases (-9.0 LUFS, -1.0 dBTP).",
            TargetLufs: -9.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "cd_distributor",
            Name: "CD / 16-bit Distributors (DistroKid, TuneCore)",
            PlatformBadge: "CD 16-BIT",
            Description: "Universal 44.1 kHz / 16-bit PCM compatibility with TPDF Noise-Shaped dithering (-12 LUFS, -1.0 dBTP).",
            TargetLufs: -12.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm16,
            RecommendedDither: DitherMode.TpdfNoiseShaped,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "archive_flac",
            Name: "Lossless Master Archive (FLAC 24-bit)",
            PlatformBadge: "FLAC 24-BIT",
            Description: "High-resolution lossless archival (-14 LUFS, -1.0 dBTP, native sample rate, 24-bit FLAC).",
            TargetLufs: -14.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: null,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Flac),

        new PlatformPreset(
            Id: "podcast_stereo",
            Name: "Podcast / Spoken Word (-16 LUFS)",
            PlatformBadge: "PODCAST",
            Description: "Apple Podcasts and Spotify Spoken Word standard (-16 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz) with vocal De-Harsh.",
            TargetLufs: -16.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "broadcast_ebu_r128",
            Name: "Broadcast TV / Radio EBU R128 (-23 LUFS)",
            PlatformBadge: "EBU R128",
            Description: "Strict European broadcast standard EBU R128 (-23.0 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz).",
            TargetLufs: -23.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav)
    ];

    /// <summary>
    /// Spanish catalogue, chosen for the code es, with the same entries, order and values as the
    /// other two lists. Some descriptions are shorter than their French and English counterparts;
    /// for example, spotify_standard names only Spotify, Deezer and Amazon. Those strings play no
    /// part in the parameters CreateBaseParams builds.
    /// </summary>
    public static IReadOnlyList<PlatformPreset> AllSpanish { get; } =
    [
        new PlatformPreset(
            Id: "spotify_standard",
            Name: "Spotify y Streaming Estándar",
            PlatformBadge: "SPOTIFY",
            Description: "Estándar de streaming equilibrado (-14 LUFS, -1.0 dBTP, WAV 24-bit / 44.1 kHz). Preserva la dinámica en Spotify, Deezer y Amazon.",
            TargetLufs: -14.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "spotify_loud",
            Name: "Spotify Loud Comercial",
            PlatformBadge: "SPOTIFY LOUD",
            Description: "Máster comercial más denso (-10.5 LUFS) con techo -2.0 dBTP para evitar distorsión AAC/Ogg en modo alto.",
            TargetLufs: -10.5,
            MaxTruePeakDbtp: -2.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "apple_digital_masters",
            Name: "Apple Digital Masters (Apple Music)",
            PlatformBadge: "APPLE MUSIC",
            Description: "Optimizado para Apple Music / Sound Check (-16 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz) con amplio margen dinámico.",
            TargetLufs: -16.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "youtube_tidal",
            Name: "YouTube / Tidal / Amazon",
            PlatformBadge: "YT / TIDAL",
            Description: "Objetivo universal de vídeo y streaming Hi-Res (-14 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz).",
            TargetLufs: -14.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "club_commercial",
            Name: "Club / EDM / Máster Potente",
            PlatformBadge: "CLUB / EDM",
            Description: "Impacto máximo para sesiones DJ, clubs y lanzamientos modernos (-9.0 LUFS, -1.0 dBTP).",
            TargetLufs: -9.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "cd_distributor",
            Name: "CD / Distribuidores 16-bit (DistroKid, TuneCore)",
            PlatformBadge: "CD 16-BIT",
            Description: "Compatibilidad universal 44.1 kHz / 16-bit PCM con dithering TPDF Noise-Shaped (-12 LUFS, -1.0 dBTP).",
            TargetLufs: -12.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 44100,
            RecommendedBitDepth: BitDepth.Pcm16,
            RecommendedDither: DitherMode.TpdfNoiseShaped,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "archive_flac",
            Name: "Archivo Máster Lossless (FLAC 24-bit)",
            PlatformBadge: "FLAC 24-BIT",
            Description: "Archivado sin pérdida en alta resolución (-14 LUFS, -1.0 dBTP, frecuencia nativa, FLAC 24-bit).",
            TargetLufs: -14.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: null,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Flac),

        new PlatformPreset(
            Id: "podcast_stereo",
            Name: "Podcast / Voz Estéreo (-16 LUFS)",
            PlatformBadge: "PODCAST",
            Description: "Estándar Apple Podcasts y Spotify Spoken Word (-16 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz) con De-Harsh vocal.",
            TargetLufs: -16.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav),

        new PlatformPreset(
            Id: "broadcast_ebu_r128",
            Name: "Broadcast TV / Radio EBU R128 (-23 LUFS)",
            PlatformBadge: "EBU R128",
            Description: "Norma estricta de radiodifusión europea EBU R128 (-23.0 LUFS, -1.0 dBTP, WAV 24-bit / 48 kHz).",
            TargetLufs: -23.0,
            MaxTruePeakDbtp: -1.0,
            RecommendedSampleRate: 48000,
            RecommendedBitDepth: BitDepth.Pcm24,
            RecommendedDither: DitherMode.Tpdf,
            RecommendedFormat: ExportFormat.Wav)
    ];
}
