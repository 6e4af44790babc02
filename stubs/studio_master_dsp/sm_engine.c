/*
 * Stand-in for the product's native DSP core: the 27 C exports called by StudioMaster.NativeInterop,
 * JSON envelopes, the engine lock, playback on a null output with a clock-driven position, live
 * meters and vectorscope read from the selected audio, and licence entry points that refuse.
 */
#include "sm.h"
#include <ebur128.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))
#define NULL_DEVICE "Null output (no audio device)"
#define NO_AUDIO "No audio file loaded."

typedef struct {
    uint32_t is_playing, is_bypassed;
    double position_secs, duration_secs;
    float peak_left_db, peak_right_db, momentary_lufs, comp_gr_db, limiter_gr_db,
          stereo_correlation, loudness_match_gain_db, live_true_peak_db;
} SmLiveMeters;
_Static_assert(sizeof(SmLiveMeters) == 56, "LiveMetersNative is 56 bytes");

static char *envelope(cJSON *data, const char *error)
{
    cJSON *o = cJSON_CreateObject();
    cJSON_AddBoolToObject(o, "ok", data != NULL);
    if (data) cJSON_AddItemToObject(o, "data", data);
    else cJSON_AddStringToObject(o, "error", error);
    char *s = cJSON_PrintUnformatted(o);
    cJSON_Delete(o);
    return s;
}

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec * 1e-9;
}

static double duration(SmEngine *e) { return e->listen_mode == 2 && e->ref_dur > 0 ? e->ref_dur : e->src_dur; }

/* Current position (tmu held): advances with the clock while playing, wraps in the loop, stops at the end. */
static double position(SmEngine *e)
{
    if (!e->playing) return e->pos;
    double p = e->pos + now() - e->t0, d = duration(e);
    if (e->loop_on && e->loop_end > e->loop_start && p >= e->loop_end)
        p = e->loop_start + fmod(p - e->loop_start, e->loop_end - e->loop_start);
    else if (p >= d) {
        e->playing = 0;
        e->pos = p = d;
    }
    return p;
}

static void rebase(SmEngine *e)
{
    e->pos = position(e);
    e->t0 = now();
}

EXPORT void *sm_engine_create(void)
{
    SmEngine *e = calloc(1, sizeof *e);
    if (e) {
        pthread_mutex_init(&e->mu, NULL);
        pthread_mutex_init(&e->pmu, NULL);
        pthread_mutex_init(&e->tmu, NULL);
    }
    return e;
}

EXPORT void sm_engine_destroy(void *h)
{
    SmEngine *e = h;
    if (!e) return;
    sm_audio_free(&e->src);
    sm_audio_free(&e->ref);
    sm_audio_free(&e->master);
    free(e->master_gr);
    cJSON_Delete(e->last_params);
    pthread_mutex_destroy(&e->mu);
    pthread_mutex_destroy(&e->pmu);
    pthread_mutex_destroy(&e->tmu);
    free(e);
}

EXPORT void sm_free_string(char *s) { free(s); }

static char *load(SmEngine *e, const char *path, int reference)
{
    SmAudio a;
    char err[1024];
    pthread_mutex_lock(&e->mu);
    if (!path || sm_read_audio(path, &a, err, sizeof err) != 0) {
        pthread_mutex_unlock(&e->mu);
        return envelope(NULL, path ? err : "No file path given.");
    }
    SmAudio *dst = reference ? &e->ref : &e->src;
    SmAnalysis *an = reference ? &e->ref_an : &e->src_an;
    sm_audio_free(dst);
    *dst = a;
    sm_analyze(dst, an);
    if (reference) e->has_ref = 1;
    else {
        e->has_src = 1;
        e->has_master = 0;
        sm_audio_free(&e->master);
        pthread_mutex_lock(&e->pmu);
        e->params_sr = a.sample_rate;
        pthread_mutex_unlock(&e->pmu);
    }
    char *r = envelope(sm_report_json(dst, an), NULL);
    pthread_mutex_lock(&e->tmu);
    if (reference) e->ref_dur = (double)a.frames / a.sample_rate;
    else {
        e->src_dur = (double)a.frames / a.sample_rate;
        e->playing = 0;
        e->pos = 0;
    }
    pthread_mutex_unlock(&e->tmu);
    pthread_mutex_unlock(&e->mu);
    return r;
}

EXPORT char *sm_load_file(void *h, const char *path) { return load(h, path, 0); }

EXPORT char *sm_load_reference(void *h, const char *path) { return load(h, path, 1); }

EXPORT void sm_clear_reference(void *h)
{
    SmEngine *e = h;
    pthread_mutex_lock(&e->mu);
    sm_audio_free(&e->ref);
    e->has_ref = 0;
    pthread_mutex_lock(&e->tmu);
    e->ref_dur = 0;
    if (e->listen_mode == 2) e->listen_mode = 0;
    pthread_mutex_unlock(&e->tmu);
    pthread_mutex_unlock(&e->mu);
}

EXPORT char *sm_update_params(void *h, const char *json)
{
    SmEngine *e = h;
    cJSON *j = json ? cJSON_Parse(json) : NULL;
    if (!j) return envelope(NULL, "Invalid params JSON.");
    SmParams p;
    sm_params_parse(j, &p);
    pthread_mutex_lock(&e->pmu); /* not mu, so the UI never waits behind a render */
    cJSON_Delete(e->last_params);
    e->last_params = j;
    int sr = e->params_sr;
    pthread_mutex_unlock(&e->pmu);
    return envelope(sm_eq_curve_json(&p, sr, 128), NULL);
}

EXPORT char *sm_get_eq_curve(const char *json, uint32_t sample_rate, uint32_t points)
{
    cJSON *j = cJSON_Parse(json ? json : "{}");
    if (!j) return envelope(NULL, "Invalid params JSON.");
    SmParams p;
    sm_params_parse(j, &p);
    cJSON_Delete(j);
    return envelope(sm_eq_curve_json(&p, sample_rate, (int)points), NULL);
}

/* A copy of the last params received (an empty object before any). */
cJSON *sm_last_params(SmEngine *e)
{
    pthread_mutex_lock(&e->pmu);
    cJSON *j = e->last_params ? cJSON_Duplicate(e->last_params, 1) : cJSON_CreateObject();
    pthread_mutex_unlock(&e->pmu);
    return j;
}

/* Parses json (NULL = the last params), keeps it as the last params and returns the caller's copy. */
static cJSON *take_params(SmEngine *e, const char *json, SmParams *p)
{
    cJSON *j = json ? cJSON_Parse(json) : sm_last_params(e);
    if (!j) return NULL;
    if (json) {
        pthread_mutex_lock(&e->pmu);
        cJSON_Delete(e->last_params);
        e->last_params = cJSON_Duplicate(j, 1);
        pthread_mutex_unlock(&e->pmu);
    }
    sm_params_parse(j, p);
    return j;
}

EXPORT char *sm_preview_analyze(void *h, const char *json)
{
    SmEngine *e = h;
    SmParams p;
    double drive, trim;
    cJSON *j = NULL;
    char *r;
    pthread_mutex_lock(&e->mu);
    if (!e->has_src) r = envelope(NULL, NO_AUDIO);
    else if (!(j = take_params(e, json, &p))) r = envelope(NULL, "Invalid params JSON.");
    else {
        sm_audio_free(&e->master);
        free(e->master_gr);
        e->master_gr = NULL;
        sm_render(&e->src, &p, 0, &e->master, &drive, &trim, &e->master_gr);
        sm_analyze(&e->master, &e->master_an);
        e->has_master = 1;
        cJSON *d = cJSON_CreateObject();
        cJSON_AddItemToObject(d, "after", sm_report_json(&e->master, &e->master_an));
        cJSON_AddNumberToObject(d, "applied_limiter_drive_db", round(drive * 1e4) / 1e4);
        cJSON_AddNumberToObject(d, "applied_safety_trim_db", round(trim * 1e4) / 1e4);
        cJSON_AddNumberToObject(d, "loudness_match_delta_db", round((e->src_an.integrated - e->master_an.integrated) * 1e4) / 1e4);
        r = envelope(d, NULL);
    }
    pthread_mutex_unlock(&e->mu);
    cJSON_Delete(j);
    return r;
}

EXPORT char *sm_export_master(void *h, const char *json, const char *out_path)
{
    SmEngine *e = h;
    SmParams p;
    SmAudio out, written;
    SmAnalysis an;
    double drive, trim;
    char err[1024];
    cJSON *j = NULL;
    char *r;
    pthread_mutex_lock(&e->mu);
    if (!e->has_src) r = envelope(NULL, NO_AUDIO);
    else if (!out_path || !(j = take_params(e, json, &p))) r = envelope(NULL, "Invalid params JSON or output path.");
    else {
        sm_render(&e->src, &p, 1, &out, &drive, &trim, NULL);
        int rc = sm_write_audio(&out, &p, j, out_path, err, sizeof err);
        sm_audio_free(&out);
        if (rc != 0 || sm_read_audio(out_path, &written, err, sizeof err) != 0) r = envelope(NULL, err);
        else {
            sm_analyze(&written, &an);
            cJSON *d = cJSON_CreateObject(), *fm = cJSON_GetObjectItem(j, "export_format");
            cJSON_AddStringToObject(d, "output_path", out_path);
            cJSON_AddNumberToObject(d, "output_sample_rate", written.sample_rate);
            cJSON_AddStringToObject(d, "output_bit_depth", written.bit_depth == 16 ? "Pcm16" : written.bit_depth == 24 ? "Pcm24" : "Float32");
            cJSON_AddItemToObject(d, "output_format", fm ? cJSON_Duplicate(fm, 1) : cJSON_CreateString("Wav"));
            cJSON_AddNumberToObject(d, "applied_limiter_drive_db", round(drive * 1e4) / 1e4);
            cJSON_AddNumberToObject(d, "applied_safety_trim_db", round(trim * 1e4) / 1e4);
            cJSON_AddItemToObject(d, "before", sm_report_json(&e->src, &e->src_an));
            cJSON_AddItemToObject(d, "after", sm_report_json(&written, &an));
            sm_audio_free(&written);
            r = envelope(d, NULL);
        }
    }
    pthread_mutex_unlock(&e->mu);
    cJSON_Delete(j);
    return r;
}

static char *suggest(SmEngine *e, int kind, const char *preset, const char *genre, const char *character, double x)
{
    char *r;
    pthread_mutex_lock(&e->mu);
    if (!e->has_src) r = envelope(NULL, NO_AUDIO);
    else if (kind == 1 && !e->has_ref) r = envelope(NULL, "No reference track loaded.");
    else if (kind == 0) r = envelope(sm_auto_master_json(e, preset, genre, character, x), NULL);
    else if (kind == 1) r = envelope(sm_match_reference_json(e, x), NULL);
    else r = envelope(sm_ai_mix_json(e), NULL);
    pthread_mutex_unlock(&e->mu);
    return r;
}

EXPORT char *sm_auto_master(void *h, const char *preset, const char *genre, double intensity)
{
    return suggest(h, 0, preset, genre, "balanced", intensity);
}

EXPORT char *sm_auto_master_v2(void *h, const char *preset, const char *genre, const char *character, double intensity)
{
    return suggest(h, 0, preset, genre, character, intensity);
}

EXPORT char *sm_match_reference(void *h, double amount) { return suggest(h, 1, NULL, NULL, NULL, amount); }

EXPORT char *sm_analyze_ai_mix(void *h) { return suggest(h, 2, NULL, NULL, NULL, 0); }

EXPORT char *sm_playback_play(void *h)
{
    SmEngine *e = h;
    pthread_mutex_lock(&e->tmu);
    int ok = e->src_dur > 0;
    if (ok && !e->playing) {
        if (e->pos >= duration(e)) e->pos = 0;
        e->playing = 1;
        e->t0 = now();
    }
    pthread_mutex_unlock(&e->tmu);
    return envelope(ok ? cJSON_CreateTrue() : NULL, NO_AUDIO);
}

EXPORT void sm_playback_pause(void *h)
{
    SmEngine *e = h;
    pthread_mutex_lock(&e->tmu);
    rebase(e);
    e->playing = 0;
    pthread_mutex_unlock(&e->tmu);
}

EXPORT void sm_playback_stop(void *h)
{
    SmEngine *e = h;
    pthread_mutex_lock(&e->tmu);
    e->playing = 0;
    e->pos = 0;
    pthread_mutex_unlock(&e->tmu);
}

EXPORT void sm_playback_seek(void *h, double seconds)
{
    SmEngine *e = h;
    pthread_mutex_lock(&e->tmu);
    e->pos = isfinite(seconds) ? fmin(fmax(seconds, 0.0), duration(e)) : 0.0;
    e->t0 = now();
    pthread_mutex_unlock(&e->tmu);
}

EXPORT void sm_playback_set_ab(void *h, uint32_t bypass, uint32_t matched)
{
    SmEngine *e = h;
    pthread_mutex_lock(&e->tmu);
    e->bypass = bypass != 0;
    e->matched = matched != 0;
    pthread_mutex_unlock(&e->tmu);
}

EXPORT void sm_playback_set_listen_mode(void *h, uint32_t mode, uint32_t matched)
{
    SmEngine *e = h;
    pthread_mutex_lock(&e->tmu);
    rebase(e);
    e->listen_mode = mode <= 2 && (mode != 2 || e->ref_dur > 0) ? (int)mode : 0;
    e->matched = matched != 0;
    pthread_mutex_unlock(&e->tmu);
}

EXPORT void sm_playback_set_loop(void *h, uint32_t enabled, double start, double end)
{
    SmEngine *e = h;
    pthread_mutex_lock(&e->tmu);
    rebase(e);
    e->loop_on = enabled != 0;
    e->loop_start = start;
    e->loop_end = end;
    pthread_mutex_unlock(&e->tmu);
}

EXPORT char *sm_list_audio_devices(void)
{
    cJSON *a = cJSON_CreateArray(), *d = cJSON_CreateObject();
    cJSON_AddStringToObject(d, "name", NULL_DEVICE);
    cJSON_AddBoolToObject(d, "is_default", 1);
    cJSON_AddItemToArray(a, d);
    return envelope(a, NULL);
}

/* The null output is the only device, so it is applied whatever name is asked for. */
EXPORT char *sm_set_audio_device(void *h, const char *name)
{
    (void)h;
    (void)name;
    return envelope(cJSON_CreateString(NULL_DEVICE), NULL);
}

/* Audio the listen mode selects (mu held), its start frame at time t and the loudness-match gain. */
static const SmAudio *selected(SmEngine *e, int mode, int bypass, double t, size_t *frame, double *match_db, const float **gr)
{
    const SmAudio *a = mode == 2 && e->has_ref ? &e->ref : (mode == 1 || bypass || !e->has_master) ? &e->src : &e->master;
    double master_i = e->has_master ? e->master_an.integrated : e->src_an.integrated;
    *match_db = a == &e->ref ? master_i - e->ref_an.integrated : a == &e->src ? master_i - e->src_an.integrated : 0.0;
    *gr = a == &e->master ? e->master_gr : NULL;
    *frame = (size_t)fmin(fmax(t, 0.0) * a->sample_rate, (double)a->frames);
    return a;
}

EXPORT uint32_t sm_get_live_meters(void *h, SmLiveMeters *m)
{
    SmEngine *e = h;
    if (!e || !m) return 0;
    int busy = pthread_mutex_trylock(&e->mu) != 0; /* a render, export, auto master or load: transport only */
    pthread_mutex_lock(&e->tmu);
    double t = position(e);
    memset(m, 0, sizeof *m);
    m->is_playing = (uint32_t)e->playing;
    m->is_bypassed = (uint32_t)e->bypass;
    m->position_secs = t;
    m->duration_secs = duration(e);
    int mode = e->listen_mode, bypass = e->bypass, matched = e->matched;
    pthread_mutex_unlock(&e->tmu);
    m->peak_left_db = m->peak_right_db = m->live_true_peak_db = -120.f;
    m->momentary_lufs = -70.f;
    m->stereo_correlation = 1.f;
    if (busy) return 1;
    if (e->has_src) {
        size_t end, win, pk_win;
        double match, tp = 0, mom = -70, pl = 0, pr = 0, lr = 0, ll = 0, rr = 0;
        const float *gr;
        const SmAudio *a = selected(e, mode, bypass, t, &end, &match, &gr);
        win = (size_t)(0.4 * a->sample_rate);
        pk_win = (size_t)(0.05 * a->sample_rate);
        size_t start = end > win ? end - win : 0;
        double g = matched ? pow(10.0, match / 20.0) : 1.0;
        ebur128_state *st = ebur128_init(2, (unsigned long)a->sample_rate, EBUR128_MODE_M | EBUR128_MODE_TRUE_PEAK);
        if (end > start) {
            ebur128_add_frames_float(st, a->pcm + 2 * start, end - start);
            ebur128_loudness_momentary(st, &mom);
            double tl = 0, tr = 0;
            ebur128_true_peak(st, 0, &tl);
            ebur128_true_peak(st, 1, &tr);
            tp = fmax(tl, tr);
        }
        ebur128_destroy(&st);
        for (size_t i = start; i < end; i++) {
            double l = a->pcm[2 * i], r = a->pcm[2 * i + 1];
            if (i + pk_win >= end) { pl = fmax(pl, fabs(l)); pr = fmax(pr, fabs(r)); }
            lr += l * r; ll += l * l; rr += r * r;
        }
        m->peak_left_db = (float)sm_db(pl * g, -120.0);
        m->peak_right_db = (float)sm_db(pr * g, -120.0);
        m->live_true_peak_db = (float)sm_db(tp * g, -120.0);
        m->momentary_lufs = (float)(isfinite(mom) && mom > -70.0 ? fmax(mom + 20.0 * log10(g), -70.0) : -70.0);
        m->stereo_correlation = (float)(ll > 0 && rr > 0 ? lr / sqrt(ll * rr) : 1.0);
        m->loudness_match_gain_db = (float)(matched ? match : 0.0);
        m->limiter_gr_db = gr && end < a->frames ? gr[end / 512] : 0.f;
    }
    pthread_mutex_unlock(&e->mu);
    return 1;
}

EXPORT uint32_t sm_get_vectorscope_samples(void *h, float *lr, uint32_t max_pairs)
{
    SmEngine *e = h;
    if (!e || !lr || pthread_mutex_trylock(&e->mu) != 0) return 0;
    uint32_t n = 0;
    if (e->has_src) {
        pthread_mutex_lock(&e->tmu);
        double t = position(e);
        int mode = e->listen_mode, bypass = e->bypass;
        pthread_mutex_unlock(&e->tmu);
        size_t end;
        double match;
        const float *gr;
        const SmAudio *a = selected(e, mode, bypass, t, &end, &match, &gr);
        size_t start = end > max_pairs ? end - max_pairs : 0;
        for (size_t i = start; i < end; i++, n++) {
            lr[2 * n] = fminf(fmaxf(a->pcm[2 * i], -1.f), 1.f);
            lr[2 * n + 1] = fminf(fmaxf(a->pcm[2 * i + 1], -1.f), 1.f);
        }
    }
    pthread_mutex_unlock(&e->mu);
    return n;
}

/* The stand-in holds no verifier: every key and every revocation list is refused. */
EXPORT char *sm_verify_license_v1(const char *key, const uint8_t *spki, uint32_t spki_len, int64_t build_utc,
                                  const char *extra_revoked_csv)
{
    (void)key; (void)spki; (void)spki_len; (void)build_utc; (void)extra_revoked_csv;
    cJSON *d = cJSON_CreateObject();
    cJSON_AddStringToObject(d, "status", "InvalidSignature");
    cJSON_AddNullToObject(d, "payload");
    cJSON_AddStringToObject(d, "error_detail", "The DSP stand-in cannot verify licence keys.");
    return envelope(d, NULL);
}

EXPORT char *sm_verify_revocation_list_v1(const char *raw, const uint8_t *spki, uint32_t spki_len, int64_t now_utc,
                                          int64_t min_version_ms)
{
    (void)raw; (void)spki; (void)spki_len; (void)now_utc; (void)min_version_ms;
    return envelope(NULL, "The DSP stand-in cannot verify revocation lists.");
}
