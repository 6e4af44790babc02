/*
 * Selects one of three fixed, per-language lists of guided tours from a language code, and finds a
 * single tour by identifier within the selected list. GetById always goes through GetCatalog, so
 * both calls use the same language fallback. Each tour is a GuidedTourDefinition built from an
 * identifier, display strings and an ordered array of GuidedTourStep entries. Each step names a UI
 * element, gives a title, a body text and a tip, and may set requiresSplitView or targetTabIndex.
 * The three lists are created once, during type initialization, and every call returns those same
 * shared instances. Nothing in this class changes them after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StudioMaster.App.GuidedTours
{
    /// <summary>
    /// Holds no mutable state: all three lists come from static auto-property initializers and have
    /// only getters, so they are built once when the type is first used. The three lists are
    /// parallel. They hold the same six identifiers in the same order (quickstart, eq_mastery,
    /// punch_density, split_compare, pro_studio_v2, ai_stems_daw), and matching tours have the same
    /// number of steps pointing at the same element names. A tour added to one list but not the
    /// others exists only in that language, and any other language code will not find it by
    /// identifier.
    /// </summary>
    public static class GuidedTourCatalog
    {
        /// <summary>
        /// Matches only the exact codes "fr" and "es" after lower-casing. Every other value falls
        /// back to the English list, including "en", an empty string and regional tags. For
        /// example, "FR" becomes "fr" and returns All, while "fr-CA" or "de" returns AllEnglish. A
        /// null languageCode is not handled: the ToLowerInvariant call throws a
        /// NullReferenceException before the switch runs.
        /// </summary>
        public static IReadOnlyList<GuidedTourDefinition> GetCatalog(string languageCode)
        {
            // ToLowerInvariant makes the match case-insensitive without depending on the current
            // culture, so "ES" always maps to the Spanish list. The discard arm makes English the
            // default for every unmatched code.
            return languageCode.ToLowerInvariant() switch
            {
                "fr" => All,
                "es" => AllSpanish,
                _ => AllEnglish
            };
        }

        /// <summary>
        /// Finds a tour by identifier inside the list for the given language, defaulting to French
        /// when no language is passed. The comparison is ordinal and ignores case, so "QuickStart"
        /// with "es" returns the Spanish quickstart tour. If no identifier matches, including when
        /// id is null, FirstOrDefault returns null, so callers must handle a missing tour.
        /// Identifiers are shared across the three lists. The same id with another language code
        /// therefore returns the localized counterpart, but only if that tour exists in that
        /// language's list. If two tours ever shared an identifier, only the first one in list
        /// order would be returned.
        /// </summary>
        public static GuidedTourDefinition? GetById(string id, string languageCode = "fr") =>
            GetCatalog(languageCode).FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// French tours, returned for the code "fr" and used by GetById when no language is given.
        /// The count label passed to each GuidedTourDefinition, such as "6 étapes", is a literal
        /// and is not computed from the step array. It must be edited by hand when steps are added
        /// or removed. In punch_density, the same target, MasteringRackCard, appears in consecutive
        /// steps with different targetTabIndex values (2, then 3). The element name alone therefore
        /// does not identify a step; its position in the array does. The split_compare steps all
        /// set requiresSplitView to true and pass an explicit null tab index.
        /// </summary>
        public static IReadOnlyList<GuidedTourDefinition> All { get; } = new[]
        {
            new GuidedTourDefinition("quickstart", "1. Premier Master en 60 secondes", "Workflow complet : Import → Genre & Auto-Master → A/B → Export Distribution", "6 étapes • 1 min", new[]
            {
                new GuidedTourStep("OpenAudioButton", "Charger votre mix audio", "Importez un fichier .wav, .flac, .mp3, .aiff, .ogg ou .m4a (ou glissez-déposez-le dans la fenêtre). Le moteur audio 64-bit détecte automatiquement le refrain, le loudness BS.1770-4, le True Peak 4× et le spectre FFT.", "Privilégiez un mix exporté en WAV 24-bit avec 3 à 6 dB de headroom et sans limiteur sur le bus master."),
                new GuidedTourStep("GenrePresetBar", "Choisir le Genre Musical & la Plateforme", "Sélectionnez parmi 14 profils musicaux calibrés (Rock/Grunge, Metal, Pop, Techno, Jazz…) et votre plateforme cible (Spotify, Apple Digital Masters, YouTube, CD, FLAC).", "Vous pouvez aussi affiner la couleur sonore dans l'onglet 1 grâce au sélecteur de Caractère (Transparent, Punchy, Analogique, Vocal)."),
                new GuidedTourStep("AutoMasterButton", "Lancer l'Auto-Master sur le Refrain (3 Variations)", "Un clic calibre l'EQ 8 bandes M/S, la compression Glue, le Mono Maker, la saturation 4×, le Pré-Clipper 4× et le limiteur sur le refrain détecté, et remplit automatiquement 3 variations dans RACK 1 / 2 / 3 (Équilibré, Punchy, Analogique).", "Chaque décision est documentée dans l'onglet 5 et reste 100 % éditable en temps réel."),
                new GuidedTourStep("AbListenBar", "Écoute critique A/B Loudness-Matched", "Activez « Match Volume A/B » pour comparer l'original et le master au même volume perçu (crossfade 10 ms sans clic) et juger objectivement l'amélioration tonale.", "Sans compensation de volume, l'oreille humaine préfère presque toujours le signal le plus fort."),
                new GuidedTourStep("QcComplianceCard", "Vérifier la Conformité Distribution", "Ce panneau contrôle en direct la conformité Spotify, Apple Digital Masters, YouTube/Tidal, CD et la santé de phase stéréo (zéro clipping, True Peak ≤ -1.0 dBTP).", "Visez tous les voyants au vert (OK) avant de lancer l'export final."),
                new GuidedTourStep("ExportPackButton", "Exporter le Pack Distribution en 1 clic", "Générez simultanément 4 masters optimisés (Spotify 44.1k/24b, Apple Digital Masters 48k/24b -16 LUFS, CD 16b TPDF Noise-Shaped, Archive FLAC 24b) + les rapports QC.", "Utilisez le bouton « Session » dans l'en-tête pour sauvegarder vos réglages en .smproj et y revenir plus tard.", requiresSplitView: false, targetTabIndex: 4)
            }),
            new GuidedTourDefinition("eq_mastery", "2. Maîtriser l'EQ Pro M/S & Nœuds", "Courbe interactive façon FabFilter, filtres Tilt/Notch, Solo de bande & Vicanek", "4 étapes • 45 s", new[]
            {
                new GuidedTourStep("SpectrumEqCard", "Manipuler les nœuds EQ sur le spectre FFT", "Glissez un nœud numéroté pour ajuster Fréquence et Gain, utilisez la molette sur un nœud pour régler Q, et double-cliquez sur le graphe pour ajouter une bande (jusqu'à 12).", "Cyan = Stéréo, Violet = Mid (centre : voix/kick/snare), Ambre = Side (largeur : guitares/air)."),
                new GuidedTourStep("PreConditioningCard", "Pré-conditionnement & Sub-HPF 12–48 dB/oct", "Nettoyez le DC offset (5 Hz) et les infra-basses inutiles avec une pente Butterworth jusqu'à 48 dB/oct, tout en réglant le Caractère et l'Intensité Auto-Master.", "Un Sub-HPF à 26–32 Hz libère un headroom précieux pour le limiteur sans amaigrir les graves."),
                new GuidedTourStep("EqRackCard", "Filtres TiltShelf, Notch, Vicanek & Band Solo", "Activez « Solo Bande » pour auditionner une résonance précise sans fausser la mesure LUFS du master. « Anti-Cramping » préserve la symétrie des aigus jusqu'à 20 kHz.", "Un léger TiltShelf (±0.5 à 1 dB) suffit souvent à réchauffer ou éclaircir un mix entier très musicalement."),
                new GuidedTourStep("WaveformCard", "Boucle A-B rapide sur le refrain", "Cliquez pour déplacer la tête de lecture, Shift+Clic pour poser le début de boucle et Clic Droit pour la fin : idéal pour sculpter l'EQ en boucle sur le passage le plus dense.", "Masterisez toujours en vérifiant le refrain (pic d'énergie) puis un couplet plus calme.")
            }),
            new GuidedTourDefinition("punch_density", "3. Densité & Force Sonore sans pompage", "Combiner Glue, Saturation 4×, Pré-Clipper 4× et Limiteur True-Peak 8×", "4 étapes • 45 s", new[]
            {
                new GuidedTourStep("MasteringRackCard", "Compresseur Glue & Mono Maker LR4", "Le Sidechain HPF (90–120 Hz) empêche la grosse caisse de faire pomper la compression. Le Mono Maker Linkwitz-Riley 24 dB/oct recentre les basses pour un grave solide.", "Visez 1 à 2.5 dB de réduction de gain (Comp GR) avec un mix parallèle de 60 à 80 %.", targetTabIndex: 2),
                new GuidedTourStep("MasteringRackCard", "Saturation 4×, Pré-Clipper 4× & Limiteur 8×", "Le Pré-Clipper 4× rabote proprement les micro-transitoires brefs avant le limiteur : cela augmente la force sonore perçue (Rock, Metal, Techno, Rap) tout en réduisant le pompage.", "Utilisez l'oversampling 8× sur le limiteur pour garantir un True Peak irréprochable sur les plateformes streaming.", targetTabIndex: 3),
                new GuidedTourStep("LiveMetersCard", "Surveiller Vectorscope, True Peak live, GR & Phase", "Les vumètres temps réel affichent les crêtes L/R, le Vectorscope / Goniomètre stéréo GPU avec True Peak 4× live, la corrélation de phase et les réductions de gain instantanées.", "Si Limiter GR dépasse durablement 4–5 dB, soulagez-le légèrement avec le Pré-Clipper ou baissez l'Input Trim.", targetTabIndex: 3),
                new GuidedTourStep("MetrologyCard", "Comparer la Métrologie BS.1770-4", "Suivez en temps réel l'évolution entre la SOURCE et le MASTER : Integrated LUFS, True Peak 4×, LRA (dynamique), Crest Factor et Clips détectés.", "Conservez un LRA ≥ 4 LU et 0 clip détecté pour un master puissant mais respirant.", targetTabIndex: 3)
            }),
            new GuidedTourDefinition("split_compare", "4. Comparateur Split Avant / Après", "Vue studio A/B côte à côte, différentiels Δ et rideau glissable interactif", "4 étapes • 40 s", new[]
            {
                new GuidedTourStep("ViewModeSwitcher", "Basculer entre Console et Vue Split A/B", "La vue Split met face à face votre Mix Original (Ambre) et votre Master Final (Cyan) avec transport et écoute dédiés.", "Idéal pour la validation finale avant export ou pour présenter le résultat à un artiste/client.", requiresSplitView: true, targetTabIndex: null),
                new GuidedTourStep("SplitBeforeCard", "Panneau A • Mix Original", "Retrouvez toutes les mesures de la source brute, sa forme d'onde ambre et son spectre FFT original, avec un bouton d'écoute instantané.", "Le panneau actif s'illumine automatiquement dès que vous basculez entre A et B.", requiresSplitView: true, targetTabIndex: null),
                new GuidedTourStep("SplitDeltaSpine", "Colonne centrale : Différentiels Δ & Switch A/B", "Visualisez immédiatement les écarts Δ Loudness, Δ True Peak, Δ Crest et Δ Phase, et alternez A ↔ B sans clic en un clic.", "Un Δ Phase positif indique un meilleur recentrage du bas du spectre grâce au Mono Maker.", requiresSplitView: true, targetTabIndex: null),
                new GuidedTourStep("SplitCurtainCard", "Comparateur Rideau interactif (↔)", "Glissez la poignée centrale de gauche à droite pour comparer visuellement l'enveloppe dynamique Avant (Ambre) et Après (Cyan) sur toute la durée du titre.", "Vérifiez que la forme d'onde masterisée gagne en densité sans devenir un bloc totalement écrasé.", requiresSplitView: true, targetTabIndex: null)
            }),
            new GuidedTourDefinition("pro_studio_v2", "5. Pro-Studio V2 : Multibande, Réf., Codec & Album", "Phase Linéaire FIR, Multibande LR4, Reference Match A/B/C, Moniteurs & Album Batch", "6 étapes • 1 min", new[]
            {
                new GuidedTourStep("EqRackCard", "EQ Phase Linéaire FIR (1025 taps)", "Activez le voyant « PHASE LIN. » pour basculer sur le moteur FIR FFT Overlap-Add sans rotation de phase — idéal pour les corrections tonales chirurgicales sur un master complet.", "Conservez Phase Minimale sur les attaques très percussives si vous détectez du pre-ringing, et Phase Linéaire pour la transparence maximale.", targetTabIndex: 0),
                new GuidedTourStep("MasteringRackCard", "Compresseur Multibande 4 bandes LR4", "Contrôlez séparément Sub/Bass, Low-Mid, High-Mid et Air avec un crossover Linkwitz-Riley 24 dB/oct compensé en phase (somme plate exacte) et solo par bande.", "Visez 1 à 2 dB de contrôle sur Sub/Bass pour stabiliser la basse sans écraser la brillance de la bande Air.", targetTabIndex: 1),
                new GuidedTourStep("MasteringRackCard", "Stress Lossy FFT, Simulation d'Enceintes & Réf.", "Testez la résistance de votre master via la simulation psychoacoustique de stress lossy (bande passante/quantification + mode DELTA), écoutez Smartphone / Voiture / Club / NS-10, ou alignez la courbe tonale sur une piste de référence.", "Les simulations Codec et Enceintes sont toujours automatiquement bypassées lors de l'export final lossless.", targetTabIndex: 3),
                new GuidedTourStep("AbListenBar", "Comparaison A / B / C & Snapshots Rack 1–4", "Comparez instantanément Original (A), Master (B) et Référence (C) au même volume perçu, et utilisez les touches 1 à 4 pour comparer 4 réglages complets + Ctrl+Z / Ctrl+Y.", "Raccourcis studio : Espace (Play/Pause), B (A/B), C (Réf), L (Boucle), 1–4 (Snapshots), Ctrl+Z/Y (Undo/Redo), Ctrl+O/S."),
                new GuidedTourStep("ViewModeSwitcher", "Mastering d'Album / EP (Mode Batch & ISRC)", "Basculez sur « Album / EP » (ou glissez-déposez plusieurs fichiers audio directement dans la fenêtre) pour homogénéiser le loudness, régler les fondus/silences et graver les tags BWF / ISRC / VORBIS + feuille QC.", "Utilisez l'Offset LUFS (-1.0 LU) sur une ballade pour qu'elle reste naturelle à côté d'un titre rock plus fort.", requiresSplitView: false),
                new GuidedTourStep("SessionMenuButton", "Sessions .smproj, Sortie Audio & Licence ES256 Native", "Le menu Session regroupe vos projets .smproj, le sélecteur de carte son (WASAPI / CoreAudio) et l'activation hors-ligne par clé LF1- vérifiée directement en natif (ES256 / Perpetual Fallback, zéro DRM).", "Vos dossiers récents et préférences sont mémorisés localement — aucun fichier audio ne quitte jamais votre ordinateur.")
            }),
            new GuidedTourDefinition("ai_stems_daw", "6. IA Mix Doctor, 4-Stem Rebalance & Plugin DAW VST3 / CLAP", "Classifieur de genre IA local, Mix Doctor, rééquilibrage 4 stems temps réel et intégration DAW", "4 étapes • 45 s", new[]
            {
                new GuidedTourStep("PreConditioningCard", "Bouton IA Auto (Genre + Refrain en 1 clic)", "Cliquez sur « IA Auto » pour détecter automatiquement le style musical (14 genres) sur le refrain grâce au classifieur IA local (< 5 ms, zéro cloud) et calibrer tout le rack.", "3 variations prêtes à l'emploi sont instantanément placées dans les emplacements RACK 1 / 2 / 3.", targetTabIndex: 0),
                new GuidedTourStep("AiDoctorCard", "Diagnostic Mix Doctor (100% Local)", "L'onglet Export & Notes affiche le genre détecté, son niveau de confiance, la fenêtre du refrain mesurée et les alertes Mix Doctor (excès sub, boue 250 Hz, dureté 3–5 kHz, phase, sur-compression).", "Corrigez un excès de dureté ou de boue avant le limiteur pour gagner 1 à 2 dB de loudness propre.", targetTabIndex: 4),
                new GuidedTourStep("StemRebalanceCard", "4-Stem Master Rebalance Temps Réel (±4 dB)", "Rééquilibrez Vocals, Drums, Bass et Other directement sur un mix stéréo fini grâce au moteur LR4/M-S/Transients à somme unitaire exacte (0 dB = bit-transparent). Packs neuronaux ONNX optionnels supportés.", "Relevez Vocals de +1.0 à +1.5 dB ou reculez Bass de -1.0 dB sur un mix déjà exporté sans rouvrir le projet DAW.", targetTabIndex: 2),
                new GuidedTourStep("LiveMetersCard", "Vectorscope GPU, Live True Peak & Console VST3 / CLAP Pro", "Suivez l'image stéréo sur le Vectorscope Lissajous GPU et le True Peak 4× temps réel. Le même moteur DSP 64-bit est packagé en plugin DAW natif VST3 & CLAP 1.2 (960×584 GDI+ High-DPI : FFT live + ruban cible 14 genres, Maximizer GR déroulant, 4-Stem Rebalance, Detail Rack 11 potentiomètres, Translation Moniteurs/Codec, 4 Snapshots A–D, Undo/Redo, Peak Hold + Short-Term LUFS, Gain Match & modale Licence ES256 partagée).", "Activer votre clé LF1- une seule fois (dans l'app ou dans le VST3 via Ctrl+V) débloque simultanément Standalone et FL Studio 2026 / Ableton / Cubase (32/64-bit, 26 paramètres, PDC live, zéro iLok).", targetTabIndex: 2)
            })
        };

        /// <summary>
        /// English tours, returned for every language code other than "fr" and "es", so this list
        /// is the fallback for unknown or regional codes. It must keep the same identifiers as the
        /// other lists, or a tour found in French will be missing in English. Its step targets and
        /// targetTabIndex values match the French list position by position: quickstart ends on tab
        /// 4, and punch_density uses tabs 2, 3, 3, 3. Any change to a target or tab index here
        /// should be mirrored in the other languages, so the same tour points at the same places in
        /// every language.
        /// </summary>
        public static IReadOnlyList<GuidedTourDefinition> AllEnglish { get; } = new[]
        {
            new GuidedTourDefinition("quickstart", "1. First Master in 60 Seconds", "Complete workflow: Import → Genre & Auto-Master → A/B/C → Distribution Pack", "6 steps • 1 min", new[]
            {
                new GuidedTourStep("OpenAudioButton", "Load your stereo mix", "Import any .wav, .flac, .mp3, .aiff, .ogg or .m4a file (or drag-and-drop it here). The 64-bit DSP engine auto-detects the chorus, BS.1770-4 loudness, 4x True Peak and FFT spectrum.", "Export your mix at 24-bit WAV/AIFF with 3–6 dB of headroom and no limiter on the master bus."),
                new GuidedTourStep("GenrePresetBar", "Select Music Genre & Platform Target", "Choose from 14 calibrated musical genre profiles (Rock/Grunge, Metal, Pop, Techno, Jazz…) and your target platform (Spotify, Apple Digital Masters, YouTube, CD, FLAC).", "Refine tonal vibe in Tab 1 with the Character selector (Transparent, Punchy, Analog, Vocal)."),
                new GuidedTourStep("AutoMasterButton", "Run Chorus-Aware Auto-Master (3 Variations)", "One click calibrates EQ, Glue, Mono Maker, 4x Saturation, 4x Pre-Clipper and Limiter on the loudest chorus and populates 3 instant variations in RACK 1 / 2 / 3 (Balanced, Punchy, Analog).", "Switch instantly between variations with keys 1, 2, 3 and inspect every decision in Tab 5."),
                new GuidedTourStep("AbListenBar", "Loudness-Matched A/B/C Audition", "Enable Match A/B/C to compare Original, Master and Reference at identical perceived loudness (10 ms click-free crossfade).", "Without loudness matching, human ears almost always mistake louder for better."),
                new GuidedTourStep("QcComplianceCard", "Verify Distribution Compliance", "Real-time QC monitors Spotify, Apple Digital Masters, YouTube/Tidal, CD distributors and stereo phase health (zero clipping, True Peak <= -1.0 dBTP).", "Aim for all green OK badges before final export."),
                new GuidedTourStep("ExportPackButton", "Export 1-Click Distribution Pack", "Generate 4 delivery-ready masters simultaneously (Spotify 44.1k/24b, Apple Digital Masters 48k/24b, CD 16b Noise-Shaped, Archive FLAC 24b) + QC reports.", "Use the Session menu in the header to save your mastering chain as a .smproj file.", targetTabIndex: 4)
            }),
            new GuidedTourDefinition("eq_mastery", "2. Pro M/S, Dynamic & Linear-Phase EQ", "Draggable FFT nodes, Tilt/Notch filters, Band Solo, Vicanek & Linear-Phase FIR", "4 steps • 45 s", new[]
            {
                new GuidedTourStep("SpectrumEqCard", "Sculpt EQ Nodes on the FFT Graph", "Drag numbered nodes to adjust Frequency & Gain, scroll wheel to adjust Q, and double-click anywhere on the graph to add a band (up to 12).", "Cyan = Stereo, Violet = Mid (vocals/kick/snare), Amber = Side (width/air)."),
                new GuidedTourStep("PreConditioningCard", "Pre-Conditioning & 12–48 dB/oct Sub-HPF", "Clean DC offset (5 Hz) and sub-sonic rumble up to 48 dB/oct while setting Auto-Master Character and Intensity.", "A clean 26–32 Hz Sub-HPF recovers valuable headroom for the limiter without thinning bass."),
                new GuidedTourStep("EqRackCard", "Dynamic EQ, Linear Phase FIR & Band Solo", "Use SOLO to hunt resonances without skewing master metering. Toggle PHASE LIN. for zero-phase 1025-tap FIR filtering.", "Dynamic EQ attenuates harsh peaks (3–5 kHz) only when they exceed threshold."),
                new GuidedTourStep("WaveformCard", "Fast Chorus A-B Looping", "Click to seek, Shift+Click for loop start, Right-Click for loop end: ideal for dialing EQ on the loudest chorus.", "Always verify both the densest chorus and a quieter verse before exporting.")
            }),
            new GuidedTourDefinition("punch_density", "3. Loudness & Punch Without Pumping", "Combine Multiband LR4, Glue, 4x Saturation, 4x Pre-Clipper & FIR Limiter", "4 steps • 45 s", new[]
            {
                new GuidedTourStep("MasteringRackCard", "Glue Bus Compressor & LR4 Mono Maker", "Sidechain HPF keeps kick drum energy from pumping the mix; LR4 Mono Maker centers sub-bass with zero phase ripple.", "Target 1–2.5 dB of Glue GR with 60–80% parallel mix for effortless cohesion.", targetTabIndex: 2),
                new GuidedTourStep("MasteringRackCard", "4x Saturation, 4x Pre-Clipper & 8x FIR Limiter", "Phase-aligned 4x Pre-Clipper smoothly rounds brief transient spikes ahead of the brickwall limiter for louder, cleaner masters.", "Use 8x limiter oversampling for spotless inter-sample True Peak compliance.", targetTabIndex: 3),
                new GuidedTourStep("LiveMetersCard", "Monitor Live GR, Peak & Phase", "60 FPS studio meters display L/R peaks, phase correlation and real-time compressor/limiter gain reduction.", "If Limiter GR stays above 4–5 dB, engage the 4x Pre-Clipper or ease Input Trim.", targetTabIndex: 3),
                new GuidedTourStep("MetrologyCard", "Compare BS.1770-4 Before/After", "Track Integrated LUFS, True Peak 4x, LRA, Crest Factor and Clipped Samples live.", "Keep LRA >= 4 LU and 0 clipped samples for loud yet breathable masters.", targetTabIndex: 3)
            }),
            new GuidedTourDefinition("split_compare", "4. Split Before / After Comparator", "Side-by-side A/B studio view, Δ differentials & interactive curtain slider", "4 steps • 40 s", new[]
            {
                new GuidedTourStep("ViewModeSwitcher", "Switch to Split A/B View", "Places your Original Mix (Amber) and Final Master (Cyan) side by side with dedicated transport.", "Ideal for final sign-off or client presentations.", requiresSplitView: true, targetTabIndex: null),
                new GuidedTourStep("SplitBeforeCard", "A • Original Mix Pane", "Inspect source BS.1770-4 metrics, amber waveform and original FFT spectrum with instant playback.", "The active monitor pane highlights automatically when toggling A/B.", requiresSplitView: true, targetTabIndex: null),
                new GuidedTourStep("SplitDeltaSpine", "Center Δ Spine & A/B Switch", "Read Δ Loudness, Δ True Peak, Δ Crest and Δ Phase at a glance and toggle A ↔ B click-free.", "Positive Δ Phase confirms tighter low-end focus from Mono Maker.", requiresSplitView: true, targetTabIndex: null),
                new GuidedTourStep("SplitCurtainCard", "Interactive Split Curtain (↔)", "Drag the center handle left and right to compare the Before/After dynamic envelope across the full song.", "Verify your master gains density without turning into a flat brick.", requiresSplitView: true, targetTabIndex: null)
            }),
            new GuidedTourDefinition("pro_studio_v2", "5. Pro-Studio V2: Multiband, Ref, Codec & Album", "Linear-Phase FIR, 4-Band LR4, A/B/C Reference, Monitors, Snapshots & Album Batch", "6 steps • 1 min", new[]
            {
                new GuidedTourStep("EqRackCard", "1025-Tap Linear-Phase FIR EQ", "Engage PHASE LIN. for zero-phase FFT Overlap-Add mastering EQ with automatic latency compensation.", "Use Minimum Phase for tight drum transients and Linear Phase for surgical tonal transparency.", targetTabIndex: 0),
                new GuidedTourStep("MasteringRackCard", "4-Band LR4 Multiband Compressor", "Shape Sub/Bass, Low-Mid, High-Mid and Air independently via a mathematically flat-sum LR4 crossover with per-band Solo.", "Keep subtle 1–2 dB control on Sub/Bass to lock low end without dulling Air.", targetTabIndex: 1),
                new GuidedTourStep("MasteringRackCard", "Lossy Stress FFT, Speaker Monitors & Reference Match", "Stress-test your master with psychoacoustic lossy simulation (+ DELTA mode), check Smartphone / Car / Club / NS-10 translation, or match a commercial reference track.", "Lossy stress and speaker simulations are always bypassed on lossless exports.", targetTabIndex: 3),
                new GuidedTourStep("AbListenBar", "A/B/C Monitoring & 4 Rack Snapshots", "Switch instantly between Original (A), Master (B) and Reference (C), and use keys 1–4 for 4 instant rack snapshots + Ctrl+Z / Ctrl+Y.", "Hotkeys: Space (Play/Pause), B (A/B), C (Ref), L (Loop), 1–4 (Snapshots), Ctrl+Z/Y (Undo/Redo), Ctrl+O/S."),
                new GuidedTourStep("ViewModeSwitcher", "Album / EP Batch Mastering & ISRC", "Open Album / EP (or drag-drop multiple audio files into the window) to homogenize LUFS per track, add fades/gaps and embed BWF / ISRC / VORBIS tags + global QC sheet.", "Use a -1.0 LU offset on acoustic ballads so the album flows naturally.", requiresSplitView: false),
                new GuidedTourStep("SessionMenuButton", "Sessions, Audio Output & Offline ES256 License", "Open Session to save .smproj projects, select your WASAPI / CoreAudio interface, or activate an offline LF1- license key verified natively (zero DRM).", "Your recent folders and preferences stay strictly local — audio never leaves your machine.")
            }),
            new GuidedTourDefinition("ai_stems_daw", "6. AI Mix Doctor, 4-Stem Rebalance & VST3 / CLAP DAW Plugin", "Zero-cloud AI genre classifier, Mix Doctor diagnostics, real-time 4-Stem Rebalance & DAW workflow", "4 steps • 45 s", new[]
            {
                new GuidedTourStep("PreConditioningCard", "1-Click AI Auto (Genre + Chorus Calibration)", "Click 'AI Auto' to run the zero-cloud local genre classifier (< 5 ms) on your chorus, select the optimal genre profile, and calibrate the full mastering chain automatically.", "3 instant variations are populated in RACK 1 (Balanced) / 2 (Punchy) / 3 (Analog).", targetTabIndex: 0),
                new GuidedTourStep("AiDoctorCard", "Local AI Mix Doctor Diagnostics", "Tab 5 displays the detected musical genre, confidence score, measured chorus window, and structured Mix Doctor alerts (sub buildup, 250 Hz mud, 3–5 kHz harshness, phase, over-compression).", "Fix resonant buildup or sub rumble before limiting to gain 1–2 dB of clean headroom.", targetTabIndex: 4),
                new GuidedTourStep("StemRebalanceCard", "Real-Time 4-Stem Master Rebalance (±4 dB)", "Adjust Vocals, Drums, Bass and Other directly on a stereo mix via our zero-alloc LR4/M-S/Transient splitter with exact unity sum at 0 dB. Optional SHA-256 verified ONNX packs supported.", "Nudge Vocals +1.2 dB or tame Bass -1.0 dB on a finished stereo file without reopening the mix session.", targetTabIndex: 2),
                new GuidedTourStep("LiveMetersCard", "GPU Vectorscope, Live True Peak & Pro VST3 / CLAP Console", "Monitor stereo width on the GPU Lissajous Vectorscope alongside 4x Live True Peak. The exact same 64-bit DSP engine ships as a native VST3 & CLAP 1.2 DAW console (960x584 High-DPI GDI+: live 64-band FFT + 14-genre target ribbon, scrolling Maximizer GR waveform, 4-Stem Rebalance, 11-knob Detail Rack, Speaker/Codec Translation, 4 Snapshots A–D, Undo/Redo, Peak Hold + Short-Term LUFS, Gain Match & shared ES256 License modal).", "Activating your LF1- key once (in Standalone or via Ctrl+V inside the VST3) unlocks both apps simultaneously in FL Studio 2026 / Ableton / Cubase (32/64-bit, 26 params, live PDC, zero iLok).", targetTabIndex: 2)
            })
        };

        /// <summary>
        /// Spanish tours, returned for the code "es" in any letter case. The step targets and tab
        /// indices line up position by position with the French and English lists. One difference:
        /// the last step of pro_studio_v2 passes requiresSplitView: false explicitly, where the
        /// other two lists leave that argument out. Like the others, each count label ("6 pasos",
        /// "4 pasos") is a hand-written literal, so it must match the length of its step array.
        /// </summary>
        public static IReadOnlyList<GuidedTourDefinition> AllSpanish { get; } = new[]
        {
            new GuidedTourDefinition("quickstart", "1. Primer Master en 60 segundos", "Flujo completo: Importar → Género & Auto-Master → A/B/C → Pack Distribución", "6 pasos • 1 min", new[]
            {
                new GuidedTourStep("OpenAudioButton", "Cargar tu mezcla estéreo", "Importa .wav, .flac, .mp3, .aiff, .ogg o .m4a (o arrástralo a la ventana). El motor audio 64-bit detecta automáticamente el estribillo, LUFS BS.1770-4, True Peak 4× y espectro FFT.", "Exporta tu mezcla en WAV/AIFF 24-bit con 3–6 dB de headroom y sin limitador en el bus master."),
                new GuidedTourStep("GenrePresetBar", "Elegir Género Musical y Plataforma", "Elige entre 14 perfiles musicales calibrados (Rock/Grunge, Metal, Pop, Techno, Jazz…) y tu plataforma destino (Spotify, Apple Digital Masters, YouTube, CD, FLAC).", "Ajusta el carácter tonal en la pestaña 1 (Transparente, Punchy, Analógico, Vocal)."),
                new GuidedTourStep("AutoMasterButton", "Auto-Master en el Estribillo (3 Variaciones)", "Un clic calibra EQ, Glue, Mono Maker, Saturación 4×, Pre-Clipper 4× y Limitador sobre el estribillo detectado y rellena 3 variaciones en RACK 1 / 2 / 3 (Equilibrado, Punchy, Analógico).", "Compara al instante con teclas 1, 2 y 3 y revisa cada decisión en la pestaña 5."),
                new GuidedTourStep("AbListenBar", "Escucha A/B/C con Compensación de Volumen", "Activa Igualar A/B/C para comparar Original, Master y Referencia al mismo volumen percibido (crossfade de 10 ms sin clics).", "Sin igualación de volumen, el oído humano suele confundir más fuerte con mejor."),
                new GuidedTourStep("QcComplianceCard", "Verificar Conformidad de Distribución", "El panel QC controla Spotify, Apple Digital Masters, YouTube/Tidal, CD y fase estéreo (cero clipping, True Peak ≤ -1.0 dBTP).", "Busca todos los indicadores en verde (OK) antes de exportar."),
                new GuidedTourStep("ExportPackButton", "Exportar Pack Distribución en 1 clic", "Genera 4 masters listos para distribución (Spotify 44.1k/24b, Apple Digital Masters 48k/24b, CD 16b Noise-Shaped, Archivo FLAC 24b) + informes QC.", "Usa el menú Sesión en la cabecera para guardar tu cadena como proyecto .smproj.", targetTabIndex: 4)
            }),
            new GuidedTourDefinition("eq_mastery", "2. Dominar el EQ M/S, Dinámico y Fase Lineal", "Nodos FFT interactivos, filtros Tilt/Notch, Solo de banda, Vicanek y FIR Fase Lineal", "4 pasos • 45 s", new[]
            {
                new GuidedTourStep("SpectrumEqCard", "Esculpir nodos EQ sobre el espectro FFT", "Arrastra los nodos numerados para ajustar Frecuencia y Ganancia, usa la rueda para Q y haz doble clic en el gráfico para añadir una banda (hasta 12).", "Cian = Estéreo, Violeta = Mid (voz/bombo/caja), Ámbar = Side (amplitud/aire)."),
                new GuidedTourStep("PreConditioningCard", "Pre-acondicionamiento y Sub-HPF 12–48 dB/oct", "Elimina el DC offset (5 Hz) y subgraves innecesarios hasta 48 dB/oct mientras ajustas Carácter e Intensidad del Auto-Master.", "Un Sub-HPF limpio a 26–32 Hz recupera headroom valioso para el limitador."),
                new GuidedTourStep("EqRackCard", "EQ Dinámico, FIR Fase Lineal y Solo de Banda", "Activa SOLO para aislar resonancias sin alterar la medición del master. Activa FASE LIN. para filtrado FIR de 1025 taps sin rotación de fase.", "El EQ dinámico atenúa picos agresivos (3–5 kHz) solo cuando superan el umbral."),
                new GuidedTourStep("WaveformCard", "Bucle A-B rápido en el estribillo", "Clic para posicionar, Shift+Clic para inicio de bucle y Clic Derecho para fin: ideal para afinar el EQ en el pasaje más denso.", "Verifica siempre tanto el estribillo más denso como una estrofa más suave.")
            }),
            new GuidedTourDefinition("punch_density", "3. Fuerza Sonora y Punch sin Bombeo", "Combinar Multibanda LR4, Glue, Saturación 4×, Pre-Clipper 4× y Limitador FIR", "4 pasos • 45 s", new[]
            {
                new GuidedTourStep("MasteringRackCard", "Compresor Glue y Mono Maker LR4", "El Sidechain HPF evita que el bombo haga bombear la compresión; el Mono Maker LR4 centra los graves sin alteración de fase.", "Apunta a 1–2.5 dB de Glue GR con mezcla paralela del 60–80 %.", targetTabIndex: 2),
                new GuidedTourStep("MasteringRackCard", "Saturación 4×, Pre-Clipper 4× y Limitador 8×", "El Pre-Clipper 4× alineado en fase suaviza transitorios breves antes del limitador para lograr masters más potentes y limpios.", "Usa sobremuestreo 8× para un control impecable de True Peak entre muestras.", targetTabIndex: 3),
                new GuidedTourStep("LiveMetersCard", "Supervisar GR, Picos y Fase en Vivo", "Los medidores a 60 FPS muestran picos L/R, correlación de fase y reducción de ganancia en tiempo real.", "Si Limiter GR supera 4–5 dB, apoya con el Pre-Clipper 4× o reduce Input Trim.", targetTabIndex: 3),
                new GuidedTourStep("MetrologyCard", "Comparar Metrología BS.1770-4", "Sigue Integrated LUFS, True Peak 4×, LRA, Crest Factor y Clips detectados en vivo.", "Mantén LRA ≥ 4 LU y 0 clips para un master contundente pero respirable.", targetTabIndex: 3)
            }),
            new GuidedTourDefinition("split_compare", "4. Comparador Split Antes / Después", "Vista A/B lado a lado, diferenciales Δ y cortina interactiva deslizable", "4 pasos • 40 s", new[]
            {
                new GuidedTourStep("ViewModeSwitcher", "Cambiar a Vista Split A/B", "Coloca tu Mezcla Original (Ámbar) y Master Final (Cian) lado a lado con transporte dedicado.", "Ideal para validación final o presentaciones a artistas y clientes.", requiresSplitView: true, targetTabIndex: null),
                new GuidedTourStep("SplitBeforeCard", "Panel A • Mezcla Original", "Consulta las métricas BS.1770-4 de origen, forma de onda ámbar y espectro FFT original con escucha instantánea.", "El panel activo se ilumina automáticamente al alternar A/B.", requiresSplitView: true, targetTabIndex: null),
                new GuidedTourStep("SplitDeltaSpine", "Columna Δ Central y Conmutador A/B", "Visualiza Δ Loudness, Δ True Peak, Δ Crest y Δ Fase de un vistazo y alterna A ↔ B sin clics.", "Un Δ Fase positivo confirma unos graves más enfocados gracias al Mono Maker.", requiresSplitView: true, targetTabIndex: null),
                new GuidedTourStep("SplitCurtainCard", "Cortina Interactiva Antes / Después (↔)", "Arrastra el tirador central de izquierda a derecha para comparar la envolvente dinámica en toda la canción.", "Comprueba que la forma de onda gane densidad sin aplastarse por completo.", requiresSplitView: true, targetTabIndex: null)
            }),
            new GuidedTourDefinition("pro_studio_v2", "5. Pro-Studio V2: Multibanda, Ref., Códec y Álbum", "FIR Fase Lineal, Multibanda LR4, Referencia A/B/C, Monitores, Snapshots y Álbum Batch", "6 pasos • 1 min", new[]
            {
                new GuidedTourStep("EqRackCard", "EQ FIR de Fase Lineal (1025 taps)", "Activa FASE LIN. para ecualización FFT Overlap-Add sin rotación de fase con compensación automática de latencia.", "Usa Fase Mínima para transitorios percusivos y Fase Lineal para transparencia quirúrgica.", targetTabIndex: 0),
                new GuidedTourStep("MasteringRackCard", "Compresor Multibanda de 4 Bandas LR4", "Controla Sub/Bass, Low-Mid, High-Mid y Air por separado con crossover LR4 de suma plana exacta y Solo por banda.", "Aplica 1–2 dB suaves en Sub/Bass para fijar los graves sin apagar el brillo del Air.", targetTabIndex: 1),
                new GuidedTourStep("MasteringRackCard", "Stress Lossy FFT, Monitores y Referencia", "Prueba tu master con simulación psicoacústica de estrés lossy (+ modo DELTA), revisa Smartphone / Coche / Club / NS-10 o alinea la curva tonal con una referencia.", "Las simulaciones de estrés lossy y altavoces siempre se desactivan al exportar.", targetTabIndex: 3),
                new GuidedTourStep("AbListenBar", "Escucha A/B/C y 4 Snapshots del Rack", "Alterna entre Original (A), Master (B) y Referencia (C), y usa las teclas 1–4 para 4 configuraciones instantáneas + Ctrl+Z / Ctrl+Y.", "Atajos: Espacio (Play/Pausa), B (A/B), C (Ref), L (Bucle), 1–4 (Snapshots), Ctrl+Z/Y (Deshacer/Rehacer), Ctrl+O/S."),
                new GuidedTourStep("ViewModeSwitcher", "Mastering de Álbum / EP por Lotes e ISRC", "Abre Álbum / EP (o arrastra varios archivos de audio a la ventana) para homogeneizar LUFS, ajustar fundidos/silencios y grabar etiquetas BWF / ISRC / VORBIS + hoja QC.", "Aplica un offset de -1.0 LU en baladas acústicas para un flujo natural del disco.", requiresSplitView: false),
                new GuidedTourStep("SessionMenuButton", "Sesiones, Salida Audio y Licencia ES256 Nativa", "El menú Sesión reúne proyectos .smproj, el selector de interfaz de audio (WASAPI / CoreAudio) y activación offline con clave LF1- verificada de forma nativa (cero DRM).", "Tus carpetas recientes y preferencias permanecen 100 % locales en tu equipo.", requiresSplitView: false)
            }),
            new GuidedTourDefinition("ai_stems_daw", "6. IA Mix Doctor, Rebalanceo 4-Stem y Plugin DAW VST3 / CLAP", "Clasificador de género IA local, Mix Doctor, rebalanceo de 4 stems en vivo y flujo DAW", "4 pasos • 45 s", new[]
            {
                new GuidedTourStep("PreConditioningCard", "Botón IA Auto (Género + Estribillo en 1 clic)", "Haz clic en « IA Auto » para detectar automáticamente el género musical (< 5 ms, sin nube) en el estribillo y calibrar toda la cadena de mastering.", "Se rellenan al instante 3 variaciones en RACK 1 (Equilibrado) / 2 (Punchy) / 3 (Analógico).", targetTabIndex: 0),
                new GuidedTourStep("AiDoctorCard", "Diagnóstico Mix Doctor (100% Local)", "La pestaña 5 muestra el género detectado, confianza, ventana del estribillo y alertas Mix Doctor (exceso sub, barro 250 Hz, dureza 3–5 kHz, fase, sobrecompresión).", "Corrige resonancias o exceso de subgraves antes del limitador para ganar 1–2 dB limpios.", targetTabIndex: 4),
                new GuidedTourStep("StemRebalanceCard", "Rebalanceo 4-Stem en Tiempo Real (±4 dB)", "Ajusta Vocals, Drums, Bass y Other directamente sobre una mezcla estéreo con nuestro motor LR4/M-S de suma unitaria exacta a 0 dB. Compatible con packs ONNX verificados por SHA-256.", "Sube Vocals +1.2 dB o controla Bass -1.0 dB sin reabrir el proyecto de mezcla.", targetTabIndex: 2),
                new GuidedTourStep("LiveMetersCard", "Vectorscopio GPU, True Peak Vivo y Consola VST3 / CLAP Pro", "Supervisa la imagen estéreo en el Vectorscopio Lissajous GPU y el True Peak 4× en tiempo real. El mismo motor DSP 64-bit se instala como consola DAW nativa VST3 y CLAP 1.2 (960×584 GDI+ High-DPI: FFT vivo + banda objetivo 14 géneros, Maximizer GR dinámico, 4-Stem Rebalance, Detail Rack de 11 perillas, Monitores/Códec, 4 Snapshots A–D, Deshacer/Rehacer, Peak Hold + Short-Term LUFS, Gain Match y licencia ES256 compartida).", "Activar tu clave LF1- una sola vez (en Standalone o con Ctrl+V en el VST3) desbloquea ambos al instante en FL Studio 2026 / Ableton / Cubase (32/64-bit, 26 parámetros, PDC en vivo, sin iLok).", targetTabIndex: 2)
            })
        };
    }
}
