/*
 * Holds three fixed, parallel lists of guided tours (French, English, Spanish) and picks one by
 * language code. The lists are built once as static property initializers when the class is first
 * used. Lookups read them again and never change them. Control always passes through GetCatalog:
 * GetById first picks the language list there and then searches it by tour id. Each tour pairs
 * display text with steps that name an interface element and may carry a tab index or a split-view
 * flag. Across the three lists the ids, step order, element names and those flags line up, so only
 * the displayed text differs by language.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StudioMaster.App.GuidedTours;

/// <summary>
/// Static and stateless apart from the three read-only list properties, so callers can read any of
/// them at any time without setting anything up first. The same instances are returned on every
/// call.
/// </summary>
public static class GuidedTourCatalog
{
    /// <summary>
    /// Lowercases the code with the invariant culture, then matches it exactly: "FR" or "fr" gives
    /// the French list, "ES" gives Spanish, and anything else falls back to English. That includes
    /// "en", "", "de" and even a regional form such as "fr-FR", since no prefix matching is done.
    /// For example, "Es" lowers to "es" and returns AllSpanish, while "es-MX" stays "es-mx" and
    /// returns AllEnglish. The argument must not be null, because ToLowerInvariant is called on it
    /// directly and would throw NullReferenceException. The list returned is the shared static
    /// instance, not a copy.
    /// </summary>
    public static IReadOnlyList<GuidedTourDefinition> GetCatalog(string languageCode) =>
        languageCode.ToLowerInvariant() switch
        {
            "fr" => All,
            "es" => AllSpanish,
            _ => AllEnglish
        };

    /// <summary>
    /// Resolves the language list through GetCatalog and returns the first tour whose Id equals the
    /// given id under ordinal, case-insensitive comparison. It returns null when none matches. With
    /// no language argument it searches the French list. Because the same seven ids appear in every
    /// language list, one id gives the same tour in each language. For example,
    /// GetById("QuickStart", "EN") lowers "EN" to "en", falls back to AllEnglish, and returns its
    /// first entry. A null id matches nothing, since every Id here is a non-null literal, so the
    /// result is null rather than an exception.
    /// </summary>
    public static GuidedTourDefinition? GetById(string id, string languageCode = "fr") => 
        GetCatalog(languageCode).FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// French tours, returned by GetCatalog for "fr" and used by GetById when no language is given.
    /// List order is the display order, and the numbered titles 1 to 7 follow it. Each badgeText is
    /// a hand-written string: its step count (6 or 4 here) and duration are not computed from the
    /// steps list, so adding or removing a step means editing the badge too. Only split_compare
    /// sets requiresSplitView, on all four of its steps and each with an explicit null rackTabIndex.
    /// Where rackTabIndex is set in this list it ranges from 0 to 4. One element may be targeted by
    /// consecutive steps, as MasteringRackCard is in punch_density.
    /// </summary>
    public static IReadOnlyList<GuidedTourDefinition> All { get; } = new List<GuidedTourDefinition>
    {
        new(
            id: "quickstart",
            title: "1. Premier Master en 60 secondes",
            subtitle: "Workflow complet : Import → Genre & Auto-Master → A/B → Export Distribution",
            badgeText: "6 étapes • 1 min",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "OpenAudioButton",
                    title: "Charger votre mix audio",
                    description: "Importez un fichier .wav, .flac, .mp3, .aiff, .ogg ou .m4a (ou glissez-déposez-le dans la fenêtre). Le moteur audio 64-bit détecte automatiquement le refrain, le loudness BS.1770-4, le True Peak 4× et le spectre FFT.",
                    proTip: "Privilégiez un mix exporté en WAV 24-bit avec 3 à 6 dB de headroom et sans limiteur sur le bus master."
                ),
                new(
                    elementName: "GenrePresetBar",
                    title: "Choisir le Genre Musical & la Plateforme",
                    description: "Sélectionnez parmi 17 profils calibrés (Rock/Grunge, Metal, Pop, Techno, Jazz, Podcast / Voix Off -16 LUFS, Broadcast TV/Radio EBU R128 -23 LUFS…) et votre plateforme cible (Spotify, Apple Digital Masters, YouTube, Podcast, Broadcast, CD, FLAC).",
                    proTip: "Vous pouvez aussi affiner la couleur sonore dans l'onglet 1 grâce au sélecteur de Caractère (Transparent, Punchy, Analogique, Vocal)."
                ),
                new(
                    elementName: "AutoMasterButton",
                    title: "Lancer l'Auto-Master sur le Refrain (3 Variations)",
                    description: "Un clic calibre l'EQ 8 bandes M/S, la compression Glue, le Mono Maker, la saturation 4×, le Pré-Clipper 4× et le limiteur sur le refrain détecté, et remplit automatiquement 3 variations dans RACK 1 / 2 / 3 (Équilibré, Punchy, Analogique).",
                    proTip: "Chaque décision est documentée dans l'onglet 5 et reste 100 % éditable en temps réel."
                ),
                new(
                    elementName: "AbListenBar",
                    title: "Écoute critique A/B Loudness-Matched",
                    description: "Activez « Match Volume A/B » pour comparer l'original et le master au même volume perçu (crossfade 10 ms sans clic) et juger objectivement l'amélioration tonale.",
                    proTip: "Sans compensation de volume, l'oreille humaine préfère presque toujours le signal le plus fort."
                ),
                new(
                    elementName: "QcComplianceCard",
                    title: "Vérifier la Conformité Distribution",
                    description: "Ce panneau contrôle en direct la conformité Spotify, Apple Digital Masters, YouTube/Tidal, CD et la santé de phase stéréo (zéro clipping, True Peak ≤ -1.0 dBTP).",
                    proTip: "Visez tous les voyants au vert (OK) avant de lancer l'export final."
                ),
                new(
                    elementName: "ExportPackButton",
                    title: "Exporter le Pack Distribution en 1 clic",
                    description: "Générez simultanément 4 masters optimisés (Spotify 44.1k/24b, Apple Digital Masters 48k/24b -16 LUFS, CD 16b TPDF Noise-Shaped, Archive FLAC 24b) + les rapports QC.",
                    proTip: "Utilisez le bouton « Session » dans l'en-tête pour sauvegarder vos réglages en .smproj et y revenir plus tard.",
                    rackTabIndex: 4
                )
            }
        ),
        new(
            id: "eq_mastery",
            title: "2. Maîtriser l'EQ Pro M/S & Nœuds",
            subtitle: "Courbe interactive façon FabFilter, filtres Tilt/Notch, Solo de bande & Vicanek",
            badgeText: "4 étapes • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "SpectrumEqCard",
                    title: "Manipuler les nœuds EQ sur le spectre FFT",
                    description: "Glissez un nœud numéroté pour ajuster Fréquence et Gain, utilisez la molette sur un nœud pour régler Q, et double-cliquez sur le graphe pour ajouter une bande (jusqu'à 12).",
                    proTip: "Cyan = Stéréo, Violet = Mid (centre : voix/kick/snare), Ambre = Side (largeur : guitares/air)."
                ),
                new(
                    elementName: "PreConditioningCard",
                    title: "Pré-conditionnement & Sub-HPF 12-48 dB/oct",
                    description: "Nettoyez le DC offset (5 Hz) et les infra-basses inutiles avec une pente Butterworth jusqu'à 48 dB/oct, tout en réglant le Caractère et l'Intensité Auto-Master.",
                    proTip: "Un Sub-HPF à 26-32 Hz libère un headroom précieux pour le limiteur sans amaigrir les graves."
                ),
                new(
                    elementName: "EqRackCard",
                    title: "Filtres TiltShelf, Notch, Vicanek & Band Solo",
                    description: "Activez « Solo Bande » pour auditionner une résonance précise sans fausser la mesure LUFS du master. « Anti-Cramping » préserve la symétrie des aigus jusqu'à 20 kHz.",
                    proTip: "Un léger TiltShelf (±0.5 à 1 dB) suffit souvent à réchauffer ou éclaircir un mix entier très musicalement."
                ),
                new(
                    elementName: "WaveformCard",
                    title: "Boucle A-B rapide sur le refrain",
                    description: "Cliquez pour déplacer la tête de lecture, Shift+Clic pour poser le début de boucle et Clic Droit pour la fin : idéal pour sculpter l'EQ en boucle sur le passage le plus dense.",
                    proTip: "Masterisez toujours en vérifiant le refrain (pic d'énergie) puis un couplet plus calme."
                )
            }
        ),
        new(
            id: "punch_density",
            title: "3. Densité & Force Sonore sans pompage",
            subtitle: "Combiner Glue, Saturation 4×, Pré-Clipper 4× et Limiteur True-Peak 8×",
            badgeText: "4 étapes • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "MasteringRackCard",
                    title: "Compresseur Glue & Mono Maker LR4",
                    description: "Le Sidechain HPF (90-120 Hz) empêche la grosse caisse de faire pomper la compression. Le Mono Maker Linkwitz-Riley 24 dB/oct recentre les basses pour un grave solide.",
                    proTip: "Visez 1 à 2.5 dB de réduction de gain (Comp GR) avec un mix parallèle de 60 à 80 %.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Saturation 4×, Pré-Clipper 4× & Limiteur 8×",
                    description: "Le Pré-Clipper 4× rabote proprement les micro-transitoires brefs avant le limiteur : cela augmente la force sonore perçue (Rock, Metal, Techno, Rap) tout en réduisant le pompage.",
                    proTip: "Utilisez l'oversampling 8× sur le limiteur pour garantir un True Peak irréprochable sur les plateformes streaming.",
                    rackTabIndex: 3
                ),
                new(
                    elementName: "LiveMetersCard",
                    title: "Surveiller Vectorscope, True Peak live, GR & Phase",
                    description: "Les vumètres temps réel affichent les crêtes L/R, le Vectorscope / Goniomètre stéréo GPU avec True Peak 4× live, la corrélation de phase et les réductions de gain instantanées.",
                    proTip: "Si Limiter GR dépasse durablement 4-5 dB, soulagez-le légèrement avec le Pré-Clipper ou baissez l'Input Trim.",
                    rackTabIndex: 3
                ),
                new(
                    elementName: "MetrologyCard",
                    title: "Comparer la Métrologie BS.1770-4",
                    description: "Suivez en temps réel l'évolution entre la SOURCE et le MASTER : Integrated LUFS, True Peak 4×, LRA (dynamique), Crest Factor et Clips détectés.",
                    proTip: "Conservez un LRA ≥ 4 LU et 0 clip détecté pour un master puissant mais respirant.",
                    rackTabIndex: 3
                )
            }
        ),
        new(
            id: "split_compare",
            title: "4. Comparateur Split Avant / Après",
            subtitle: "Vue studio A/B côte à côte, différentiels Δ et rideau glissable interactif",
            badgeText: "4 étapes • 40 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "ViewModeSwitcher",
                    title: "Basculer entre Console et Vue Split A/B",
                    description: "La vue Split met face à face votre Mix Original (Ambre) et votre Master Final (Cyan) avec transport et écoute dédiés.",
                    proTip: "Idéal pour la validation finale avant export ou pour présenter le résultat à un artiste/client.",
                    requiresSplitView: true,
                    rackTabIndex: null
                ),
                new(
                    elementName: "SplitBeforeCard",
                    title: "Panneau A • Mix Original",
                    description: "Retrouvez toutes les mesures de la source brute, sa forme d'onde ambre et son spectre FFT original, avec un bouton d'écoute instantané.",
                    proTip: "Le panneau actif s'illumine automatiquement dès que vous basculez entre A et B.",
                    requiresSplitView: true,
                    rackTabIndex: null
                ),
                new(
                    elementName: "SplitDeltaSpine",
                    title: "Colonne centrale : Différentiels Δ & Switch A/B",
                    description: "Visualisez immédiatement les écarts Δ Loudness, Δ True Peak, Δ Crest et Δ Phase, et alternez A ↔ B sans clic en un clic.",
                    proTip: "Un Δ Phase positif indique un meilleur recentrage du bas du spectre grâce au Mono Maker.",
                    requiresSplitView: true,
                    rackTabIndex: null
                ),
                new(
                    elementName: "SplitCurtainCard",
                    title: "Comparateur Rideau interactif (↔)",
                    description: "Glissez la poignée centrale de gauche à droite pour comparer visuellement l'enveloppe dynamique Avant (Ambre) et Après (Cyan) sur toute la durée du titre.",
                    proTip: "Vérifiez que la forme d'onde masterisée gagne en densité sans devenir un bloc totalement écrasé.",
                    requiresSplitView: true,
                    rackTabIndex: null
                )
            }
        ),
        new(
            id: "pro_studio_v2",
            title: "5. Pro-Studio V2 : Multibande, Réf., Codec & Album",
            subtitle: "Phase Linéaire FIR, Multibande LR4, Reference Match A/B/C, Moniteurs & Album Batch",
            badgeText: "6 étapes • 1 min",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "EqRackCard",
                    title: "EQ Phase Linéaire FIR (1025 taps)",
                    description: "Activez le voyant « PHASE LIN. » pour basculer sur le moteur FIR FFT Overlap-Add sans rotation de phase, idéal pour les corrections tonales chirurgicales sur un master complet.",
                    proTip: "Conservez Phase Minimale sur les attaques très percussives si vous détectez du pre-ringing, et Phase Linéaire pour la transparence maximale."
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Compresseur Multibande 4 bandes LR4",
                    description: "Contrôlez séparément Sub/Bass, Low-Mid, High-Mid et Air avec un crossover Linkwitz-Riley 24 dB/oct compensé en phase (somme plate exacte) et solo par bande.",
                    proTip: "Visez 1 à 2 dB de contrôle sur Sub/Bass pour stabiliser la basse sans écraser la brillance de la bande Air.",
                    rackTabIndex: 1
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Stress Lossy FFT, Simulation d'Enceintes & Réf.",
                    description: "Testez la résistance de votre master via la simulation psychoacoustique de stress lossy (bande passante/quantification + mode DELTA), écoutez Smartphone / Voiture / Club / NS-10, ou alignez la courbe tonale sur une piste de référence.",
                    proTip: "Les simulations Codec et Enceintes sont toujours automatiquement bypassées lors de l'export final lossless.",
                    rackTabIndex: 3
                ),
                new(
                    elementName: "AbListenBar",
                    title: "Comparaison A / B / C & Snapshots Rack 1-4",
                    description: "Comparez instantanément Original (A), Master (B) et Référence (C) au même volume perçu, et utilisez les touches 1 à 4 pour comparer 4 réglages complets + Ctrl+Z / Ctrl+Y.",
                    proTip: "Raccourcis studio : Espace (Play/Pause), B (A/B), C (Réf), M (Mono), L (Boucle), 1-4 (Snapshots), Ctrl+Z/Y (Undo/Redo), Ctrl+O/S.",
                    rackTabIndex: 0
                ),
                new(
                    elementName: "ViewModeSwitcher",
                    title: "Mastering d'Album / EP (Mode Batch & ISRC)",
                    description: "Basculez sur « Album / EP » (ou glissez-déposez plusieurs fichiers audio directement dans la fenêtre) pour homogénéiser le loudness, régler les fondus/silences et graver les tags BWF / ISRC / VORBIS + feuille QC.",
                    proTip: "Utilisez l'Offset LUFS (-1.0 LU) sur une ballade pour qu'elle reste naturelle à côté d'un titre rock plus fort."
                ),
                new(
                    elementName: "SessionMenuButton",
                    title: "Sessions .smproj, Sortie Audio & Licence ES256 Native",
                    description: "Le menu Session regroupe vos projets .smproj, le sélecteur de carte son (WASAPI / CoreAudio), le Diagnostic Machine & Moteur 4-Stems Hybride (Temps Réel 0 ms vs packs IA MIT optionnels), le mode Basse Consommation / Sans GPU et l'activation hors-ligne par clé LF1- vérifiée directement en natif (ES256 / Perpetual Fallback, zéro DRM).",
                    proTip: "Vos dossiers récents et préférences sont mémorisés localement : aucun fichier audio ne quitte jamais votre ordinateur."
                )
            }
        ),
        new(
            id: "ai_stems_daw",
            title: "6. IA Mix Doctor, 4-Stem Rebalance & Plugin DAW VST3 / CLAP",
            subtitle: "Classifieur de genre IA local, Mix Doctor, rééquilibrage 4 stems temps réel et intégration DAW",
            badgeText: "4 étapes • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "PreConditioningCard",
                    title: "Bouton IA Auto (Genre + Refrain en 1 clic)",
                    description: "Cliquez sur « IA Auto » pour détecter automatiquement le style musical sur le refrain grâce au classifieur IA local (< 5 ms, zéro cloud) et calibrer tout le rack (ou sélectionnez directement Podcast -16 LUFS / Broadcast EBU R128 -23 LUFS).",
                    proTip: "3 variations prêtes à l'emploi sont instantanément placées dans les emplacements RACK 1 / 2 / 3."
                ),
                new(
                    elementName: "AiDoctorCard",
                    title: "Diagnostic Mix Doctor (100% Local)",
                    description: "L'onglet Export & Notes affiche le genre détecté, son niveau de confiance, la fenêtre du refrain mesurée et les alertes Mix Doctor (excès sub, boue 250 Hz, dureté 3-5 kHz, phase, sur-compression), corrigibles en 1 clic depuis le bouton « Corriger Mix ».",
                    proTip: "Corrigez un excès de dureté ou de boue avant le limiteur pour gagner 1 à 2 dB de loudness propre.",
                    rackTabIndex: 4
                ),
                new(
                    elementName: "StemRebalanceCard",
                    title: "4-Stem Rebalance & Coupure / Isolation (S / M)",
                    description: "Rééquilibrez Vocals, Drums, Bass et Other (±4 dB, unité exacte à 0 dB) ou utilisez les boutons S (Solo) et M (Mute) pour couper la voix (instrumental), couper la batterie ou isoler un stem en temps réel (10 essais gratuits partagés Standalone + VST3, illimité en Pro).",
                    proTip: "Cliquez M sur VOCALS pour écouter instantanément une version instrumentale, ou S sur DRUMS pour vérifier le punch rythmique.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "LiveMetersCard",
                    title: "Vectorscope GPU, Live True Peak & Console VST3 / CLAP Pro",
                    description: "Suivez l'image stéréo sur le Vectorscope Lissajous GPU, la Clarté Psychoacoustique (Unmask / De-Harsh) et le True Peak 4× temps réel. Le même moteur DSP 64-bit est packagé en plugin DAW natif VST3 & CLAP 1.2 multilingue (FR/EN/ES, 38 paramètres automatisables) avec Reference Track Matching par glisser-déposer + courbe cible magenta, Unmask/De-Harsh, spectre Pre/Post superposé, 4 points EQ alignés, AI Learn 3 variations A/B/C, Integrated LUFS, Mix Doctor Fix 1 clic, Solo/Mute 4-Stems et essai propre 14 jours.",
                    proTip: "Profitez de 14 jours d'essai sans aucune coupure sonore dans le VST3/CLAP + 10 essais gratuits de coupure/isolation Stem. Une seule clé LF1- débloque Pro en illimité dans Standalone et DAW.",
                    rackTabIndex: 2
                )
            }
        ),
        new(
            id: "v23_clarity_podcast_stems",
            title: "7. Clarté Unmask/De-Harsh, Podcast EBU R128 & Stems Hybrides",
            subtitle: "Démêlage psychoacoustique 6 bandes, cibles Podcast -16 / Broadcast -23 LUFS & Diagnostic Machine",
            badgeText: "4 étapes • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "GenrePresetBar",
                    title: "Profils Podcast (-16 LUFS) & Broadcast EBU R128 (-23 LUFS)",
                    description: "Sélectionnez les profils dédiés Podcast / Voix Off (-16 LUFS, passe-haut 78 Hz, contrôle de présence vocale) ou Broadcast TV / Radio EBU R128 (-23.0 LUFS strict, 48 kHz, True Peak -1.0 dBTP) directement dans le sélecteur.",
                    proTip: "Un clic sur Auto-Master calibre immédiatement la voix pour Apple Podcasts, Spotify Podcasts ou la diffusion TV/Radio sans pompage.",
                    rackTabIndex: 0
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Clarté Psychoacoustique : Unmask & De-Harsh (0-100 %)",
                    description: "Dans l'onglet 3 (Glue, Stéréo & Stems), les encodeurs UNMASK et DE-HARSH / CALM analysent 6 bandes psychoacoustiques (échelle Bark) pour nettoyer la boue 140-320 Hz et lisser la dureté 2.6-4.9 kHz en temps réel, bit-transparents à 0 %.",
                    proTip: "Commencez vers 20 à 35 % sur UNMASK pour dégager la voix, et 15 à 30 % sur DE-HARSH sur les guitares saturées ou cymbales agressives.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "SessionMenuButton",
                    title: "Diagnostic Machine & Moteur 4-Stems Hybride",
                    description: "Ouvrez le menu Session pour consulter votre profil matériel (CPU AVX2, RAM, VRAM GPU) et la recommandation automatique entre le moteur Temps Réel Studio DSP (0 ms) et les 3 packs IA open-source MIT optionnels (SCNet, HTDemucs v4, Mel-Band RoFormer).",
                    proTip: "Même sans carte graphique dédiée, le moteur DSP Temps Réel (0 ms) et le pack SCNet CPU léger restent utilisables avec une reconstruction différentielle bit-exacte.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "LiveMetersCard",
                    title: "Reference Match par Glisser-Déposer dans le VST3 / CLAP",
                    description: "Dans votre DAW (FL Studio, Ableton, Cubase, Reaper), glissez-déposez un titre de référence directement sur la fenêtre du plugin LufsForge ou cliquez LOAD REF dans l'onglet TRANSLATION pour afficher la courbe cible magenta et doser REF MATCH (0-100 %).",
                    proTip: "Tous les nouveaux contrôles (Unmask, De-Harsh, Ref Match) font partie des 38 paramètres automatisables du plugin VST3 et CLAP 1.2.",
                    rackTabIndex: 2
                )
            }
        ),
    };

    /// <summary>
    /// English tours, returned by GetCatalog for every code other than "fr" and "es", so they act
    /// as the fallback for unknown or empty codes. The list mirrors the French one entry for entry:
    /// same ids in the same order, same step counts, same elementName sequence, same rackTabIndex
    /// values (for example 2, 3, 3, 3 in punch_density) and the same requiresSplitView steps. Only
    /// the title, subtitle, badge, description and tip text is translated. Any structural change
    /// made to one list has to be repeated in the other two to keep the languages aligned.
    /// </summary>
    public static IReadOnlyList<GuidedTourDefinition> AllEnglish { get; } = new List<GuidedTourDefinition>
    {
        new(
            id: "quickstart",
            title: "1. First Master in 60 Seconds",
            subtitle: "Complete workflow: Import → Genre & Auto-Master → A/B/C → Distribution Pack",
            badgeText: "6 steps • 1 min",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "OpenAudioButton",
                    title: "Load your stereo mix",
                    description: "Import any .wav, .flac, .mp3, .aiff, .ogg or .m4a file (or drag-and-drop it here). The 64-bit DSP engine auto-detects the chorus, BS.1770-4 loudness, 4x True Peak and FFT spectrum.",
                    proTip: "Export your mix at 24-bit WAV/AIFF with 3 to 6 dB of headroom and no limiter on the master bus."
                ),
                new(
                    elementName: "GenrePresetBar",
                    title: "Select Music, Podcast or Broadcast Target",
                    description: "Choose from 17 calibrated profiles (Rock/Grunge, Metal, Pop, Techno, Jazz, Podcast / Voiceover -16 LUFS, Broadcast TV/Radio EBU R128 -23 LUFS…) and your target platform (Spotify, Apple Digital Masters, YouTube, Podcast, Broadcast, CD, FLAC).",
                    proTip: "Refine tonal vibe in Tab 1 with the Character selector (Transparent, Punchy, Analog, Vocal)."
                ),
                new(
                    elementName: "AutoMasterButton",
                    title: "Run Chorus-Aware Auto-Master (3 Variations)",
                    description: "One click calibrates EQ, Glue, Mono Maker, 4x Saturation, 4x Pre-Clipper and Limiter on the loudest chorus and populates 3 instant variations in RACK 1 / 2 / 3 (Balanced, Punchy, Analog).",
                    proTip: "Switch instantly between variations with keys 1, 2, 3 and inspect every decision in Tab 5."
                ),
                new(
                    elementName: "AbListenBar",
                    title: "Loudness-Matched A/B/C Audition",
                    description: "Enable Match A/B/C to compare Original, Master and Reference at identical perceived loudness (10 ms click-free crossfade).",
                    proTip: "Without loudness matching, human ears almost always mistake louder for better."
                ),
                new(
                    elementName: "QcComplianceCard",
                    title: "Verify Distribution Compliance",
                    description: "Real-time QC monitors Spotify, Apple Digital Masters, YouTube/Tidal, CD distributors and stereo phase health (zero clipping, True Peak <= -1.0 dBTP).",
                    proTip: "Aim for all green OK badges before final export."
                ),
                new(
                    elementName: "ExportPackButton",
                    title: "Export 1-Click Distribution Pack",
                    description: "Generate 4 delivery-ready masters simultaneously (Spotify 44.1k/24b, Apple Digital Masters 48k/24b, CD 16b Noise-Shaped, Archive FLAC 24b) + QC reports.",
                    proTip: "Use the Session menu in the header to save your mastering chain as a .smproj file.",
                    rackTabIndex: 4
                )
            }
        ),
        new(
            id: "eq_mastery",
            title: "2. Pro M/S, Dynamic & Linear-Phase EQ",
            subtitle: "Draggable FFT nodes, Tilt/Notch filters, Band Solo, Vicanek & Linear-Phase FIR",
            badgeText: "4 steps • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "SpectrumEqCard",
                    title: "Sculpt EQ Nodes on the FFT Graph",
                    description: "Drag numbered nodes to adjust Frequency & Gain, scroll wheel to adjust Q, and double-click anywhere on the graph to add a band (up to 12).",
                    proTip: "Cyan = Stereo, Violet = Mid (vocals/kick/snare), Amber = Side (width/air)."
                ),
                new(
                    elementName: "PreConditioningCard",
                    title: "Pre-Conditioning & 12-48 dB/oct Sub-HPF",
                    description: "Clean DC offset (5 Hz) and sub-sonic rumble up to 48 dB/oct while setting Auto-Master Character and Intensity.",
                    proTip: "A clean 26-32 Hz Sub-HPF recovers valuable headroom for the limiter without thinning bass."
                ),
                new(
                    elementName: "EqRackCard",
                    title: "Dynamic EQ, Linear Phase FIR & Band Solo",
                    description: "Use SOLO to hunt resonances without skewing master metering. Toggle PHASE LIN. for zero-phase 1025-tap FIR filtering.",
                    proTip: "Dynamic EQ attenuates harsh peaks (3-5 kHz) only when they exceed threshold."
                ),
                new(
                    elementName: "WaveformCard",
                    title: "Fast Chorus A-B Looping",
                    description: "Click to seek, Shift+Click for loop start, Right-Click for loop end: ideal for dialing EQ on the loudest chorus.",
                    proTip: "Always verify both the densest chorus and a quieter verse before exporting."
                )
            }
        ),
        new(
            id: "punch_density",
            title: "3. Loudness & Punch Without Pumping",
            subtitle: "Combine Multiband LR4, Glue, 4x Saturation, 4x Pre-Clipper & FIR Limiter",
            badgeText: "4 steps • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "MasteringRackCard",
                    title: "Glue Bus Compressor & LR4 Mono Maker",
                    description: "Sidechain HPF keeps kick drum energy from pumping the mix; LR4 Mono Maker centers sub-bass with zero phase ripple.",
                    proTip: "Target 1 to 2.5 dB of Glue GR with 60 to 80% parallel mix for effortless cohesion.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "4x Saturation, 4x Pre-Clipper & 8x FIR Limiter",
                    description: "Phase-aligned 4x Pre-Clipper smoothly rounds brief transient spikes ahead of the brickwall limiter for louder, cleaner masters.",
                    proTip: "Use 8x limiter oversampling for spotless inter-sample True Peak compliance.",
                    rackTabIndex: 3
                ),
                new(
                    elementName: "LiveMetersCard",
                    title: "Monitor Live GR, Peak & Phase",
                    description: "60 FPS studio meters display L/R peaks, phase correlation and real-time compressor/limiter gain reduction.",
                    proTip: "If Limiter GR stays above 4-5 dB, engage the 4x Pre-Clipper or ease Input Trim.",
                    rackTabIndex: 3
                ),
                new(
                    elementName: "MetrologyCard",
                    title: "Compare BS.1770-4 Before/After",
                    description: "Track Integrated LUFS, True Peak 4x, LRA, Crest Factor and Clipped Samples live.",
                    proTip: "Keep LRA >= 4 LU and 0 clipped samples for loud yet breathable masters.",
                    rackTabIndex: 3
                )
            }
        ),
        new(
            id: "split_compare",
            title: "4. Split Before / After Comparator",
            subtitle: "Side-by-side A/B studio view, Δ differentials & interactive curtain slider",
            badgeText: "4 steps • 40 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "ViewModeSwitcher",
                    title: "Switch to Split A/B View",
                    description: "Places your Original Mix (Amber) and Final Master (Cyan) side by side with dedicated transport.",
                    proTip: "Ideal for final sign-off or client presentations.",
                    requiresSplitView: true,
                    rackTabIndex: null
                ),
                new(
                    elementName: "SplitBeforeCard",
                    title: "A • Original Mix Pane",
                    description: "Inspect source BS.1770-4 metrics, amber waveform and original FFT spectrum with instant playback.",
                    proTip: "The active monitor pane highlights automatically when toggling A/B.",
                    requiresSplitView: true,
                    rackTabIndex: null
                ),
                new(
                    elementName: "SplitDeltaSpine",
                    title: "Center Δ Spine & A/B Switch",
                    description: "Read Δ Loudness, Δ True Peak, Δ Crest and Δ Phase at a glance and toggle A ↔ B click-free.",
                    proTip: "Positive Δ Phase confirms tighter low-end focus from Mono Maker.",
                    requiresSplitView: true,
                    rackTabIndex: null
                ),
                new(
                    elementName: "SplitCurtainCard",
                    title: "Interactive Split Curtain (↔)",
                    description: "Drag the center handle left and right to compare the Before/After dynamic envelope across the full song.",
                    proTip: "Verify your master gains density without turning into a flat brick.",
                    requiresSplitView: true,
                    rackTabIndex: null
                )
            }
        ),
        new(
            id: "pro_studio_v2",
            title: "5. Pro-Studio V2: Multiband, Ref, Codec & Album",
            subtitle: "Linear-Phase FIR, 4-Band LR4, A/B/C Reference, Monitors, Snapshots & Album Batch",
            badgeText: "6 steps • 1 min",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "EqRackCard",
                    title: "1025-Tap Linear-Phase FIR EQ",
                    description: "Engage PHASE LIN. for zero-phase FFT Overlap-Add mastering EQ with automatic latency compensation.",
                    proTip: "Use Minimum Phase for tight drum transients and Linear Phase for surgical tonal transparency."
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "4-Band LR4 Multiband Compressor",
                    description: "Shape Sub/Bass, Low-Mid, High-Mid and Air independently via a mathematically flat-sum LR4 crossover with per-band Solo.",
                    proTip: "Keep subtle 1-2 dB control on Sub/Bass to lock low end without dulling Air.",
                    rackTabIndex: 1
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Lossy Stress FFT, Speaker Monitors & Reference Match",
                    description: "Stress-test your master with psychoacoustic lossy simulation (+ DELTA mode), check Smartphone / Car / Club / NS-10 translation, or match a commercial reference track.",
                    proTip: "Lossy stress and speaker simulations are always bypassed on lossless exports.",
                    rackTabIndex: 3
                ),
                new(
                    elementName: "AbListenBar",
                    title: "A/B/C Monitoring & 4 Rack Snapshots",
                    description: "Switch instantly between Original (A), Master (B) and Reference (C), and use keys 1-4 for 4 instant rack snapshots + Ctrl+Z / Ctrl+Y.",
                    proTip: "Hotkeys: Space (Play/Pause), B (A/B), C (Ref), M (Mono), L (Loop), 1-4 (Snapshots), Ctrl+Z/Y (Undo/Redo), Ctrl+O/S.",
                    rackTabIndex: 0
                ),
                new(
                    elementName: "ViewModeSwitcher",
                    title: "Album / EP Batch Mastering & ISRC",
                    description: "Open Album / EP (or drag-drop multiple audio files into the window) to homogenize LUFS per track, add fades/gaps and embed BWF / ISRC / VORBIS tags + global QC sheet.",
                    proTip: "Use a -1.0 LU offset on acoustic ballads so the album flows naturally."
                ),
                new(
                    elementName: "SessionMenuButton",
                    title: "Sessions, Audio Output & Offline ES256 License",
                    description: "Open Session to save .smproj projects, select your WASAPI / CoreAudio interface, check the Machine Hardware Advisor for Hybrid 4-Stems (0 ms DSP vs optional MIT AI packs), toggle Low-GPU mode, or activate an offline LF1- license key verified natively (zero DRM).",
                    proTip: "Your recent folders and preferences stay strictly local: audio never leaves your machine."
                )
            }
        ),
        new(
            id: "ai_stems_daw",
            title: "6. AI Mix Doctor, 4-Stem Rebalance & VST3 / CLAP DAW Plugin",
            subtitle: "Zero-cloud AI genre classifier, Mix Doctor diagnostics, real-time 4-Stem Rebalance & DAW workflow",
            badgeText: "4 steps • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "PreConditioningCard",
                    title: "1-Click AI Auto (Genre + Chorus Calibration)",
                    description: "Click 'AI Auto' to run the zero-cloud local genre classifier (< 5 ms) on your chorus, select the optimal genre profile, and calibrate the full mastering chain automatically.",
                    proTip: "3 instant variations are populated in RACK 1 (Balanced) / 2 (Punchy) / 3 (Analog)."
                ),
                new(
                    elementName: "AiDoctorCard",
                    title: "Local AI Mix Doctor Diagnostics",
                    description: "Tab 5 displays the detected musical genre, confidence score, measured chorus window, and structured Mix Doctor alerts (sub buildup, 250 Hz mud, 3-5 kHz harshness, phase, over-compression), fixable in 1 click from the Fix Mix button.",
                    proTip: "Fix resonant buildup or sub rumble before limiting to gain 1-2 dB of clean headroom.",
                    rackTabIndex: 4
                ),
                new(
                    elementName: "StemRebalanceCard",
                    title: "Real-Time 4-Stem Rebalance & Stem Cut/Solo (S / M)",
                    description: "Balance Vocals, Drums, Bass and Other (±4 dB, exact unity at 0 dB) or toggle S (Solo) and M (Mute) to remove vocals (instrumental), cut drums, or isolate any stem in real time (10 free trials shared across Standalone & VST3, unlimited in Pro).",
                    proTip: "Click M on VOCALS for an instant instrumental pass, or S on DRUMS to inspect transient punch.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "LiveMetersCard",
                    title: "GPU Vectorscope, Psychoacoustic Clarity & Pro VST3 / CLAP Console",
                    description: "Monitor stereo width on the GPU Lissajous Vectorscope alongside Psychoacoustic Clarity (Unmask / De-Harsh) and 4x Live True Peak. The exact same 64-bit DSP engine ships as a multilingual (FR/EN/ES) native VST3 & CLAP 1.2 DAW console with 38 automatable parameters, drag-and-drop Reference Track Matching, Pre/Post FFT spectrum, 4 aligned EQ nodes, 3-variation A/B/C AI Learn, Integrated LUFS target bar, 1-click Mix Doctor Fix, 4-Stem Solo/Mute, and 14-day clean trial.",
                    proTip: "Enjoy a 14-day clean VST3/CLAP trial with zero audio dips, plus 10 free Stem Cut/Solo trials. Activating your LF1- key once unlocks unlimited Pro features across both Standalone and DAW.",
                    rackTabIndex: 2
                )
            }
        ),
        new(
            id: "v23_clarity_podcast_stems",
            title: "7. Unmask/De-Harsh Clarity, Podcast EBU R128 & Hybrid Stems",
            subtitle: "6-band Bark psychoacoustic clarity, Podcast -16 / Broadcast -23 LUFS & Hardware Advisor",
            badgeText: "4 steps • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "GenrePresetBar",
                    title: "Podcast (-16 LUFS) & Broadcast EBU R128 (-23 LUFS)",
                    description: "Select dedicated Podcast / Voiceover (-16 LUFS, 78 Hz HPF, vocal intelligibility focus) or Broadcast TV / Radio EBU R128 (-23.0 LUFS strict, 48 kHz, -1.0 dBTP ceiling) directly from the preset bar.",
                    proTip: "One click on Auto-Master dials in clean voice loudness for Apple Podcasts, Spotify or TV/Radio delivery without pumping.",
                    rackTabIndex: 0
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Psychoacoustic Clarity: Unmask & De-Harsh (0-100%)",
                    description: "In Tab 3 (Glue, Stereo & Stems), UNMASK and DE-HARSH / CALM continuously analyze 6 Bark-spaced bands to clear 140-320 Hz mud and smooth 2.6-4.9 kHz harshness in real time, bit-transparent at 0%.",
                    proTip: "Start around 20 to 35% on UNMASK to open up vocals, and 15 to 30% on DE-HARSH for edgy guitars or cymbals.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "SessionMenuButton",
                    title: "Machine Hardware Advisor & Hybrid 4-Stem Engine",
                    description: "Open Session to inspect your hardware profile (CPU AVX2, RAM, GPU VRAM) and the automatic recommendation between Realtime Studio DSP (0 ms) and 3 optional MIT neural packs (SCNet, HTDemucs v4, Mel-Band RoFormer).",
                    proTip: "Even on integrated graphics, Realtime Studio DSP (0 ms) and lightweight CPU SCNet run smoothly with bit-exact differential stem recomposition.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "LiveMetersCard",
                    title: "Drag-and-Drop Reference Match in VST3 / CLAP",
                    description: "Inside your DAW (FL Studio, Ableton, Cubase, Reaper), drag and drop any reference track onto the LufsForge plugin window or click LOAD REF in the TRANSLATION tab to overlay the magenta target curve and dial REF MATCH (0-100%).",
                    proTip: "Unmask, De-Harsh and Ref Match are fully exposed among the 38 automatable parameters in both VST3 and CLAP 1.2.",
                    rackTabIndex: 2
                )
            }
        ),
    };

    /// <summary>
    /// Spanish tours, returned by GetCatalog when the lowered code is exactly "es". Like the
    /// English list, it keeps the French structure position by position: the seven ids in the same
    /// order, six or four steps per tour, the same target element names, the same rackTabIndex values
    /// (4 on the export step of quickstart, 0 on the first step of v23_clarity_podcast_stems) and
    /// requiresSplitView on all four split_compare steps. A tour found by id therefore walks the
    /// same elements in the same order as in the other languages. Its badge strings are literals
    /// counting "pasos" that must be kept equal to the actual step count by hand.
    /// </summary>
    public static IReadOnlyList<GuidedTourDefinition> AllSpanish { get; } = new List<GuidedTourDefinition>
    {
        new(
            id: "quickstart",
            title: "1. Primer Master en 60 segundos",
            subtitle: "Flujo completo: Importar → Género & Auto-Master → A/B/C → Pack Distribución",
            badgeText: "6 pasos • 1 min",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "OpenAudioButton",
                    title: "Cargar tu mezcla estéreo",
                    description: "Importa .wav, .flac, .mp3, .aiff, .ogg o .m4a (o arrástralo a la ventana). El motor audio 64-bit detecta automáticamente el estribillo, LUFS BS.1770-4, True Peak 4× y espectro FFT.",
                    proTip: "Exporta tu mezcla en WAV/AIFF 24-bit con 3-6 dB de headroom y sin limitador en el bus master."
                ),
                new(
                    elementName: "GenrePresetBar",
                    title: "Elegir Género, Podcast o Broadcast",
                    description: "Elige entre 17 perfiles calibrados (Rock/Grunge, Metal, Pop, Techno, Jazz, Podcast / Voz -16 LUFS, Broadcast TV/Radio EBU R128 -23 LUFS…) y tu plataforma destino (Spotify, Apple Digital Masters, YouTube, Podcast, Broadcast, CD, FLAC).",
                    proTip: "Ajusta el carácter tonal en la pestaña 1 (Transparente, Punchy, Analógico, Vocal)."
                ),
                new(
                    elementName: "AutoMasterButton",
                    title: "Auto-Master en el Estribillo (3 Variaciones)",
                    description: "Un clic calibra EQ, Glue, Mono Maker, Saturación 4×, Pre-Clipper 4× y Limitador sobre el estribillo detectado y rellena 3 variaciones en RACK 1 / 2 / 3 (Equilibrado, Punchy, Analógico).",
                    proTip: "Compara al instante con teclas 1, 2 y 3 y revisa cada decisión en la pestaña 5."
                ),
                new(
                    elementName: "AbListenBar",
                    title: "Escucha A/B/C con Compensación de Volumen",
                    description: "Activa Igualar A/B/C para comparar Original, Master y Referencia al mismo volumen percibido (crossfade de 10 ms sin clics).",
                    proTip: "Sin igualación de volumen, el oído humano suele confundir más fuerte con mejor."
                ),
                new(
                    elementName: "QcComplianceCard",
                    title: "Verificar Conformidad de Distribución",
                    description: "El panel QC controla Spotify, Apple Digital Masters, YouTube/Tidal, CD y fase estéreo (cero clipping, True Peak ≤ -1.0 dBTP).",
                    proTip: "Busca todos los indicadores en verde (OK) antes de exportar."
                ),
                new(
                    elementName: "ExportPackButton",
                    title: "Exportar Pack Distribución en 1 clic",
                    description: "Genera 4 masters listos para distribución (Spotify 44.1k/24b, Apple Digital Masters 48k/24b, CD 16b Noise-Shaped, Archivo FLAC 24b) + informes QC.",
                    proTip: "Usa el menú Sesión en la cabecera para guardar tu cadena como proyecto .smproj.",
                    rackTabIndex: 4
                )
            }
        ),
        new(
            id: "eq_mastery",
            title: "2. Dominar el EQ M/S, Dinámico y Fase Lineal",
            subtitle: "Nodos FFT interactivos, filtros Tilt/Notch, Solo de banda, Vicanek y FIR Fase Lineal",
            badgeText: "4 pasos • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "SpectrumEqCard",
                    title: "Esculpir nodos EQ sobre el espectro FFT",
                    description: "Arrastra los nodos numerados para ajustar Frecuencia y Ganancia, usa la rueda para Q y haz doble clic en el gráfico para añadir una banda (hasta 12).",
                    proTip: "Cian = Estéreo, Violeta = Mid (voz/bombo/caja), Ámbar = Side (amplitud/aire)."
                ),
                new(
                    elementName: "PreConditioningCard",
                    title: "Pre-acondicionamiento y Sub-HPF 12-48 dB/oct",
                    description: "Elimina el DC offset (5 Hz) y subgraves innecesarios hasta 48 dB/oct mientras ajustas Carácter e Intensidad del Auto-Master.",
                    proTip: "Un Sub-HPF limpio a 26-32 Hz recupera headroom valioso para el limitador."
                ),
                new(
                    elementName: "EqRackCard",
                    title: "EQ Dinámico, FIR Fase Lineal y Solo de Banda",
                    description: "Activa SOLO para aislar resonancias sin alterar la medición del master. Activa FASE LIN. para filtrado FIR de 1025 taps sin rotación de fase.",
                    proTip: "El EQ dinámico atenúa picos agresivos (3-5 kHz) solo cuando superan el umbral."
                ),
                new(
                    elementName: "WaveformCard",
                    title: "Bucle A-B rápido en el estribillo",
                    description: "Clic para posicionar, Shift+Clic para inicio de bucle y Clic Derecho para fin: ideal para afinar el EQ en el pasaje más denso.",
                    proTip: "Verifica siempre tanto el estribillo más denso como una estrofa más suave."
                )
            }
        ),
        new(
            id: "punch_density",
            title: "3. Fuerza Sonora y Punch sin Bombeo",
            subtitle: "Combinar Multibanda LR4, Glue, Saturación 4×, Pre-Clipper 4× y Limitador FIR",
            badgeText: "4 pasos • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "MasteringRackCard",
                    title: "Compresor Glue y Mono Maker LR4",
                    description: "El Sidechain HPF evita que el bombo haga bombear la compresión; el Mono Maker LR4 centra los graves sin alteración de fase.",
                    proTip: "Apunta a 1-2.5 dB de Glue GR con mezcla paralela del 60-80 %.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Saturación 4×, Pre-Clipper 4× y Limitador 8×",
                    description: "El Pre-Clipper 4× alineado en fase suaviza transitorios breves antes del limitador para lograr masters más potentes y limpios.",
                    proTip: "Usa sobremuestreo 8× para un control impecable de True Peak entre muestras.",
                    rackTabIndex: 3
                ),
                new(
                    elementName: "LiveMetersCard",
                    title: "Supervisar GR, Picos y Fase en Vivo",
                    description: "Los medidores a 60 FPS muestran picos L/R, correlación de fase y reducción de ganancia en tiempo real.",
                    proTip: "Si Limiter GR supera 4-5 dB, apoya con el Pre-Clipper 4× o reduce Input Trim.",
                    rackTabIndex: 3
                ),
                new(
                    elementName: "MetrologyCard",
                    title: "Comparar Metrología BS.1770-4",
                    description: "Sigue Integrated LUFS, True Peak 4×, LRA, Crest Factor y Clips detectados en vivo.",
                    proTip: "Mantén LRA ≥ 4 LU y 0 clips para un master contundente pero respirable.",
                    rackTabIndex: 3
                )
            }
        ),
        new(
            id: "split_compare",
            title: "4. Comparador Split Antes / Después",
            subtitle: "Vista A/B lado a lado, diferenciales Δ y cortina interactiva deslizable",
            badgeText: "4 pasos • 40 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "ViewModeSwitcher",
                    title: "Cambiar a Vista Split A/B",
                    description: "Coloca tu Mezcla Original (Ámbar) y Master Final (Cian) lado a lado con transporte dedicado.",
                    proTip: "Ideal para validación final o presentaciones a artistas y clientes.",
                    requiresSplitView: true,
                    rackTabIndex: null
                ),
                new(
                    elementName: "SplitBeforeCard",
                    title: "Panel A • Mezcla Original",
                    description: "Consulta las métricas BS.1770-4 de origen, forma de onda ámbar y espectro FFT original con escucha instantánea.",
                    proTip: "El panel activo se ilumina automáticamente al alternar A/B.",
                    requiresSplitView: true,
                    rackTabIndex: null
                ),
                new(
                    elementName: "SplitDeltaSpine",
                    title: "Columna Δ Central y Conmutador A/B",
                    description: "Visualiza Δ Loudness, Δ True Peak, Δ Crest y Δ Fase de un vistazo y alterna A ↔ B sin clics.",
                    proTip: "Un Δ Fase positivo confirma unos graves más enfocados gracias al Mono Maker.",
                    requiresSplitView: true,
                    rackTabIndex: null
                ),
                new(
                    elementName: "SplitCurtainCard",
                    title: "Cortina Interactiva Antes / Después (↔)",
                    description: "Arrastra el tirador central de izquierda a derecha para comparar la envolvente dinámica en toda la canción.",
                    proTip: "Comprueba que la forma de onda gane densidad sin aplastarse por completo.",
                    requiresSplitView: true,
                    rackTabIndex: null
                )
            }
        ),
        new(
            id: "pro_studio_v2",
            title: "5. Pro-Studio V2: Multibanda, Ref., Códec y Álbum",
            subtitle: "FIR Fase Lineal, Multibanda LR4, Referencia A/B/C, Monitores, Snapshots y Álbum Batch",
            badgeText: "6 pasos • 1 min",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "EqRackCard",
                    title: "EQ FIR de Fase Lineal (1025 taps)",
                    description: "Activa FASE LIN. para ecualización FFT Overlap-Add sin rotación de fase con compensación automática de latencia.",
                    proTip: "Usa Fase Mínima para transitorios percusivos y Fase Lineal para transparencia quirúrgica."
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Compresor Multibanda de 4 Bandas LR4",
                    description: "Controla Sub/Bass, Low-Mid, High-Mid y Air por separado con crossover LR4 de suma plana exacta y Solo por banda.",
                    proTip: "Aplica 1-2 dB suaves en Sub/Bass para fijar los graves sin apagar el brillo del Air.",
                    rackTabIndex: 1
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Stress Lossy FFT, Monitores y Referencia",
                    description: "Prueba tu master con simulación psicoacústica de estrés lossy (+ modo DELTA), revisa Smartphone / Coche / Club / NS-10 o alinea la curva tonal con una referencia.",
                    proTip: "Las simulaciones de estrés lossy y altavoces siempre se desactivan al exportar.",
                    rackTabIndex: 3
                ),
                new(
                    elementName: "AbListenBar",
                    title: "Escucha A/B/C y 4 Snapshots del Rack",
                    description: "Alterna entre Original (A), Master (B) y Referencia (C), y usa las teclas 1-4 para 4 configuraciones instantáneas + Ctrl+Z / Ctrl+Y.",
                    proTip: "Atajos: Espacio (Play/Pausa), B (A/B), C (Ref), M (Mono), L (Bucle), 1-4 (Snapshots), Ctrl+Z/Y (Deshacer/Rehacer), Ctrl+O/S.",
                    rackTabIndex: 0
                ),
                new(
                    elementName: "ViewModeSwitcher",
                    title: "Mastering de Álbum / EP por Lotes e ISRC",
                    description: "Abre Álbum / EP (o arrastra varios archivos de audio a la ventana) para homogeneizar LUFS, ajustar fundidos/silencios y grabar etiquetas BWF / ISRC / VORBIS + hoja QC.",
                    proTip: "Aplica un offset de -1.0 LU en baladas acústicas para un flujo natural del disco."
                ),
                new(
                    elementName: "SessionMenuButton",
                    title: "Sesiones, Salida Audio y Licencia ES256 Nativa",
                    description: "El menú Sesión reúne proyectos .smproj, selector de interfaz de audio (WASAPI / CoreAudio), Diagnóstico de Equipo y Motor 4-Stems Híbrido (DSP 0 ms vs packs IA MIT opcionales), modo Bajo Consumo / Sin GPU y activación offline con clave LF1- verificada de forma nativa (cero DRM).",
                    proTip: "Tus carpetas recientes y preferencias permanecen 100 % locales en tu equipo."
                )
            }
        ),
        new(
            id: "ai_stems_daw",
            title: "6. IA Mix Doctor, Rebalanceo 4-Stem y Plugin DAW VST3 / CLAP",
            subtitle: "Clasificador de género IA local, Mix Doctor, rebalanceo de 4 stems en vivo y flujo DAW",
            badgeText: "4 pasos • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "PreConditioningCard",
                    title: "Botón IA Auto (Género + Estribillo en 1 clic)",
                    description: "Haz clic en « IA Auto » para detectar automáticamente el género musical (< 5 ms, sin nube) en el estribillo y calibrar toda la cadena de mastering.",
                    proTip: "Se rellenan al instante 3 variaciones en RACK 1 (Equilibrado) / 2 (Punchy) / 3 (Analógico)."
                ),
                new(
                    elementName: "AiDoctorCard",
                    title: "Diagnóstico Mix Doctor (100% Local)",
                    description: "La pestaña 5 muestra el género detectado, confianza, ventana del estribillo y alertas Mix Doctor (exceso sub, barro 250 Hz, dureza 3-5 kHz, fase, sobrecompresión), corregibles en 1 clic desde el botón Corregir Mix.",
                    proTip: "Corrige resonancias o exceso de subgraves antes del limitador para ganar 1-2 dB limpios.",
                    rackTabIndex: 4
                ),
                new(
                    elementName: "StemRebalanceCard",
                    title: "Rebalanceo 4-Stem y Corte / Aislamiento (S / M)",
                    description: "Ajusta Vocals, Drums, Bass y Other (±4 dB, unidad exacta a 0 dB) o pulsa S (Solo) y M (Mute) para quitar la voz (instrumental), cortar la batería o aislar cualquier stem en tiempo real (10 pruebas gratuitas compartidas Standalone + VST3, ilimitado en Pro).",
                    proTip: "Pulsa M en VOCALS para obtener una versión instrumental instantánea o S en DRUMS para revisar la pegada.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "LiveMetersCard",
                    title: "Vectorscopio GPU, Claridad Psicoacústica y Consola VST3 / CLAP Pro",
                    description: "Supervisa la imagen estéreo en el Vectorscopio Lissajous GPU junto con Claridad Psicoacústica (Unmask / De-Harsh) y True Peak 4× en vivo. El mismo motor DSP 64-bit incluye una consola DAW VST3 y CLAP 1.2 multilingüe (FR/EN/ES, 38 parámetros automatizables) con Reference Track Matching por arrastrar y soltar, espectro Pre/Post, 4 nodos EQ alineados, AI Learn 3 variaciones A/B/C, Integrated LUFS con barra objetivo, Mix Doctor Fix en 1 clic, Solo/Mute 4-Stem y prueba limpia de 14 días.",
                    proTip: "Disfruta de 14 días de prueba sin cortes de audio y 10 pruebas gratuitas de Stem Cut/Solo. Activar tu clave LF1- una vez desbloquea Pro en Standalone y DAW.",
                    rackTabIndex: 2
                )
            }
        ),
        new(
            id: "v23_clarity_podcast_stems",
            title: "7. Claridad Unmask/De-Harsh, Podcast EBU R128 y Stems Híbridos",
            subtitle: "Claridad psicoacústica 6 bandas Bark, Podcast -16 / Broadcast -23 LUFS y Diagnóstico",
            badgeText: "4 pasos • 45 s",
            steps: new List<GuidedTourStep>
            {
                new(
                    elementName: "GenrePresetBar",
                    title: "Perfiles Podcast (-16 LUFS) y Broadcast EBU R128 (-23 LUFS)",
                    description: "Selecciona Podcast / Voz en off (-16 LUFS, filtro pasa-altos 78 Hz y claridad vocal) o Broadcast TV / Radio EBU R128 (-23.0 LUFS estricto, 48 kHz, True Peak -1.0 dBTP) desde la barra de perfiles.",
                    proTip: "Un clic en Auto-Master calibra la voz al instante para Apple Podcasts, Spotify o televisión sin bombeo.",
                    rackTabIndex: 0
                ),
                new(
                    elementName: "MasteringRackCard",
                    title: "Claridad Psicoacústica: Unmask y De-Harsh (0-100 %)",
                    description: "En la pestaña 3 (Glue, Estéreo y Stems), UNMASK y DE-HARSH / CALM analizan 6 bandas Bark para limpiar el barro en 140-320 Hz y suavizar la dureza en 2.6-4.9 kHz en tiempo real, transparentes al 0 %.",
                    proTip: "Empieza entre 20 y 35 % en UNMASK para abrir la voz y entre 15 y 30 % en DE-HARSH en guitarras o platos brillantes.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "SessionMenuButton",
                    title: "Diagnóstico de Equipo y Motor 4-Stems Híbrido",
                    description: "Abre Sesión para revisar tu hardware (CPU AVX2, RAM, VRAM GPU) y la recomendación automática entre DSP Tiempo Real (0 ms) y los 3 packs IA MIT opcionales (SCNet, HTDemucs v4, Mel-Band RoFormer).",
                    proTip: "Incluso sin GPU dedicada, el motor DSP Tiempo Real (0 ms) y SCNet en CPU funcionan con recomposición diferencial exacta.",
                    rackTabIndex: 2
                ),
                new(
                    elementName: "LiveMetersCard",
                    title: "Reference Match por Arrastrar y Soltar en VST3 / CLAP",
                    description: "En tu DAW (FL Studio, Ableton, Cubase, Reaper), arrastra una pista de referencia sobre la ventana del plugin LufsForge o pulsa LOAD REF en TRANSLATION para ver la curva magenta y ajustar REF MATCH (0-100 %).",
                    proTip: "Unmask, De-Harsh y Ref Match forman parte de los 38 parámetros automatizables en VST3 y CLAP 1.2.",
                    rackTabIndex: 2
                )
            }
        ),
    };
}
