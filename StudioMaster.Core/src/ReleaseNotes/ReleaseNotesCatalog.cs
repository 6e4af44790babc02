/*
 * Holds three hard-coded, read-only lists of release entries and hands one of them back for a
 * caller's language code. A single lookup method cleans up the code and matches it by prefix: null
 * becomes the default, the rest is trimmed and lowercased. Regional variants therefore share a
 * list, and anything unrecognised falls through to the English list. The lists are static fields
 * built once by the static initializers and returned as the same shared instances on every call,
 * never copied or filtered. A public constant carries the current version number apart from the
 * lists, and nothing in the class links the two.
 */
namespace StudioMaster.Core.ReleaseNotes;

/// <summary>
/// Has no mutable state and needs no setup call before GetForLanguage; the three lists are only
/// ever read here. To add a release, prepend a new entry to each of the three lists and update
/// LatestVersion by hand. Nothing checks that the lists agree with each other or with the constant,
/// so a language that is not updated simply shows one release fewer and raises no error.
/// </summary>
public static class ReleaseNotesCatalog
{
    /// <summary>
    /// Stored without the leading "v" that every entry's version label carries, e.g. this "2.3.1"
    /// beside the first entry's "v2.3.1". Code that compares the constant with an entry label
    /// therefore has to add or strip that prefix. Because it is a const, its value is copied into
    /// calling assemblies at compile time, so callers in other assemblies see a new value only
    /// after they are rebuilt.
    /// </summary>
    public const string LatestVersion = "2.3.1";

    /// <summary>
    /// Never returns null, since every path ends in one of the three initialised fields. The caller
    /// gets the shared list itself, in the newest-first order written below, not a copy. Traced
    /// examples: "fr-CA" gives French, "ES" gives Spanish, " es_MX " gives Spanish, and "en-GB",
    /// "de" or "pt-BR" give English. A null argument also gives English. There is no exception path
    /// for unsupported or malformed codes.
    /// </summary>
    public static IReadOnlyList<ReleaseNoteEntry> GetForLanguage(string languageCode)
    {
        // The null-coalescing step comes first so Trim is never called on null, and a null
        // argument becomes "en". Trim removes surrounding whitespace such as " fr " or a trailing
        // newline. ToLowerInvariant folds case by culture-independent rules, so "FR" and "Fr-fr"
        // both start with "fr" whatever culture the process runs under. An all-whitespace code
        // trims down to nothing and so reaches the English fallback.
        var lang = (languageCode ?? "en").Trim().ToLowerInvariant();
        // Ordinal prefix match on the already-lowered string, so raw characters are compared with
        // no culture rules. Any code beginning with these two letters is taken as French: "fr",
        // "fr-BE", "fr_CA", and also longer forms such as "fra" or "french". Only the start is
        // checked, so "ca-fr" does not match here and falls through to English.
        if (lang.StartsWith("fr", StringComparison.Ordinal)) return French;
        // Same prefix rule as the French check: "es", "es-419" and "es_AR" all match, but "spa"
        // does not and ends in English. The two prefixes can never both match one string, so
        // swapping these two checks would not change any result.
        if (lang.StartsWith("es", StringComparison.Ordinal)) return Spanish;
        // Fallback for every other input, including null, blank codes, English variants like
        // "en-US" and any language without its own list.
        return English;
    }

    /// <summary>
    /// Newest entry first, oldest last. Nothing sorts the list, so the written order is the order
    /// callers receive. Each entry takes four positional arguments: a version label with a leading
    /// "v", a release date as text, the new-feature lines, then the corrected-issue lines. A
    /// release with a single item still passes a one-item list. Versions and dates are plain
    /// strings here and are never parsed or validated. The field is declared after GetForLanguage,
    /// and that works because static field initializers run before the field is first read.
    /// </summary>
    private static readonly IReadOnlyList<ReleaseNoteEntry> English =
    [
        new ReleaseNoteEntry(
            "v2.3.1",
            "2026-12-13",
            [
                "Real-time Ref Match amount blending (0-100%) inside the VST3 / CLAP plugin with clean pre-match EQ restore on Clear, plus full persistence of the magenta reference curve inside DAW project saves.",
                "Full Broadcast EBU R128 (-23.0 LUFS) reach across Target LUFS, Album LUFS, and Limiter Drive (-24 dB) knobs even on hot mixes, plus automatic multi-monitor High-DPI frame resizing in FL Studio, Ableton, Cubase, and Reaper.",
                "Multilingual Windows installer (EN/FR/ES) supporting non-admin per-user installation, automatic cleanup of legacy StudioMaster plugins, and complete Authenticode signing of every shipped binary."
            ],
            [
                "VST3 / CLAP plugin: eliminated clicks when disabling Gain Match or bypassing hot floating-point mixes above 0 dBFS, preserved inactive A-D snapshot EQ and PDC sync on DAW project reload, hardened the Reference file picker, and localized the License dialog across EN/FR/ES.",
                "Audio engine & Standalone: automatic WASAPI/CoreAudio reconnect now restores track, settings, and active loop without silence, promo 320 kbps MP3 export never hangs, Podcast HPF stays >= 78 Hz on rumble, User Presets and Snapshots no longer overwrite track metadata/ISRC, FLAC save dialog defaults to .flac on Windows, Ctrl+Z works immediately after edits, and all dropdowns refresh live on language switch."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.3.0",
            "2026-12-12",
            [
                "In-Plugin Reference Track Matching inside VST3 & CLAP: drag-and-drop any local WAV, FLAC, or MP3 onto the plugin window (or click Load Ref), overlay its magenta target curve on the live FFT, and align EQ, stereo width, and loudness in 1 click.",
                "Real-time Psychoacoustic Clarity (Unmask & De-Harsh / Calm) in both Standalone and DAW plugin (38 automatable parameters): clears 140-320 Hz mud, recovers buried air, and tames 2.6-4.9 kHz harshness with exact bit-transparency at 0%.",
                "New Podcast / Voiceover (-16 LUFS) and Broadcast TV / Radio EBU R128 (-23.0 LUFS strict, 48 kHz) genre and platform targets.",
                "Machine Hardware Advisor & Hybrid 4-Stem Engine in Session: automatic CPU AVX2 / RAM / GPU DirectML detection recommending the optimal tier between Realtime Studio DSP (0 ms) and optional MIT AI packs (SCNet, HTDemucs v4, Mel-Band RoFormer) with exact differential recomposition."
            ],
            [
                "Reference track state and match amount are persisted cleanly inside DAW project saves, with 100% lock-free audio decoding and spectral matching outside the audio thread."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.8",
            "2026-12-12",
            [
                "Multilingual VST3 / CLAP plugin (EN / FR / ES) automatically synced with Standalone preferences, including an in-plugin language toggle and 37 localized tooltips.",
                "Full DAW automation for all 8 real-time 4-Stem Solo / Mute toggles and Dynamic EQ (35 automatable parameters), plus live Gain Reduction bars in Detail Rack and PDC latency shown in both samples and milliseconds.",
                "Low-GPU / CPU Saver mode (15 FPS + Skia software rendering for laptops without dedicated GPUs) in Standalone, plus persistent GDI+ back-buffer and idle throttling in VST3 / CLAP.",
                "Polished workflow for both pros and beginners: 1-click Mix Doctor Fix button right on the Console, clean studio labels in every dropdown (24 dB/oct, WAV Lossless, 24-bit PCM), M hotkey for Mono Sum, Year metadata field, hot-plug audio interface refresh, and welcoming Album / EP empty state."
            ],
            [
                "DAW transport shortcuts preserved in FL Studio, Ableton, and Reaper: VST3 / CLAP no longer swallows Space (Play/Stop) or Ctrl+S, and Space reliably toggles Play/Pause in Standalone even after clicking buttons.",
                "14-day clean trial stays dip-free even while the VST3 / CLAP window is closed, plus full CLAP High-DPI scaling and DAW automation in Reaper and Bitwig.",
                "VST3 / CLAP tactile precision: 4 FFT EQ nodes aligned directly onto the EQ curve, smooth incremental Shift fine-drag with zero jumps, right-click AI Learn to clear Drop memory, complete Undo/Redo (EQ Amount, genre, and mouse wheel), and Ceiling-aware True Peak alerts.",
                "Standalone License modal now displays key validation feedback directly inside the dialog without corrupting an active Pro status, auto-syncs with VST3 activations, and matches decimal formatting to the chosen language."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.7",
            "2026-12-12",
            [
                "Real-time 4-Stem Cut & Isolate (Solo S / Mute M) in both Standalone and VST3 / CLAP: mute vocals (instant instrumental), drums, bass, or other in 1 click (10 free trials included, unlimited with LufsForge Pro).",
                "14-day clean trial with zero audio dips in the VST3 / CLAP plugin, followed by unlimited Evaluation mode with a clear on-screen banner explaining each periodic -18 dB dip.",
                "3-variation AI Learn in VST3 / CLAP: one click automatically fills Snapshots A (Balanced), B (Punchy Club), and C (Warm Analog) for instant A/B/C comparison.",
                "Upgraded VST3 / CLAP visuals & workflow: live Pre/Post spectrum overlay, 4 draggable EQ nodes right on the FFT graph, Integrated LUFS (click to reset) with tricolor loudness target bar, 1-click Mix Doctor APPLY FIX, and INIT reset."
            ],
            [
                "Fixed Bypass vs Active perception in VST3 / CLAP: Gain Match now defaults to OFF so Bypass reveals the true loudness and punch jump, and cleanly attenuates output when enabled (zero dry-signal clipping).",
                "AI Learn automatically exits Bypass so you hear your new master immediately, and center-vocal / drum-transient separation is significantly sharper."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.6",
            "2026-12-12",
            [
                "Clear license holder and authorized seat count display (1 seat Pro Founders, 2 seats Pro Lifetime, 3 seats Studio) in both the Standalone app and the VST3 / CLAP License window."
            ],
            [
                "Unified LufsForge offline license branding (LF1- keys and LF-REV1 revocation lists, 100% backward compatible with all existing keys)."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.5",
            "2026-12-12",
            [
                "In-app Review & Support shortcuts added to the Session menu to share a rating or open a tracked support request in 1 click.",
                "Built-in privacy toggle in the Session menu for optional zero-PII anonymous usage metrics."
            ],
            [
                "Enhanced DSP precision: fixed wide-Q high-frequency Bell EQ cuts, phase-aligned 4-Stem Rebalance crossfading, and corrected live 64-band FFT gain calibration.",
                "VST3 & CLAP reliability: zero dropped DAW automation events during playback, idle DAW silence no longer overwrites the AI Learn Drop buffer, and toggling Dynamic EQ OFF disables all bands cleanly.",
                "Standalone export & licensing: output format automatically matches .flac / .wav file extensions, saved preferences are preserved after Guided Tours, and an active license stays intact if an invalid key is pasted."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.4",
            "2026-12-12",
            [
                "Balanced VST3 / CLAP Evaluation mode: 100% of knobs, 4-Stems, Speaker Monitors, and Lossy Codecs remain freely tweakable for real-world auditioning, with a smooth click-free -18 dB volume dip for 1.5s every 45s (zero harsh noise, cleared immediately upon activating an LF1- key).",
                "Direct 1-click GET PRO KEY button added inside the DAW plugin License overlay."
            ],
            [
                "Wait-free atomic sync between license activation on disk and the real-time VST3 / CLAP audio engine."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.3",
            "2026-12-12",
            [
                "100% Real-Time Evaluation Audition in VST3 / CLAP: all Detail Rack knobs, 4-Stem Rebalance sliders, Speaker Monitors, and Lossy Codecs are now freely tweakable in Evaluation mode (only DAW Project State Save requires a Pro license).",
                "Persistent Drop Memory for AI Learn (30s buffer + session peak cache): clicking AI Learn a second time during a quiet breakdown keeps calibrating on the loudest Drop of the song (double-click AI Learn to reset when switching tracks).",
                "Anti-Saturation Limiter Governor for bass-heavy genres (Drum & Bass, Techno, Trap, Metal, EDM): caps auto-calibrated limiter gain reduction to 6 dB and refines Pre-Clipper / Saturation staging for loud, clean impact."
            ],
            [
                "VST3 / CLAP control wiring fixes: Glue Comp and Pre-Clipper knobs always engage audibly after any preset, adjusting an EQ band wakes up EQ Amount from 0%, and resetting 4-Stems crossfades smoothly with zero clicks.",
                "Standalone console wiring fixes: Listen Master cleanly exits Reference (C) audition, Split Curtain dragging stays synchronized, Escape closes What's New without leaking background shortcuts, and header menus auto-close when opening modals."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.2",
            "2026-12-12",
            [
                "Drop/Chorus-aware AI Learn (VST3 & CLAP): scans the last 24 seconds of playback and automatically locks onto the loudest Drop or Chorus section.",
                "Quiet-intro anti-saturation guard: clicking AI Learn during a quiet breakdown safely caps auto-drive and alerts you so an incoming drop never distorts.",
                "In-app What's New panel to browse clear functional updates and major bug fixes by SemVer release.",
                "Canonical %AppData%\\LufsForge storage folder (license, presets, preferences) with automatic migration from legacy folders."
            ],
            [
                "Major FL Studio fix: eliminated UI freeze when clicking Lossy Codec Stress buttons (YT 128K, MP3 128, Spotify) or toggling Linear-Phase FIR EQ.",
                "Allocation-free real-time DAW automation and automatic sanitization of invalid upstream audio samples (NaN protection)."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.1",
            "2026-12-11",
            [
                "Official LF1- offline license keys (100% compatible with legacy SM1- keys), automatically shared across Standalone and VST3/CLAP plugins.",
                "Single code-signed Windows x64 installer by LanlaTia France deploying Standalone + LufsForge.vst3 + LufsForge.clap."
            ],
            [
                "Consistent SemVer version stamping across the Windows installer and application metadata."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.0",
            "2026-12-10",
            [
                "Native VST3 & CLAP 1.2 DAW plugin (FL Studio 2026, Ableton, Cubase, Studio One, Reaper) with 3-tab High-DPI console, A/B/C/D Snapshots, and Gain-Matched Bypass.",
                "Real-time 4-Stem Master Rebalance (Vocals, Drums, Bass, Other) with exact unity sum and 1025-tap Linear-Phase FIR EQ.",
                "6 Speaker Translation Monitors, 5 Lossy Streaming Codecs (+ Delta audition), and Album / EP Batch mastering with ISRC / BWF tags."
            ],
            [
                "Wait-free audio/GUI decoupling eliminating crackles while dragging controls during live DAW playback."
            ]
        )
    ];

    /// <summary>
    /// Mirrors the English list entry for entry. It has the same eleven versions in the same order,
    /// the same date strings, and the same number of feature and corrected-issue lines per release.
    /// The sentences are written translations rather than generated ones, so details can differ;
    /// one French corrected-issue line, for instance, adds detail its English counterpart lacks.
    /// Version labels and dates are typed again here, so any edit to one list has to be repeated in
    /// the others by hand. The storage-folder line writes its path separator as a doubled
    /// backslash, which the regular string literal turns into a single one in the text.
    /// </summary>
    private static readonly IReadOnlyList<ReleaseNoteEntry> French =
    [
        new ReleaseNoteEntry(
            "v2.3.1",
            "2026-12-13",
            [
                "Dosage temps reel du curseur Ref Match (0-100 %) dans le plugin VST3 / CLAP avec restauration propre de l'EQ avant alignement sur Effacer, et sauvegarde complete de la courbe de reference magenta dans les projets DAW.",
                "Plage Broadcast EBU R128 (-23.0 LUFS) pleinement atteignable sur les boutons Target LUFS, Album LUFS et Limiter Drive (-24 dB) meme sur des mixes tres forts, et redimensionnement High-DPI multi-ecran automatique dans FL Studio, Ableton, Cubase et Reaper.",
                "Installeur Windows multilingue (FR/EN/ES) compatible installation utilisateur sans droits administrateur, nettoyage automatique des anciens plugins StudioMaster et signature Authenticode integrale de tous les binaires."
            ],
            [
                "Plugin VST3 / CLAP : elimination des micro-clics sur le debrayage Gain Match et sur le Bypass de mixes chauds au-dessus de 0 dBFS, sauvegarde/rechargement DAW preservant l'EQ des snapshots A-D et la notification PDC, fenetre de selection Reference securisee et modale Licence traduite en FR/EN/ES.",
                "Moteur audio & Standalone : reconnexion automatique WASAPI/CoreAudio conservant la piste, les reglages et la boucle active, export MP3 320 kbps promo garanti sans blocage, passe-haut Podcast preserve a >= 78 Hz, presets/snapshots n'ecrasant plus vos metadonnees/ISRC, filtre FLAC natif sous Windows, Ctrl+Z fiable des les premieres millisecondes et changement de langue a chaud sur tous les menus."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.3.0",
            "2026-12-12",
            [
                "Reference Track Matching directement intégré dans le plugin DAW VST3 & CLAP : glissez-déposez un WAV, FLAC ou MP3 sur la fenêtre du plugin (ou cliquez sur Charger Ref), visualisez la courbe cible magenta sur le spectre FFT et alignez EQ, largeur stéréo et loudness en 1 clic.",
                "Clarté Psychoacoustique temps réel (Unmask & De-Harsh / Calm) disponible dans le Standalone et le plugin DAW (38 paramètres automatisables) : nettoie la boue 140-320 Hz, récupère l'air et calme les duretés 2.6-4.9 kHz avec transparence totale à 0 %.",
                "Profils Podcast / Voix Off (-16 LUFS) et Broadcast TV / Radio EBU R128 (-23.0 LUFS strict, 48 kHz) ajoutés aux genres et aux cibles de plateforme.",
                "Diagnostic Machine & Moteur 4-Stems Hybride dans Session : détection automatique CPU AVX2 / RAM / GPU DirectML recommandant le meilleur mode entre Temps Réel Studio (0 ms) et les packs IA MIT optionnels (SCNet, HTDemucs v4, Mel-Band RoFormer) avec recomposition différentielle exacte."
            ],
            [
                "Conservation de la piste de référence et du dosage Ref Match dans les projets DAW (.flp, .als, .rpp) avec traitement de chargement et d'alignement 100 % hors thread audio (zéro craquement)."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.8",
            "2026-12-12",
            [
                "Plugin VST3 / CLAP multilingue (FR / EN / ES) synchronisé automatiquement avec la langue du Standalone, avec sélecteur direct dans la fenêtre Licence et 37 infobulles traduites.",
                "Automation DAW complète sur les 8 coupures/isolations 4-Stems (Solo / Mute) et Dynamic EQ (35 paramètres automatisables), plus barres de Gain Reduction en direct dans l'onglet Rack Détail et affichage PDC en samples et millisecondes.",
                "Mode Économie GPU / CPU (15 FPS + rendu logiciel Skia sans carte graphique dédiée) dans le Standalone, et back-buffer GDI+ persistant avec cadence adaptative dans le VST3 / CLAP.",
                "Confort d'utilisation renforcé : bouton Corriger Mix (1 clic) visible dès la Console, libellés clairs dans tous les menus déroulants (24 dB/oct, WAV Lossless, 24-bit PCM), raccourci clavier M (Mono Sum), champ Année en export, rafraîchissement des cartes audio USB à chaud et état d'accueil Glisser-Déposer dans Album / EP."
            ],
            [
                "Raccourcis DAW préservés dans FL Studio, Ableton et Reaper : le plugin VST3 / CLAP ne bloque plus Espace (Play/Stop) ni Ctrl+S, et la touche Espace lance toujours Play/Pause dans le Standalone même après avoir cliqué un bouton.",
                "Essai 14 jours sans coupure garanti même lorsque la fenêtre VST3 / CLAP reste fermée, et compatibilité complète CLAP High-DPI + automation dans Reaper et Bitwig.",
                "Précision VST3 / CLAP : alignement exact des 4 nœuds EQ sur la courbe du spectre, glisser fin avec Shift sans saut, clic droit sur IA Auto pour vider la mémoire Drop, Undo/Redo complet (EQ Amount, genre et molette), et alertes True Peak adaptées au plafond choisi.",
                "Modale Licence Standalone : affichage immédiat des messages d'erreur de clé à l'intérieur de la modale sans jamais altérer une licence Pro active, synchronisation automatique avec le VST3, et format décimal adapté à la langue (point en EN, virgule en FR/ES)."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.7",
            "2026-12-12",
            [
                "Coupure et isolation 4-Stems en temps réel (Solo S / Mute M) dans le Standalone et le plugin VST3 / CLAP : coupez la voix (mode instrumental), la batterie, la basse ou les instruments en 1 clic (10 essais gratuits inclus, illimité avec LufsForge Pro).",
                "Essai Pro 14 jours sans aucune coupure sonore dans le plugin VST3 / CLAP, puis mode évaluation illimité avec bandeau visuel explicite lors de l'atténuation périodique de -18 dB.",
                "AI Learn 3 variations automatiques dans le VST3 / CLAP : un clic remplit instantanément les emplacements A (Équilibré), B (Punchy Club) et C (Analogique Chaud).",
                "Plugin VST3 / CLAP enrichi : spectre Avant / Après superposé, 4 points EQ déplaçables directement à la souris sur le spectre, Integrated LUFS (clic pour réinitialiser) + barre cible tricolore, bouton Mix Doctor 1 clic (APPLY FIX) et bouton INIT."
            ],
            [
                "Comparaison Bypass / Actif corrigée dans le VST3 / CLAP : Gain Match est désormais désactivé par défaut pour entendre immédiatement le vrai gain de volume et de punch, et atténue proprement la sortie lorsqu'il est activé (zéro saturation sur le signal original).",
                "AI Learn réactive automatiquement l'écoute Master si le plugin était en Bypass, et la séparation des voix centrées / transitoires batterie a été nettement renforcée."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.6",
            "2026-12-12",
            [
                "Affichage clair du titulaire et du nombre de postes autorisés (1 poste Pro Founders, 2 postes Pro À Vie, 3 postes Studio) dans l'application Standalone et dans la fenêtre Licence du plugin VST3 / CLAP."
            ],
            [
                "Harmonisation complète des licences hors-ligne LufsForge (format LF1- et liste de révocation LF-REV1, 100 % rétrocompatible avec toutes les clés existantes)."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.5",
            "2026-12-12",
            [
                "Raccourcis Avis et Support intégrés dans le menu Session : laissez une note et un avis ou suivez une demande d'assistance en 1 clic.",
                "Contrôle de confidentialité intégré dans le menu Session (statistiques anonymes désactivables en 1 clic, zéro donnée personnelle)."
            ],
            [
                "Précision DSP renforcée : correction des coupes EQ aiguës larges (anti-cramping), fondu 4-Stems aligné en phase et calibrage exact de l'analyseur FFT temps réel.",
                "Fiabilité DAW VST3 / CLAP : aucune automation perdue en lecture, le silence du DAW n'écrase plus la mémoire du Drop AI Learn, et la désactivation de l'EQ Dynamique coupe bien toutes les bandes.",
                "Export Standalone et licences : format FLAC/WAV synchronisé automatiquement selon l'extension choisie, préférences préservées après un Guided Tour et protection de la licence active contre un copier-coller erroné."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.4",
            "2026-12-12",
            [
                "Mode Évaluation VST3 / CLAP équilibré : 100 % des potentiomètres, 4-Stems, Moniteurs et Codecs restent librement accessibles pour tester le son en conditions réelles, avec une douce atténuation lissée de -18 dB pendant 1,5 s toutes les 45 s (zéro bruit agressif, levée instantanément dès l'activation d'une clé LF1-).",
                "Accès direct 1 clic vers la page d'achat Pro (bouton GET PRO KEY) intégré dans la fenêtre Licence du plugin DAW."
            ],
            [
                "Synchronisation temps réel lock-free entre l'activation de licence sur disque et le moteur audio VST3 / CLAP."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.3",
            "2026-12-12",
            [
                "Mode Évaluation VST3 / CLAP 100 % débloqué en temps réel : tous les potentiomètres (Detail Rack), sliders 4-Stems, Moniteurs et Codecs Lossy sont désormais librement manipulables pour tester le plugin en conditions réelles (seule la sauvegarde dans le projet DAW reste réservée à la licence Pro).",
                "Mémoire persistante du Drop sur AI Learn (30 secondes + cache de session) : cliquer une 2e fois sur AI Learn pendant un passage calme conserve automatiquement le Drop le plus fort du morceau (double-clic sur AI Learn pour réinitialiser lors d'un changement de titre).",
                "Gouverneur anti-saturation sur les genres riches en basses (Drum & Bass, Techno, Trap, Metal, EDM) : limite la réduction de gain automatique du limiteur à 6 dB et adoucit l'empilement Pré-Clipper / Saturation pour un master fort et propre."
            ],
            [
                "Câblage VST3 / CLAP renforcé : le potentiomètre Glue Comp et le Pré-Clipper restent toujours audibles quel que soit le preset précédent, le réglage d'une bande EQ réactive automatiquement EQ Amount si celui-ci était à 0 %, et le reset 4-Stems s'effectue sans clic audio.",
                "Câblage Console Standalone fiabilisé : le bouton Écouter Master désactive bien la piste de Référence, le rideau Split Avant/Après synchronise correctement son glissement, le raccourci Échap ferme la fenêtre Nouveautés et les menus se replient automatiquement à l'ouverture d'une modale."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.2",
            "2026-12-12",
            [
                "AI Learn intelligent sur le Drop / Refrain (VST3 & CLAP) : analyse les 24 dernières secondes de lecture pour calibrer automatiquement sur le passage le plus énergique.",
                "Protection anti-saturation sur les intros calmes : si AI Learn est lancé pendant un breakdown faible, le gain automatique est bridé avec un avertissement clair avant l'arrivée du drop.",
                "Nouvel écran Nouveautés (What's New) intégré pour suivre les évolutions fonctionnelles et correctifs par version SemVer.",
                "Dossier de stockage unifié %AppData%\\LufsForge (licence, presets, préférences) avec migration automatique transparente depuis l'ancien dossier."
            ],
            [
                "Correctif majeur FL Studio : suppression complète du freeze lors du clic sur les codecs Lossy (YT 128K, MP3 128, Spotify) ou sur l'EQ Phase Linéaire FIR.",
                "Automation DAW temps réel 100 % sans allocation mémoire et protection contre les échantillons audio invalides (NaN)."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.1",
            "2026-12-11",
            [
                "Clés de licence hors-ligne au format LF1- (compatibles avec les anciennes clés SM1-), partagées automatiquement entre Standalone et plugin DAW.",
                "Installeur Windows x64 unique signé numériquement par LanlaTia France (Standalone + LufsForge.vst3 + LufsForge.clap)."
            ],
            [
                "Alignement exact du numéro de version SemVer dans l'installeur Windows et les métadonnées applicatives."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.0",
            "2026-12-10",
            [
                "Plugin DAW natif VST3 & CLAP 1.2 (FL Studio 2026, Ableton, Cubase, Studio One, Reaper) avec console High-DPI 3 onglets, 4 Snapshots A/B/C/D et Gain-Matched Bypass.",
                "4-Stem Master Rebalance temps réel (Voix, Batterie, Basse, Autres) à somme unitaire exacte et EQ Phase Linéaire FIR 1025 taps.",
                "Simulateur de 6 moniteurs d'enceintes, 5 codecs streaming lossy (+ mode Delta) et mastering Album / EP par lot avec tags ISRC / BWF."
            ],
            [
                "Découplage complet audio / interface (zéro craquement lors des mouvements de potentiomètres pendant la lecture DAW)."
            ]
        )
    ];

    /// <summary>
    /// Third parallel copy, returned for any code starting with "es". It again has eleven entries,
    /// newest first, with version labels and dates matching the other two lists. Because the three
    /// lists are independent literals, a release added only to English would leave Spanish readers
    /// one entry short with no error raised. Numbers inside the sentences, such as "1,5 s" or "-18
    /// dB", are literal text and are not formatted at run time, so the process culture never
    /// changes how they read.
    /// </summary>
    private static readonly IReadOnlyList<ReleaseNoteEntry> Spanish =
    [
        new ReleaseNoteEntry(
            "v2.3.1",
            "2026-12-13",
            [
                "Mezcla en tiempo real del control Ref Match (0-100 %) en el plugin VST3 / CLAP con restauracion limpia del EQ al pulsar Borrar, y guardado completo de la curva de referencia magenta en proyectos DAW.",
                "Rango Broadcast EBU R128 (-23.0 LUFS) accesible en todos los controles Target LUFS, Album LUFS y Drive (-24 dB) incluso en mezclas muy fuertes, junto con ajuste automatico High-DPI multimonitor en FL Studio, Ableton, Cubase y Reaper.",
                "Instalador Windows multilingue (ES/FR/EN) compatible con instalacion por usuario sin permisos de administrador, limpieza automatica de plugins antiguos StudioMaster y firma Authenticode integral."
            ],
            [
                "Plugin VST3 / CLAP: eliminados los clics al desactivar Gain Match y el recorte en Bypass sobre mezclas flotantes por encima de 0 dBFS, conservacion del EQ de los snapshots A-D y latencia PDC al recargar proyectos DAW, selector de archivo de referencia seguro y modal de Licencia traducida.",
                "Motor de audio y Standalone: reconexion automatica WASAPI/CoreAudio sin perdida de audio ni bucle, exportacion MP3 320 kbps promo sin bloqueos, HPF Podcast estable >= 78 Hz, presets y snapshots sin sobrescribir metadatos/ISRC, filtro FLAC por defecto en Windows, Ctrl+Z inmediato y menus actualizados al cambiar de idioma."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.3.0",
            "2026-12-12",
            [
                "Reference Track Matching integrado directamente en el plugin DAW VST3 y CLAP: arrastra cualquier WAV, FLAC o MP3 a la ventana del plugin (o pulsa Cargar Ref), visualiza la curva objetivo magenta en el FFT y alinea EQ, estéreo y loudness en 1 clic.",
                "Claridad Psicoacústica en tiempo real (Unmask y De-Harsh / Calm) en Standalone y plugin DAW (38 parámetros automatizables): limpia el barro 140-320 Hz, recupera aire y suaviza durezas 2.6-4.9 kHz con transparencia exacta al 0 %.",
                "Nuevos perfiles Podcast / Voz en Off (-16 LUFS) y Broadcast TV / Radio EBU R128 (-23.0 LUFS estricto, 48 kHz).",
                "Diagnóstico de Equipo y Motor 4-Stems Híbrido en Sesión: detección automática de CPU AVX2 / RAM / GPU DirectML recomendando la mejor opción entre Tiempo Real Studio (0 ms) y los packs IA MIT opcionales (SCNet, HTDemucs v4, Mel-Band RoFormer)."
            ],
            [
                "Persistencia del estado de referencia y nivel de ajuste en proyectos DAW con decodificación y alineación 100 % fuera del hilo de audio."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.8",
            "2026-12-12",
            [
                "Plugin VST3 / CLAP multilingüe (ES / FR / EN) sincronizado automáticamente con el Standalone, con selector directo en la ventana de Licencia y 37 consejos traducidos.",
                "Automatización DAW completa para los 8 botones 4-Stems (Solo / Mute) y EQ Dinámico (35 parámetros automatizables), medidores GR en directo en Rack Detalle y latencia PDC en muestras y milisegundos.",
                "Modo Ahorro GPU / CPU (15 FPS y renderizado software Skia sin GPU dedicada) en Standalone, además de back-buffer GDI+ persistente con cadencia adaptativa en VST3 / CLAP.",
                "Flujo mejorado para profesionales y principiantes: botón Corregir Mix (1 clic) visible en la Consola, etiquetas claras en todos los desplegables, atajo M (Mono Sum), campo Año, recarga de interfaces USB y bienvenida de arrastrar y soltar en Álbum / EP."
            ],
            [
                "Atajos del DAW preservados en FL Studio, Ableton y Reaper: el plugin VST3 / CLAP ya no bloquea Espacio ni Ctrl+S, y Espacio controla siempre Play/Pause en Standalone.",
                "Prueba limpia de 14 días sin cortes incluso con la ventana del plugin cerrada, además de escalado CLAP High-DPI y automatización completa en Reaper y Bitwig.",
                "Precisión táctil VST3 / CLAP: 4 nodos EQ alineados exactamente sobre la curva FFT, arrastre fino con Shift sin saltos, clic derecho en IA Auto para limpiar memoria Drop y Undo/Redo completo.",
                "Modal de Licencia Standalone con errores visibles dentro del diálogo sin alterar una licencia Pro activa, sincronización en vivo con el VST3 y formato decimal coherente con el idioma."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.7",
            "2026-12-12",
            [
                "Corte y aislamiento 4-Stems en tiempo real (Solo S / Mute M) en Standalone y VST3 / CLAP: silencia la voz (modo instrumental), la batería, el bajo o los instrumentos en 1 clic (10 pruebas gratuitas incluidas, ilimitado con LufsForge Pro).",
                "Prueba limpia de 14 días sin cortes de audio en el plugin VST3 / CLAP, seguida de evaluación ilimitada con aviso visual explícito durante cada atenuación periódica de -18 dB.",
                "AI Learn con 3 variaciones automáticas en VST3 / CLAP: un clic rellena al instante A (Equilibrado), B (Punchy Club) y C (Analógico Cálido).",
                "Consola VST3 / CLAP mejorada: espectro Antes / Después superpuesto, 4 nodos EQ arrastrables en el FFT, Integrated LUFS con barra objetivo tricolor, Mix Doctor APPLY FIX en 1 clic y botón INIT."
            ],
            [
                "Comparación Bypass / Activo corregida en VST3 / CLAP: Gain Match ahora empieza desactivado para oír el salto real de volumen y pegada, y atenúa limpiamente la salida al activarse (cero recorte de la señal original).",
                "AI Learn desactiva Bypass automáticamente para escuchar el nuevo master al instante y mejora la separación vocal y percusiva."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.6",
            "2026-12-12",
            [
                "Visualización clara del titular y del número de equipos autorizados (1 equipo Pro Founders, 2 equipos Pro Lifetime, 3 equipos Studio) tanto en la app Standalone como en la ventana de Licencia VST3 / CLAP."
            ],
            [
                "Unificación completa del formato de licencias sin conexión de LufsForge (claves LF1- y listas LF-REV1, 100 % retrocompatible con todas las claves existentes)."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.5",
            "2026-12-12",
            [
                "Accesos directos de Opinión y Soporte añadidos al menú Sesión para compartir una valoración o abrir un ticket con seguimiento en 1 clic.",
                "Control de privacidad integrado en el menú Sesión para desactivar en 1 clic las estadísticas anónimas (cero datos personales)."
            ],
            [
                "Mayor precisión DSP: corrección de los recortes EQ agudos anchos, fundido 4-Stems alineado en fase y calibración exacta del analizador FFT en tiempo real.",
                "Fiabilidad VST3 / CLAP: cero automatizaciones perdidas en reproducción, el silencio del DAW ya no sobrescribe la memoria Drop de AI Learn y desactivar Dynamic EQ apaga todas las bandas.",
                "Exportación y licencias: el formato FLAC/WAV coincide automáticamente con la extensión elegida, las preferencias se conservan tras los Guided Tours y una licencia activa no se pierde al pegar una clave inválida."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.4",
            "2026-12-12",
            [
                "Modo Evaluación VST3 / CLAP equilibrado: 100 % de las perillas, 4-Stems, Monitores y Códecs siguen abiertos para probar el sonido real, con una atenuación suave sin clics de -18 dB durante 1,5 s cada 45 s (eliminada al instante al activar una clave LF1-).",
                "Botón directo GET PRO KEY en 1 clic añadido en la ventana de Licencia del plugin DAW."
            ],
            [
                "Sincronización atómica sin bloqueos entre la activación de la licencia en disco y el motor audio VST3 / CLAP."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.3",
            "2026-12-12",
            [
                "Modo Evaluación VST3 / CLAP 100 % desbloqueado en tiempo real: todos los controles de Detail Rack, deslizadores 4-Stems, Monitores y Códecs Lossy se pueden ajustar libremente (solo guardar el estado en el proyecto DAW requiere licencia Pro).",
                "Memoria persistente del Drop en AI Learn (30 s + caché de sesión): pulsar AI Learn una segunda vez en un pasaje suave sigue calibrando sobre el Drop más fuerte del tema (doble clic en AI Learn para reiniciar al cambiar de canción).",
                "Limitador antisaturación para géneros con graves potentes (Drum & Bass, Techno, Trap, Metal, EDM): limita la reducción automática a 6 dB y suaviza el apilado Pre-Clipper / Saturación."
            ],
            [
                "Cableado VST3 / CLAP reforzado: Glue Comp y Pre-Clipper siempre actúan tras cualquier preset, ajustar una banda EQ reactiva EQ Amount desde 0 % y el reinicio de 4-Stems se realiza sin chasquidos.",
                "Cableado Standalone corregido: Escuchar Master sale correctamente de Referencia (C), la cortina Split mantiene su sincronización, Escape cierra Novedades y los menús se cierran automáticamente al abrir ventanas modales."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.2",
            "2026-12-12",
            [
                "AI Learn inteligente sobre Drop / Estribillo (VST3 y CLAP): analiza los últimos 24 segundos de reproducción para calibrar sobre el pasaje más enérgico.",
                "Protección antisaturación en intros suaves: si activas AI Learn en un pasaje bajo, limita la ganancia automática con un aviso claro antes del drop.",
                "Panel integrado de Novedades (What's New) para consultar mejoras funcionales y correcciones principales por versión SemVer.",
                "Carpeta oficial %AppData%\\LufsForge (licencia, presets y preferencias) con migración automática desde la carpeta anterior."
            ],
            [
                "Corrección principal en FL Studio: eliminado el bloqueo al pulsar los códecs Lossy (YT 128K, MP3 128, Spotify) o el EQ de Fase Lineal FIR.",
                "Automatización DAW en tiempo real sin asignaciones de memoria y protección contra muestras inválidas (NaN)."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.1",
            "2026-12-11",
            [
                "Claves de licencia sin conexión LF1- (compatibles con claves SM1-), compartidas automáticamente entre Standalone y plugins VST3/CLAP.",
                "Instalador único Windows x64 firmado digitalmente por LanlaTia France (Standalone + LufsForge.vst3 + LufsForge.clap)."
            ],
            [
                "Número de versión SemVer unificado en el instalador de Windows y los metadatos de la aplicación."
            ]
        ),
        new ReleaseNoteEntry(
            "v2.2.0",
            "2026-12-10",
            [
                "Plugin DAW nativo VST3 y CLAP 1.2 (FL Studio 2026, Ableton, Cubase, Studio One, Reaper) con consola High-DPI, 4 Snapshots A/B/C/D y Bypass igualado en volumen.",
                "4-Stem Master Rebalance en tiempo real (Voces, Batería, Bajo, Otros) y EQ de Fase Lineal FIR de 1025 taps.",
                "6 monitores de altavoces, 5 códecs de streaming lossy (+ modo Delta) y mastering por lotes de Álbum / EP con etiquetas ISRC / BWF."
            ],
            [
                "Desacoplamiento completo audio/interfaz sin chasquidos al mover controles durante la reproducción en el DAW."
            ]
        )
    ];
}

/// <summary>
/// Positional record whose four constructor arguments become init-only properties in this order, so
/// a catalog entry passes version label, date text, feature lines, then corrected-issue lines.
/// Features and Fixes share the same type, so swapping them still compiles and silently moves lines
/// into the wrong group. The constructor does no checks, so null or empty values are stored as
/// given. The generated value equality compares the two list members with their own Equals rather
/// than item by item, so two entries with identical text but separately built lists need not be
/// equal.
/// </summary>
public sealed record ReleaseNoteEntry(string Version, string Date, IReadOnlyList<string> Features, IReadOnlyList<string> Fixes);
