/*
 * Stand-in for the product's native DSP core: params parsing, the EQ curve and the render path
 * (input trim, high-pass, EQ bands by filter type and channel mode, stem rebalance by a simple
 * band split, stereo width, libsamplerate conversion, gain to the target loudness, a lookahead
 * limiter to the ceiling, fades, post-gap silence, TPDF dither, WAV/FLAC through libsndfile).
 * Multiband, compressor, saturation, pre-clipper and codec simulation pass through unrendered.
 */
#include "sm.h"
#include <complex.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sndfile.h>
#include <samplerate.h>

enum { LOW_SHELF, BELL, HIGH_SHELF, HIGH_PASS, LOW_PASS, TILT_SHELF, NOTCH };
enum { STEREO, MID, SIDE, LEFT, RIGHT };
static const char *const FILTERS[] = {"LowShelf", "Bell", "HighShelf", "HighPass", "LowPass", "TiltShelf", "Notch", NULL};
static const char *const MODES[] = {"Stereo", "Mid", "Side", "Left", "Right", NULL};
static const char *const SLOPES[] = {"Db12", "Db24", "Db36", "Db48", NULL};
static const char *const DEPTHS[] = {"Pcm16", "Pcm24", "Float32", NULL};
static const char *const DITHERS[] = {"None", "Tpdf", "TpdfNoiseShaped", NULL};
static const char *const FORMATS[] = {"Wav", "Flac", NULL};

typedef struct { double b0, b1, b2, a1, a2; } Bq;

int sm_enum(const cJSON *item, const char *const *names, int def)
{
    int n = 0;
    while (names[n]) n++;
    if (cJSON_IsNumber(item)) return item->valueint >= 0 && item->valueint < n ? item->valueint : def;
    for (int i = 0; cJSON_IsString(item) && i < n; i++)
        if (!strcasecmp(item->valuestring, names[i])) return i;
    return def;
}

static double num(const cJSON *j, const char *k, double def)
{
    const cJSON *v = cJSON_GetObjectItem(j, k);
    return cJSON_IsNumber(v) ? v->valuedouble : def;
}

static int flag(const cJSON *j, const char *k, int def)
{
    const cJSON *v = cJSON_GetObjectItem(j, k);
    return cJSON_IsBool(v) ? cJSON_IsTrue(v) : def;
}

/* Missing keys take MasteringParams' defaults. */
void sm_params_parse(const cJSON *j, SmParams *p)
{
    const cJSON *stem = cJSON_GetObjectItem(j, "stem_rebalance"), *bands = cJSON_GetObjectItem(j, "eq_bands"), *b;
    memset(p, 0, sizeof *p);
    p->input_trim = num(j, "input_trim_db", 0.0);
    p->hpf_enabled = flag(j, "hpf_enabled", 1);
    p->hpf_freq = num(j, "hpf_freq_hz", 26.0);
    p->hpf_slope = sm_enum(cJSON_GetObjectItem(j, "hpf_slope"), SLOPES, 1);
    p->eq_enabled = flag(j, "eq_enabled", 1);
    cJSON_ArrayForEach(b, (cJSON_IsArray(bands) ? bands : NULL)) {
        if (p->nbands == SM_MAX_BANDS) break;
        SmBand *d = &p->bands[p->nbands++];
        d->enabled = flag(b, "enabled", 1);
        d->type = sm_enum(cJSON_GetObjectItem(b, "filter_type"), FILTERS, BELL);
        d->mode = sm_enum(cJSON_GetObjectItem(b, "channel_mode"), MODES, STEREO);
        d->slope = sm_enum(cJSON_GetObjectItem(b, "slope"), SLOPES, 0);
        d->freq = num(b, "freq_hz", 1000.0);
        d->gain = num(b, "gain_db", 0.0);
        d->q = num(b, "q", 1.0);
    }
    p->stem_enabled = flag(stem, "enabled", 0);
    static const char *const stems[] = {"vocals", "drums", "bass", "other"};
    int solo = 0;
    for (int i = 0; i < 4; i++) {
        char k[16];
        snprintf(k, sizeof k, "%s_solo", stems[i]);
        solo |= flag(stem, k, 0) << i;
    }
    for (int i = 0; i < 4; i++) { /* a muted stem, or any stem but the soloed ones, is silenced */
        char k[16], m[16];
        snprintf(k, sizeof k, "%s_db", stems[i]);
        snprintf(m, sizeof m, "%s_mute", stems[i]);
        p->stem[i] = flag(stem, m, 0) || (solo && !(solo >> i & 1)) ? 0.0 : pow(10.0, num(stem, k, 0.0) / 20.0);
    }
    p->stereo_enabled = flag(j, "stereo_enabled", 1);
    p->width = num(j, "stereo_width", 1.0);
    p->limiter_enabled = flag(j, "limiter_enabled", 1);
    p->ceiling = num(j, "limiter_ceiling_dbtp", -1.0);
    const cJSON *t = cJSON_GetObjectItem(j, "limiter_target_lufs");
    p->has_target = t ? cJSON_IsNumber(t) : 1;
    p->target = cJSON_IsNumber(t) ? t->valuedouble : -14.0;
    p->drive = num(j, "limiter_drive_db", 0.0);
    p->release_ms = num(j, "limiter_release_ms", 80.0);
    p->lookahead_ms = num(j, "limiter_lookahead_ms", 3.0);
    t = cJSON_GetObjectItem(j, "target_sample_rate");
    p->target_sr = t ? (cJSON_IsNumber(t) ? t->valueint : 0) : 44100;
    p->bit_depth = sm_enum(cJSON_GetObjectItem(j, "export_bit_depth"), DEPTHS, 1);
    p->dither = sm_enum(cJSON_GetObjectItem(j, "dither_mode"), DITHERS, 1);
    p->format = sm_enum(cJSON_GetObjectItem(j, "export_format"), FORMATS, 0);
    p->fade_in_ms = num(j, "fade_in_ms", 0.0);
    p->fade_out_ms = num(j, "fade_out_ms", 0.0);
    p->gap_ms = num(j, "post_gap_silence_ms", 0.0);
}

/* RBJ cookbook biquads. */
static Bq biquad(int type, double sr, double f, double gain, double q)
{
    f = fmin(fmax(f, 10.0), 0.49 * sr);
    q = fmax(q, 0.1);
    double w = 2.0 * M_PI * f / sr, c = cos(w), al = sin(w) / (2.0 * q), A = pow(10.0, gain / 40.0), sa = 2.0 * sqrt(A) * al;
    double b0, b1, b2, a0, a1, a2;
    switch (type) {
    case LOW_SHELF:
        b0 = A * ((A + 1) - (A - 1) * c + sa); b1 = 2 * A * ((A - 1) - (A + 1) * c); b2 = A * ((A + 1) - (A - 1) * c - sa);
        a0 = (A + 1) + (A - 1) * c + sa; a1 = -2 * ((A - 1) + (A + 1) * c); a2 = (A + 1) + (A - 1) * c - sa;
        break;
    case HIGH_SHELF:
        b0 = A * ((A + 1) + (A - 1) * c + sa); b1 = -2 * A * ((A - 1) + (A + 1) * c); b2 = A * ((A + 1) + (A - 1) * c - sa);
        a0 = (A + 1) - (A - 1) * c + sa; a1 = 2 * ((A - 1) - (A + 1) * c); a2 = (A + 1) - (A - 1) * c - sa;
        break;
    case HIGH_PASS: b0 = (1 + c) / 2; b1 = -(1 + c); b2 = b0; a0 = 1 + al; a1 = -2 * c; a2 = 1 - al; break;
    case LOW_PASS: b0 = (1 - c) / 2; b1 = 1 - c; b2 = b0; a0 = 1 + al; a1 = -2 * c; a2 = 1 - al; break;
    case NOTCH: b0 = 1; b1 = -2 * c; b2 = 1; a0 = 1 + al; a1 = -2 * c; a2 = 1 - al; break;
    default: /* bell */
        b0 = 1 + al * A; b1 = -2 * c; b2 = 1 - al * A; a0 = 1 + al / A; a1 = -2 * c; a2 = 1 - al / A;
    }
    return (Bq){b0 / a0, b1 / a0, b2 / a0, a1 / a0, a2 / a0};
}

/* Butterworth cascade of 2 * stages poles. */
static int pass_filters(int type, double sr, double f, int stages, Bq *out)
{
    for (int k = 0; k < stages; k++)
        out[k] = biquad(type, sr, f, 0.0, 1.0 / (2.0 * sin(M_PI * (2 * k + 1) / (4.0 * stages))));
    return stages;
}

static int band_filters(const SmBand *b, double sr, Bq *out)
{
    if (b->type == TILT_SHELF) {
        out[0] = biquad(LOW_SHELF, sr, b->freq, -b->gain / 2, b->q);
        out[1] = biquad(HIGH_SHELF, sr, b->freq, b->gain / 2, b->q);
        return 2;
    }
    if ((b->type == HIGH_PASS || b->type == LOW_PASS) && b->slope > 0) return pass_filters(b->type, sr, b->freq, b->slope + 1, out);
    out[0] = biquad(b->type, sr, b->freq, b->gain, b->q);
    return 1;
}

static double bq_db(const Bq *f, int n, double sr, double hz)
{
    double complex z = cexp(-I * 2.0 * M_PI * hz / sr), h = 1.0;
    for (int i = 0; i < n; i++)
        h *= (f[i].b0 + f[i].b1 * z + f[i].b2 * z * z) / (1.0 + f[i].a1 * z + f[i].a2 * z * z);
    return 20.0 * log10(fmax(cabs(h), 1e-6));
}

cJSON *sm_eq_curve_json(const SmParams *p, double sr, int points)
{
    cJSON *o = cJSON_CreateObject(), *a[4];
    const char *keys[4] = {"freqs_hz", "stereo_db", "mid_db", "side_db"};
    if (sr < 8000) sr = 48000;
    points = points < 2 ? 2 : points > 4096 ? 4096 : points;
    for (int k = 0; k < 4; k++) cJSON_AddItemToObject(o, keys[k], a[k] = cJSON_CreateArray());
    for (int i = 0; i < points; i++) {
        double hz = 20.0 * pow(1000.0, (double)i / (points - 1)), db[3] = {0, 0, 0};
        for (int b = 0; p->eq_enabled && b < p->nbands; b++) {
            Bq f[4];
            int n = band_filters(&p->bands[b], sr, f);
            if (p->bands[b].enabled && hz < sr / 2)
                db[p->bands[b].mode == MID ? 1 : p->bands[b].mode == SIDE ? 2 : 0] += bq_db(f, n, sr, hz);
        }
        cJSON_AddItemToArray(a[0], cJSON_CreateNumber(round(hz * 100) / 100));
        for (int k = 0; k < 3; k++) cJSON_AddItemToArray(a[k + 1], cJSON_CreateNumber(round(db[k] * 1000) / 1000));
    }
    return o;
}

static inline double step(const Bq *f, double *z, double x)
{
    double y = f->b0 * x + z[0];
    z[0] = f->b1 * x - f->a1 * y + z[1];
    z[1] = f->b2 * x - f->a2 * y;
    return y;
}

/* Filters channel ch (0 = left or mid, 1 = right or side) of an interleaved stereo buffer. */
static void filter_channel(float *x, size_t n, int ch, const Bq *f, int nf)
{
    for (int k = 0; k < nf; k++) {
        double z[2] = {0, 0};
        for (size_t i = 0; i < n; i++) x[2 * i + ch] = (float)step(&f[k], z, x[2 * i + ch]);
    }
}

static void ms(float *x, size_t n, double k) /* k = 0.5 to encode M/S, 1 to decode */
{
    for (size_t i = 0; i < n; i++) {
        double l = x[2 * i], r = x[2 * i + 1];
        x[2 * i] = (float)(k * (l + r));
        x[2 * i + 1] = (float)(k * (l - r));
    }
}

/* Zero-phase (forward and backward) filtering of every stride-th sample, so that x - filtered(x)
 * is the complementary band. */
static void zero_phase(float *x, size_t n, int stride, const Bq *f, int nf)
{
    for (int k = 0; k < nf; k++) {
        double z[2] = {0, 0}, w[2] = {0, 0};
        for (size_t i = 0; i < n; i++) x[i * stride] = (float)step(&f[k], z, x[i * stride]);
        for (size_t i = n; i-- > 0;) x[i * stride] = (float)step(&f[k], w, x[i * stride]);
    }
}

/* Simple band split: bass below 150 Hz, vocals as the 300 Hz-3.4 kHz mid band of the rest, drums
 * as what remains above 4 kHz, other = the remainder; each band takes its stem gain. */
static void stem_rebalance(float *x, size_t n, double sr, const SmParams *p)
{
    Bq lp = biquad(LOW_PASS, sr, 150, 0, M_SQRT1_2), voc[2] = {biquad(HIGH_PASS, sr, 300, 0, M_SQRT1_2), biquad(LOW_PASS, sr, 3400, 0, M_SQRT1_2)};
    Bq hp = biquad(HIGH_PASS, sr, 4000, 0, M_SQRT1_2);
    float *b = malloc(n * 2 * sizeof(float)), *v = malloc(n * sizeof(float));
    memcpy(b, x, n * 2 * sizeof(float));
    zero_phase(b, n, 2, &lp, 1);
    zero_phase(b + 1, n, 2, &lp, 1);
    for (size_t i = 0; i < n; i++) {
        x[2 * i] -= b[2 * i];
        x[2 * i + 1] -= b[2 * i + 1];
        v[i] = 0.5f * (x[2 * i] + x[2 * i + 1]);
    }
    zero_phase(v, n, 1, voc, 2);
    for (size_t i = 0; i < 2 * n; i++) {
        x[i] -= v[i / 2];
        b[i] = (float)(p->stem[2] * b[i] + p->stem[0] * v[i / 2]);
    }
    for (int ch = 0; ch < 2; ch++) {
        for (size_t i = 0; i < n; i++) v[i] = x[2 * i + ch];
        zero_phase(v, n, 1, &hp, 1);
        for (size_t i = 0; i < n; i++)
            x[2 * i + ch] = (float)(p->stem[3] * (x[2 * i + ch] - v[i]) + p->stem[1] * v[i] + b[2 * i + ch]);
    }
    free(b);
    free(v);
}

/* Lookahead peak limiter: gain never exceeds thr / peak at any sample; release is exponential. */
static void limit(float *y, size_t n, int sr, double thr_db, const SmParams *p, float **gr_out)
{
    if (n == 0) return;
    size_t L = (size_t)fmax(1.0, fmin(p->lookahead_ms, 20.0) * sr / 1000.0), head = 0, tail = 0;
    double c = pow(10.0, thr_db / 20.0), k = 1.0 - exp(-1000.0 / (fmax(p->release_ms, 1.0) * sr));
    float *gt = malloc(n * sizeof(float)), *m = malloc(n * sizeof(float));
    size_t *dq = malloc((n + L) * sizeof(size_t));
    for (size_t i = 0; i < n; i++) {
        double pk = 0; /* sample peak and the half-sample point between i and i+1 */
        for (int ch = 0; ch < 2; ch++) {
            double a = y[2 * (i ? i - 1 : i) + ch], b = y[2 * i + ch], c2 = y[2 * (i + 1 < n ? i + 1 : i) + ch];
            double d = y[2 * (i + 2 < n ? i + 2 : i) + ch];
            pk = fmax(pk, fmax(fabs(b), fabs((9.0 * (b + c2) - a - d) / 16.0)));
        }
        gt[i] = pk > c ? (float)(c / pk) : 1.0f;
    }
    for (size_t j = 0; j < n + L - 1; j++) { /* m[i] = min(gt[i .. i+L-1]) */
        float v = j < n ? gt[j] : 1.0f;
        while (tail > head && (dq[tail - 1] < n ? gt[dq[tail - 1]] : 1.0f) >= v) tail--;
        dq[tail++] = j;
        if (j + 1 >= L) {
            size_t i = j + 1 - L;
            while (dq[head] < i) head++;
            m[i] = dq[head] < n ? gt[dq[head]] : 1.0f;
        }
    }
    double sum = (double)L * m[0], g = 1.0;
    size_t nb = n / 512 + 1;
    float *gr = gr_out ? calloc(nb, sizeof(float)) : NULL;
    for (size_t i = 0; i < n; i++) {
        sum += m[i] - m[i >= L ? i - L : 0];
        g = fmin(sum / L, g + (1.0 - g) * k);
        y[2 * i] = (float)(y[2 * i] * g);
        y[2 * i + 1] = (float)(y[2 * i + 1] * g);
        if (gr) gr[i / 512] = fminf(gr[i / 512], (float)(20.0 * log10(g)));
    }
    if (gr_out) { free(*gr_out); *gr_out = gr; }
    free(gt); free(m); free(dq);
}

int sm_render(const SmAudio *in, const SmParams *p, int for_export, SmAudio *out,
              double *applied_drive, double *safety_trim, float **gr_blocks)
{
    size_t n = in->frames;
    int sr = in->sample_rate;
    float *x = malloc(n * 2 * sizeof(float));
    double trim = pow(10.0, p->input_trim / 20.0);
    for (size_t i = 0; i < 2 * n; i++) x[i] = (float)(in->pcm[i] * trim);
    Bq f[4];
    if (p->hpf_enabled) {
        int nf = pass_filters(HIGH_PASS, sr, p->hpf_freq, p->hpf_slope + 1, f);
        filter_channel(x, n, 0, f, nf);
        filter_channel(x, n, 1, f, nf);
    }
    for (int b = 0; p->eq_enabled && b < p->nbands; b++) {
        const SmBand *d = &p->bands[b];
        if (!d->enabled || (d->gain == 0.0 && d->type != HIGH_PASS && d->type != LOW_PASS && d->type != NOTCH)) continue;
        int nf = band_filters(d, sr, f);
        if (d->mode == MID || d->mode == SIDE) ms(x, n, 0.5);
        if (d->mode != RIGHT && d->mode != SIDE) filter_channel(x, n, 0, f, nf);
        if (d->mode == STEREO || d->mode == RIGHT || d->mode == SIDE) filter_channel(x, n, 1, f, nf);
        if (d->mode == MID || d->mode == SIDE) ms(x, n, 1.0);
    }
    if (p->stem_enabled) stem_rebalance(x, n, sr, p);
    if (p->stereo_enabled && p->width != 1.0) {
        ms(x, n, 0.5);
        for (size_t i = 0; i < n; i++) x[2 * i + 1] = (float)(x[2 * i + 1] * fmax(p->width, 0.0));
        ms(x, n, 1.0);
    }
    if (for_export && p->target_sr > 0 && p->target_sr != sr) {
        SRC_DATA d = {0};
        d.src_ratio = (double)p->target_sr / sr;
        d.data_in = x;
        d.input_frames = (long)n;
        d.output_frames = (long)(n * d.src_ratio) + 64;
        d.data_out = malloc((size_t)d.output_frames * 2 * sizeof(float));
        d.end_of_input = 1;
        src_simple(&d, SRC_SINC_MEDIUM_QUALITY, 2);
        free(x);
        x = d.data_out;
        n = (size_t)d.output_frames_gen;
        sr = p->target_sr;
    }

    size_t fi = (size_t)(fmax(p->fade_in_ms, 0) * sr / 1000), fo = (size_t)(fmax(p->fade_out_ms, 0) * sr / 1000);
    for (size_t i = 0; i < n; i++) {
        double g = (i < fi ? (double)i / fi : 1.0) * (n - i <= fo ? (double)(n - 1 - i) / fo : 1.0);
        x[2 * i] = (float)(x[2 * i] * g);
        x[2 * i + 1] = (float)(x[2 * i + 1] * g);
    }

    /* Gain to the target loudness (or the drive), limiter to the ceiling; re-measured until both
     * hold or the loudness stops moving. */
    double lu0 = p->has_target ? sm_integrated(x, n, sr, NULL) : 0.0; /* -70: nothing measurable to aim */
    double gain = p->has_target ? (lu0 > -70.0 ? p->target - lu0 : 0.0) : p->drive, thr = p->ceiling - 0.1, tp = 0, prev = -999, prev_gain = 0;
    float *y = malloc(n * 2 * sizeof(float));
    for (int it = 0;; it++) {
        gain = fmin(fmax(gain, -48.0), 48.0);
        double g = pow(10.0, gain / 20.0);
        for (size_t i = 0; i < 2 * n; i++) y[i] = (float)(x[i] * g);
        if (p->limiter_enabled) limit(y, n, sr, thr, p, gr_blocks);
        double lu = sm_integrated(y, n, sr, NULL);
        if (it < 6 && p->has_target && lu > -70.0 && fabs(p->target - lu) > 0.1 && fabs(lu - prev) >= 0.05) {
            /* secant step: under limiting, loudness rises by less than the added gain */
            double slope = prev > -999 && gain != prev_gain ? fmin(fmax((lu - prev) / (gain - prev_gain), 0.25), 1.0) : 1.0;
            prev = lu;
            prev_gain = gain;
            gain += (p->target - lu) / slope;
            continue;
        }
        if (!p->limiter_enabled) break;
        sm_integrated(y, n, sr, &tp);
        if (tp <= p->ceiling - 0.05 || it >= 7) break;
        thr -= tp - p->ceiling + 0.1;
        prev = -999;
    }
    free(x);
    *applied_drive = gain;
    *safety_trim = p->limiter_enabled && tp > p->ceiling - 0.05 ? p->ceiling - 0.1 - tp : 0.0;
    double st = pow(10.0, *safety_trim / 20.0);
    size_t gap = for_export ? (size_t)(fmax(p->gap_ms, 0) * sr / 1000) : 0;
    for (size_t i = 0; st != 1.0 && i < 2 * n; i++) y[i] = (float)(y[i] * st);
    y = realloc(y, (n + gap) * 2 * sizeof(float));
    memset(y + 2 * n, 0, gap * 2 * sizeof(float));
    memset(out, 0, sizeof *out);
    out->pcm = y;
    out->frames = n + gap;
    out->sample_rate = sr;
    out->channels = 2;
    out->bit_depth = 32;
    strcpy(out->format, "RENDER");
    return 0;
}

int sm_write_audio(const SmAudio *a, const SmParams *p, const cJSON *params, const char *path, char *err, size_t errlen)
{
    static const int subtype[] = {SF_FORMAT_PCM_16, SF_FORMAT_PCM_24, SF_FORMAT_FLOAT};
    int flt = p->bit_depth == 2 && p->format == 0, bits = p->bit_depth == 0 ? 16 : 24;
    SF_INFO info = {0};
    info.samplerate = a->sample_rate;
    info.channels = 2;
    info.format = (p->format == 1 ? SF_FORMAT_FLAC : SF_FORMAT_WAV) | (flt ? SF_FORMAT_FLOAT : subtype[bits == 24]);
    SNDFILE *f = sf_open(path, SFM_WRITE, &info);
    if (!f) {
        snprintf(err, errlen, "Cannot write '%s': %s", path, sf_strerror(NULL));
        return -1;
    }
    const cJSON *md = cJSON_GetObjectItem(params, "metadata");
    const char *mk[] = {"title", "artist", "album", "comment", "year", "track_number"};
    const int st[] = {SF_STR_TITLE, SF_STR_ARTIST, SF_STR_ALBUM, SF_STR_COMMENT, SF_STR_DATE, SF_STR_TRACKNUMBER};
    for (int i = 0; i < 6; i++) {
        const cJSON *v = cJSON_GetObjectItem(md, mk[i]);
        char buf[32];
        if (cJSON_IsNumber(v)) snprintf(buf, sizeof buf, "%d", v->valueint);
        const char *s = cJSON_IsString(v) ? v->valuestring : cJSON_IsNumber(v) ? buf : NULL;
        if (s && *s) sf_set_string(f, st[i], s);
    }
    sf_count_t w;
    if (flt) {
        w = sf_writef_float(f, a->pcm, (sf_count_t)a->frames);
    } else {
        /* Quantize to the bit depth with TPDF dither (optionally first-order noise shaped). */
        double scale = ldexp(1.0, bits - 1), e[2] = {0, 0};
        uint32_t rng = 0x9e3779b9u;
        int *q = malloc(a->frames * 2 * sizeof(int));
        for (size_t i = 0; i < a->frames * 2; i++) {
            double v = a->pcm[i] * scale - (p->dither == 2 ? e[i & 1] : 0.0), d = 0.0;
            if (p->dither) {
                rng ^= rng << 13; rng ^= rng >> 17; rng ^= rng << 5;
                d = (rng & 0xffff) / 65536.0 - (rng >> 16) / 65536.0;
            }
            double r = fmin(fmax(round(v + d), -scale), scale - 1);
            e[i & 1] = r - v;
            q[i] = (int)r * (1 << (32 - bits));
        }
        w = sf_writef_int(f, q, (sf_count_t)a->frames);
        free(q);
    }
    sf_close(f);
    if (w != (sf_count_t)a->frames) {
        snprintf(err, errlen, "Cannot write '%s': short write.", path);
        return -1;
    }
    return 0;
}
