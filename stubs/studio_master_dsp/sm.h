/*
 * Stand-in for the product's native DSP core (studio_master_dsp), which this repository does not
 * hold. Shared declarations of the plain C stand-in: decoded audio, analysis, params, rendering.
 * Audio is kept as interleaved stereo float; files go through libsndfile, loudness and true peak
 * through libebur128, sample-rate conversion through libsamplerate, JSON through cJSON.
 */
#ifndef SM_H
#define SM_H

#include <stddef.h>
#include <stdint.h>
#include <pthread.h>
#include <cjson/cJSON.h>

#define SM_SPEC_POINTS 64
#define SM_WAVE_POINTS 1024
#define SM_MAX_BANDS 32

typedef struct {
    float *pcm;          /* interleaved stereo */
    size_t frames;
    int sample_rate, channels, bit_depth; /* bit_depth 0 = lossy */
    char format[16];
    char *path;
} SmAudio;

typedef struct {
    double integrated, st_max, m_max, sample_peak, true_peak, rms, corr, lra, crest, dc_l, dc_r;
    double chorus_start, chorus_end, chorus_lufs;
    uint64_t clipped;
    float spec[SM_SPEC_POINTS];
    float wave[SM_WAVE_POINTS][2];
} SmAnalysis;

typedef struct {
    int enabled, type, mode, slope;
    double freq, gain, q;
} SmBand;

typedef struct {
    double input_trim, hpf_freq, width, stem[4]; /* linear stem gains: vocals, drums, bass, other */
    double ceiling, target, drive, release_ms, lookahead_ms, fade_in_ms, fade_out_ms, gap_ms;
    int hpf_enabled, hpf_slope, eq_enabled, nbands, stereo_enabled, stem_enabled;
    int limiter_enabled, has_target, target_sr, bit_depth, dither, format;
    SmBand bands[SM_MAX_BANDS];
} SmParams;

typedef struct {
    pthread_mutex_t mu;      /* audio, analyses, renders */
    pthread_mutex_t pmu;     /* last_params and params_sr only, never held long (taken after mu) */
    pthread_mutex_t tmu;     /* transport state only, never held long */
    SmAudio src, ref, master;  /* master = last preview render at the source rate */
    SmAnalysis src_an, ref_an, master_an;
    int has_src, has_ref, has_master;
    float *master_gr;        /* limiter gain reduction (dB) per 512-frame block of master */
    cJSON *last_params;
    int params_sr;
    /* transport (tmu) */
    int playing, bypass, matched, listen_mode, loop_on;
    double pos, t0, loop_start, loop_end, src_dur, ref_dur;
} SmEngine;

/* sm_analysis.c */
int sm_read_audio(const char *path, SmAudio *out, char *err, size_t errlen);
void sm_audio_free(SmAudio *a);
void sm_analyze(const SmAudio *a, SmAnalysis *an);
double sm_integrated(const float *pcm, size_t frames, int sr, double *true_peak_db);
cJSON *sm_report_json(const SmAudio *a, const SmAnalysis *an);
double sm_spec_freq(int i);
double sm_db(double lin, double floor_db);

/* sm_render.c */
void sm_params_parse(const cJSON *j, SmParams *p);
int sm_enum(const cJSON *item, const char *const *names, int def);
cJSON *sm_eq_curve_json(const SmParams *p, double sr, int points);
int sm_render(const SmAudio *in, const SmParams *p, int for_export, SmAudio *out,
              double *applied_drive, double *safety_trim, float **gr_blocks);
int sm_write_audio(const SmAudio *a, const SmParams *p, const cJSON *params, const char *path,
                   char *err, size_t errlen);

/* sm_engine.c */
cJSON *sm_last_params(SmEngine *e);

/* sm_suggest.c */
cJSON *sm_auto_master_json(SmEngine *e, const char *preset, const char *genre, const char *character,
                           double intensity);
cJSON *sm_match_reference_json(SmEngine *e, double amount);
cJSON *sm_ai_mix_json(SmEngine *e);

#endif
