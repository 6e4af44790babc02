/*
 * Stand-in for the product's native DSP core: auto-master, reference-match and AI-mix suggestions,
 * derived from the loaded analyses and the last params received (preset target and ceiling, genre,
 * character and intensity each change the result). The AI genre is the GENRES entry whose low / mud /
 * presence / air profile lies nearest (dB distance d) to the source spectrum against its trend,
 * with confidence 1 / (1 + d / 2).
 */
#include "sm.h"
#include <locale.h>
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static locale_t c_loc;
static pthread_once_t c_once = PTHREAD_ONCE_INIT;
static void c_init(void) { c_loc = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0); }

/* Text with '.' decimals whatever the process locale. */
static cJSON *text(const char *fmt, ...)
{
    char buf[256];
    va_list ap;
    pthread_once(&c_once, c_init);
    locale_t old = uselocale(c_loc);
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    uselocale(old);
    return cJSON_CreateString(buf);
}

static void set_num(cJSON *o, const char *k, double v)
{
    cJSON_DeleteItemFromObject(o, k);
    cJSON_AddNumberToObject(o, k, round(v * 100) / 100);
}

static void set_bool(cJSON *o, const char *k, int v)
{
    cJSON_DeleteItemFromObject(o, k);
    cJSON_AddBoolToObject(o, k, v);
}

static double clampd(double v, double lo, double hi) { return v < lo ? lo : v > hi ? hi : v; }

/* Least-squares line of the spectrum (dB against octaves) over 40 Hz-16 kHz. */
static void fit(const float *spec, double *slope, double *icpt, double *r2)
{
    double n = 0, sx = 0, sy = 0, sxx = 0, sxy = 0, syy = 0;
    for (int i = 0; i < SM_SPEC_POINTS; i++) {
        double f = sm_spec_freq(i), x = log2(f / 1000.0), y = spec[i];
        if (f < 40 || f > 16000) continue;
        n++; sx += x; sy += y; sxx += x * x; sxy += x * y; syy += y * y;
    }
    double vx = sxx - sx * sx / n, vy = syy - sy * sy / n, cxy = sxy - sx * sy / n;
    *slope = vx > 0 ? cxy / vx : 0;
    *icpt = (sy - *slope * sx) / n;
    *r2 = vx > 0 && vy > 0 ? cxy * cxy / (vx * vy) : 0;
}

/* Mean deviation of the spectrum from its fitted line over [lo, hi] Hz. */
static double excess(const float *spec, double lo, double hi)
{
    double s, c, r2, sum = 0;
    int n = 0;
    fit(spec, &s, &c, &r2);
    for (int i = 0; i < SM_SPEC_POINTS; i++) {
        double f = sm_spec_freq(i);
        if (f >= lo && f <= hi) { sum += spec[i] - (c + s * log2(f / 1000.0)); n++; }
    }
    return n ? sum / n : 0;
}

/* Mean level over [lo, hi] Hz relative to the 100 Hz-10 kHz mean. */
static double level(const float *spec, double lo, double hi)
{
    double a = 0, b = 0;
    int na = 0, nb = 0;
    for (int i = 0; i < SM_SPEC_POINTS; i++) {
        double f = sm_spec_freq(i);
        if (f >= lo && f <= hi) { a += spec[i]; na++; }
        if (f >= 100 && f <= 10000) { b += spec[i]; nb++; }
    }
    return (na ? a / na : 0) - (nb ? b / nb : 0);
}

static double target_of(const cJSON *p)
{
    const cJSON *t = cJSON_GetObjectItem(p, "limiter_target_lufs");
    return cJSON_IsNumber(t) ? t->valuedouble : -14.0;
}

typedef struct { const char *id; double low, mud, presence, air, width, strength; } Genre;
static const Genre GENRES[] = {
    {"auto_neutral", 0, 0, 0, 0, 1.0, 1.0},        {"rock_grunge", 0.5, -1.0, 1.0, 0, 1.05, 1.0},
    {"hard_rock_metal", 0.5, -1.5, 1.0, 0.5, 1.05, 1.0}, {"pop", 0, -0.5, 1.0, 1.5, 1.1, 1.0},
    {"hiphop_trap", 2.0, -1.0, 0.5, 0.5, 1.0, 1.0}, {"techno", 1.5, -1.0, 0, 0.5, 1.0, 1.0},
    {"house", 1.5, -0.5, 0, 1.0, 1.1, 1.0},         {"trance_edm", 1.0, -1.0, 0.5, 1.5, 1.2, 1.0},
    {"dnb_dubstep", 2.0, -1.0, 1.0, 0.5, 1.05, 1.0}, {"disco_funk", 1.0, -0.5, 0.5, 0.5, 1.05, 0.8},
    {"rnb_soul", 1.0, -0.5, 0, 0.5, 1.0, 0.8},      {"reggae_dub", 2.0, 0, -0.5, -0.5, 1.0, 0.8},
    {"jazz_acoustic", 0, 0, 0, 0.5, 1.0, 0.5},      {"classical", 0, 0, 0, 0, 1.0, 0.4},
    {"indie_lofi", 0.5, 0, -0.5, -1.0, 1.0, 0.7},
};
#define NGENRES (int)(sizeof GENRES / sizeof *GENRES)
/* English names of GENRES, in its order (GenreProfiles.AllEnglish). */
static const char *const GENRE_NAMES[NGENRES] = {
    "Auto / Balanced Neutral", "Rock / Grunge", "Hard Rock / Metal", "Pop / Modern Pop", "Hip-Hop / Rap / Trap",
    "Techno / Industrial", "House / Tech House", "Trance / Progressive / EDM", "Drum & Bass / Dubstep",
    "Disco / Funk / Nu-Disco", "R&B / Soul / Neo-Soul", "Reggae / Dub", "Jazz / Acoustic", "Classical / Orchestral",
    "Indie / Lo-Fi / Folk",
};

cJSON *sm_auto_master_json(SmEngine *e, const char *preset, const char *genre, const char *character, double intensity)
{
    const SmAnalysis *an = &e->src_an;
    Genre g = GENRES[0];
    for (size_t i = 0; genre && i < sizeof GENRES / sizeof *GENRES; i++)
        if (!strcasecmp(genre, GENRES[i].id)) g = GENRES[i];
    const char *ch = character ? character : "balanced";
    if (!strcasecmp(ch, "transparent")) g.strength *= 0.6;
    if (!strcasecmp(ch, "punchy")) g.presence += 0.5;
    if (!strcasecmp(ch, "analog")) { g.low += 0.5; g.air -= 0.5; }
    if (!strcasecmp(ch, "vocal")) g.mud -= 0.5;
    intensity = clampd(isfinite(intensity) ? intensity : 0.5, 0.0, 1.0);

    cJSON *p = sm_last_params(e), *b, *notes = cJSON_CreateArray();
    double target = target_of(p), slope, icpt, r2, drive = clampd(target - an->integrated, -48, 48);
    fit(an->spec, &slope, &icpt, &r2);
    cJSON_ArrayForEach(b, cJSON_GetObjectItem(p, "eq_bands")) {
        static const char *const types[] = {"LowShelf", "Bell", "HighShelf", "HighPass", "LowPass", "TiltShelf", "Notch", NULL};
        static const char *const modes[] = {"Stereo", "Mid", "Side", "Left", "Right", NULL};
        const cJSON *fq = cJSON_GetObjectItem(b, "freq_hz");
        double f = cJSON_IsNumber(fq) ? fq->valuedouble : 1000.0, gain;
        int type = sm_enum(cJSON_GetObjectItem(b, "filter_type"), types, 1);
        if (type == 3 || type == 4 || type == 6) continue;
        if (type == 5) gain = clampd((-4.5 - slope) * 1.5, -3, 3) * g.strength * intensity;
        else {
            double genre_db = f < 150 ? g.low : f < 500 ? g.mud : f >= 6000 ? g.air : f >= 2000 ? g.presence : 0;
            if (!strcasecmp(ch, "vocal") && f >= 800 && f <= 3000 && sm_enum(cJSON_GetObjectItem(b, "channel_mode"), modes, 0) == 1)
                genre_db += 1.0;
            gain = (-0.5 * excess(an->spec, f / 1.26, f * 1.26) * g.strength + genre_db) * intensity;
        }
        set_num(b, "gain_db", clampd(gain, -6, 6));
    }
    if (an->corr < 0.3) g.width = fmin(g.width, 1.0 - (0.3 - an->corr) * 0.5);
    set_num(p, "stereo_width", clampd(1.0 + (g.width - 1.0) * intensity, 0.5, 1.5));
    set_bool(p, "hpf_enabled", 1);
    if (excess(an->spec, 20, 40) > 3) set_num(p, "hpf_freq_hz", 32);
    set_bool(p, "limiter_enabled", 1);
    set_num(p, "limiter_target_lufs", target);
    set_num(p, "limiter_drive_db", drive);
    if (!strcasecmp(ch, "analog")) set_bool(p, "saturation_enabled", 1);
    if (!strcasecmp(ch, "punchy")) set_num(p, "comp_ratio", 3.0);

    cJSON *d = cJSON_CreateObject();
    cJSON_AddStringToObject(d, "preset_id", preset ? preset : "");
    cJSON_AddStringToObject(d, "genre_id", g.id);
    cJSON_AddStringToObject(d, "character_id", ch);
    cJSON_AddItemToObject(d, "params", p);
    cJSON_AddNumberToObject(d, "applied_drive_db", round(drive * 100) / 100);
    cJSON_AddItemToArray(notes, text("Source %.1f LUFS, target %.1f LUFS: drive %+.1f dB.", an->integrated, target, drive));
    cJSON_AddItemToArray(notes, text("Spectral tilt %.1f dB/octave, intensity %.0f%%.", slope, intensity * 100));
    cJSON_AddItemToObject(d, "notes", notes);
    return d;
}

cJSON *sm_match_reference_json(SmEngine *e, double amount)
{
    const SmAnalysis *s = &e->src_an, *r = &e->ref_an;
    amount = clampd(isfinite(amount) ? amount : 0.5, 0.0, 1.0);
    cJSON *p = sm_last_params(e), *b, *notes = cJSON_CreateArray();
    double t0 = target_of(p), target = t0 + amount * (r->integrated - t0);
    cJSON_ArrayForEach(b, cJSON_GetObjectItem(p, "eq_bands")) {
        const cJSON *fq = cJSON_GetObjectItem(b, "freq_hz");
        double f = cJSON_IsNumber(fq) ? fq->valuedouble : 1000.0;
        double diff = level(r->spec, f / 1.41, f * 1.41) - level(s->spec, f / 1.41, f * 1.41);
        set_num(b, "gain_db", clampd(amount * diff, -6, 6));
    }
    const cJSON *w = cJSON_GetObjectItem(p, "stereo_width");
    double width = (cJSON_IsNumber(w) ? w->valuedouble : 1.0) * (1.0 + amount * (s->corr - r->corr) * 0.5);
    set_num(p, "stereo_width", clampd(width, 0.5, 1.5));
    set_num(p, "limiter_target_lufs", target);
    cJSON_AddItemToArray(notes, text("Reference %.1f LUFS, source %.1f LUFS: target set to %.1f LUFS.", r->integrated, s->integrated, target));
    cJSON_AddItemToArray(notes, text("Stereo correlation %.2f (reference %.2f), amount %.0f%%.", s->corr, r->corr, amount * 100));
    cJSON *d = cJSON_CreateObject();
    cJSON_AddItemToObject(d, "params", p);
    cJSON_AddNumberToObject(d, "reference_lufs", round(r->integrated * 100) / 100);
    cJSON_AddNumberToObject(d, "target_lufs_delta_db", round((r->integrated - s->integrated) * 100) / 100);
    cJSON_AddItemToObject(d, "notes", notes);
    return d;
}

static void issue(cJSON *a, const char *code, const char *severity, cJSON *detail, double freq, double value)
{
    cJSON *o = cJSON_CreateObject();
    cJSON_AddStringToObject(o, "code", code);
    cJSON_AddStringToObject(o, "severity", severity);
    cJSON_AddItemToObject(o, "detail", detail);
    if (freq > 0) cJSON_AddNumberToObject(o, "freq_hz", freq);
    if (isfinite(value)) cJSON_AddNumberToObject(o, "value_db", round(value * 100) / 100);
    cJSON_AddItemToArray(a, o);
}

cJSON *sm_ai_mix_json(SmEngine *e)
{
    const SmAnalysis *an = &e->src_an;
    double mud = excess(an->spec, 200, 500), harsh = excess(an->spec, 3000, 8000), sub = excess(an->spec, 20, 60);
    double low = excess(an->spec, 40, 150), presence = excess(an->spec, 2000, 6000), air = excess(an->spec, 6000, 16000), conf[NGENRES];
    int order[NGENRES];
    for (int i = 0; i < NGENRES; i++) { /* confidences, and the genres sorted by them (insertion) */
        const Genre *g = &GENRES[i];
        conf[i] = 1.0 / (1.0 + 0.5 * sqrt(pow(low - g->low, 2) + pow(mud - g->mud, 2) + pow(presence - g->presence, 2) + pow(air - g->air, 2)));
        int k = i;
        for (; k > 0 && conf[order[k - 1]] < conf[i]; k--) order[k] = order[k - 1];
        order[k] = i;
    }
    cJSON *d = cJSON_CreateObject(), *top = cJSON_CreateArray(), *is = cJSON_CreateArray();
    cJSON_AddStringToObject(d, "detected_genre_id", GENRES[order[0]].id);
    cJSON_AddStringToObject(d, "detected_genre_name", GENRE_NAMES[order[0]]);
    cJSON_AddNumberToObject(d, "confidence", round(conf[order[0]] * 100) / 100);
    for (int k = 0; k < 3; k++) {
        cJSON *g = cJSON_CreateObject();
        cJSON_AddStringToObject(g, "genre_id", GENRES[order[k]].id);
        cJSON_AddStringToObject(g, "display_name", GENRE_NAMES[order[k]]);
        cJSON_AddNumberToObject(g, "confidence", round(conf[order[k]] * 100) / 100);
        cJSON_AddItemToArray(top, g);
    }
    cJSON_AddItemToObject(d, "top_genres", top);
    if (an->clipped > 0 || an->sample_peak >= -0.01)
        issue(is, "ClippedSource", "critical", text("%llu clipped samples, true peak %.2f dBTP.", (unsigned long long)an->clipped, an->true_peak), 0, an->true_peak);
    if (e->src.channels > 1 && an->corr < 0.2)
        issue(is, "PhaseRisk", an->corr < 0 ? "critical" : "warn", text("Stereo correlation %.2f.", an->corr), 0, NAN);
    if (sub > 3) issue(is, "SubExcess", "warn", text("Sub band %.1f dB above the spectral trend.", sub), 40, sub);
    if (mud > 2.5) issue(is, "MudBuildup", "warn", text("200-500 Hz %.1f dB above the spectral trend.", mud), 300, mud - 2.5);
    if (harsh > 2.5) issue(is, "HarshSibilance", "warn", text("3-8 kHz %.1f dB above the spectral trend.", harsh), 5000, harsh);
    if (an->crest < 8.0) issue(is, "OverCompressed", "warn", text("Crest factor %.1f dB.", an->crest), 0, an->crest);
    if (cJSON_GetArraySize(is) == 0) issue(is, "HealthyMix", "info", text("No issue measured (crest %.1f dB, correlation %.2f).", an->crest, an->corr), 0, NAN);
    cJSON_AddItemToObject(d, "issues", is);
    cJSON_AddNumberToObject(d, "chorus_start_secs", an->chorus_start);
    cJSON_AddNumberToObject(d, "chorus_end_secs", an->chorus_end);
    cJSON_AddNumberToObject(d, "chorus_lufs", round(an->chorus_lufs * 100) / 100);
    return d;
}
