/*
 * Stand-in for the product's native DSP core: decoding (libsndfile) and the AnalysisReport
 * (libebur128 loudness, LRA and true peak; own FFT spectrum on a fixed log grid, waveform
 * min/max pairs, loudest 20 s window as the chorus, source info and warnings).
 */
#include "sm.h"
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sndfile.h>
#include <ebur128.h>

#define FFT_N 8192

double sm_db(double lin, double floor_db)
{
    double d = lin > 0 ? 20.0 * log10(lin) : floor_db;
    return (isfinite(d) && d > floor_db) ? d : floor_db;
}

static double lufs(double v) { return (isfinite(v) && v > -70.0) ? v : -70.0; }

double sm_spec_freq(int i) { return 20.0 * pow(1000.0, (double)i / (SM_SPEC_POINTS - 1)); }

int sm_read_audio(const char *path, SmAudio *out, char *err, size_t errlen)
{
    SF_INFO info = {0};
    SNDFILE *f = sf_open(path, SFM_READ, &info);
    if (!f) {
        snprintf(err, errlen, "Cannot read audio file '%s': %s", path, sf_strerror(NULL));
        return -1;
    }
    size_t cap = info.frames > 0 ? (size_t)info.frames : 65536, n = 0;
    float *raw = malloc(cap * info.channels * sizeof(float));
    sf_count_t got;
    while (raw && (got = sf_readf_float(f, raw + n * info.channels, (sf_count_t)(cap - n))) > 0) {
        n += (size_t)got;
        if (n == cap) {
            float *r = realloc(raw, (cap *= 2) * info.channels * sizeof(float));
            if (!r) { free(raw); raw = NULL; }
            raw = r;
        }
    }
    sf_close(f);
    if (!raw || n == 0) {
        free(raw);
        snprintf(err, errlen, "Audio file '%s' holds no readable samples.", path);
        return -1;
    }
    memset(out, 0, sizeof *out);
    out->pcm = malloc(n * 2 * sizeof(float));
    for (size_t i = 0; i < n; i++) {
        out->pcm[2 * i] = raw[i * info.channels];
        out->pcm[2 * i + 1] = raw[i * info.channels + (info.channels > 1)];
    }
    free(raw);
    out->frames = n;
    out->sample_rate = info.samplerate;
    out->channels = info.channels;
    switch (info.format & SF_FORMAT_SUBMASK) {
    case SF_FORMAT_PCM_S8: case SF_FORMAT_PCM_U8: out->bit_depth = 8; break;
    case SF_FORMAT_PCM_16: case SF_FORMAT_ALAC_16: out->bit_depth = 16; break;
    case SF_FORMAT_PCM_24: case SF_FORMAT_ALAC_24: out->bit_depth = 24; break;
    case SF_FORMAT_PCM_32: case SF_FORMAT_FLOAT: case SF_FORMAT_ALAC_32: out->bit_depth = 32; break;
    case SF_FORMAT_DOUBLE: out->bit_depth = 64; break;
    default: out->bit_depth = 0; /* Vorbis, Opus, MPEG layers */
    }
    switch (info.format & SF_FORMAT_TYPEMASK) {
    case SF_FORMAT_WAV: case SF_FORMAT_WAVEX: case SF_FORMAT_RF64: strcpy(out->format, "WAV"); break;
    case SF_FORMAT_AIFF: strcpy(out->format, "AIFF"); break;
    case SF_FORMAT_FLAC: strcpy(out->format, "FLAC"); break;
    case SF_FORMAT_OGG: strcpy(out->format, "OGG"); break;
    case SF_FORMAT_MPEG: strcpy(out->format, "MP3"); break;
    default: strcpy(out->format, "OTHER");
    }
    out->path = strdup(path);
    return 0;
}

void sm_audio_free(SmAudio *a)
{
    free(a->pcm);
    free(a->path);
    memset(a, 0, sizeof *a);
}

double sm_integrated(const float *pcm, size_t frames, int sr, double *true_peak_db)
{
    ebur128_state *st = ebur128_init(2, (unsigned long)sr, true_peak_db ? EBUR128_MODE_I | EBUR128_MODE_TRUE_PEAK : EBUR128_MODE_I);
    double v = -70.0, tl = 0, tr = 0;
    ebur128_add_frames_float(st, pcm, frames);
    ebur128_loudness_global(st, &v);
    if (true_peak_db) {
        ebur128_true_peak(st, 0, &tl);
        ebur128_true_peak(st, 1, &tr);
        *true_peak_db = sm_db(fmax(tl, tr), -120.0);
    }
    ebur128_destroy(&st);
    return lufs(v);
}

static void fft(double *re, double *im, int n)
{
    for (int i = 1, j = 0; i < n; i++) {
        int bit = n >> 1;
        for (; j & bit; bit >>= 1) j ^= bit;
        j ^= bit;
        if (i < j) {
            double t = re[i]; re[i] = re[j]; re[j] = t;
            t = im[i]; im[i] = im[j]; im[j] = t;
        }
    }
    for (int len = 2; len <= n; len <<= 1) {
        double a = -2.0 * M_PI / len;
        for (int i = 0; i < n; i += len)
            for (int k = 0; k < len / 2; k++) {
                double wr = cos(a * k), wi = sin(a * k);
                double xr = re[i + k + len / 2] * wr - im[i + k + len / 2] * wi;
                double xi = re[i + k + len / 2] * wi + im[i + k + len / 2] * wr;
                re[i + k + len / 2] = re[i + k] - xr; im[i + k + len / 2] = im[i + k] - xi;
                re[i + k] += xr; im[i + k] += xi;
            }
    }
}

/* Band power on the log grid, scaled so that a sine of amplitude A reads 20*log10(A). */
static void spectrum(const SmAudio *a, float *spec)
{
    double *re = malloc(FFT_N * sizeof(double)), *im = malloc(FFT_N * sizeof(double));
    double pw[SM_SPEC_POINTS] = {0}, df = (double)a->sample_rate / FFT_N;
    int nfr = a->frames > FFT_N ? 48 : 1;
    for (int fr = 0; fr < nfr; fr++) {
        size_t start = nfr > 1 ? (a->frames - FFT_N) * fr / (nfr - 1) : 0;
        for (int i = 0; i < FFT_N; i++) {
            size_t k = start + i;
            double x = k < a->frames ? 0.5 * (a->pcm[2 * k] + a->pcm[2 * k + 1]) : 0.0;
            re[i] = x * (0.5 - 0.5 * cos(2.0 * M_PI * i / FFT_N));
            im[i] = 0.0;
        }
        fft(re, im, FFT_N);
        for (int b = 0; b < SM_SPEC_POINTS; b++) {
            double f = sm_spec_freq(b), half = pow(1000.0, 0.5 / (SM_SPEC_POINTS - 1));
            double lo = f / half, hi = f * half, sum = 0.0;
            int k0 = (int)ceil(lo / df), k1 = (int)ceil(hi / df);
            for (int k = k0; k < k1 && k < FFT_N / 2; k++) sum += re[k] * re[k] + im[k] * im[k];
            if (k1 <= k0) { /* band narrower than a bin: density of the nearest bin */
                int k = (int)lround(f / df);
                if (k < FFT_N / 2) sum = (re[k] * re[k] + im[k] * im[k]) * (hi - lo) / df;
            }
            pw[b] += sum / nfr;
        }
    }
    for (int b = 0; b < SM_SPEC_POINTS; b++)
        spec[b] = (float)sm_db(sqrt(pw[b] * 32.0 / (3.0 * FFT_N * (double)FFT_N)), -120.0);
    free(re);
    free(im);
}

void sm_analyze(const SmAudio *a, SmAnalysis *an)
{
    memset(an, 0, sizeof *an);
    size_t n = a->frames, blk = (size_t)a->sample_rate / 10, nblk = n / blk + 1, nm = 0;
    double *mom = calloc(nblk, sizeof(double));
    ebur128_state *st = ebur128_init(2, (unsigned long)a->sample_rate,
                                     EBUR128_MODE_I | EBUR128_MODE_LRA | EBUR128_MODE_TRUE_PEAK);
    an->st_max = an->m_max = -70.0;
    for (size_t i = 0; i < n; i += blk) {
        double m = -70.0, s = -70.0;
        ebur128_add_frames_float(st, a->pcm + 2 * i, i + blk < n ? blk : n - i);
        ebur128_loudness_momentary(st, &m);
        if (nm % 5 == 4 && ebur128_loudness_shortterm(st, &s) == EBUR128_SUCCESS) an->st_max = fmax(an->st_max, lufs(s));
        an->m_max = fmax(an->m_max, lufs(m));
        mom[nm++] = lufs(m);
    }
    double v = -70.0, tl = 0, tr = 0, lra = 0;
    ebur128_loudness_global(st, &v);
    ebur128_loudness_range(st, &lra);
    ebur128_true_peak(st, 0, &tl);
    ebur128_true_peak(st, 1, &tr);
    ebur128_destroy(&st);
    an->integrated = lufs(v);
    an->lra = isfinite(lra) ? lra : 0.0;
    an->true_peak = sm_db(fmax(tl, tr), -120.0);

    /* Loudest 20 s window over non-overlapping 400 ms momentary values (tracks of 30 s or more). */
    an->chorus_lufs = -70.0;
    size_t cnt = nm / 4, w = 50;
    if (cnt >= 75) {
        double sum = 0, best = -1;
        size_t best_k = 0;
        for (size_t k = 0; k < cnt; k++) {
            sum += pow(10.0, (mom[4 * k + 3] + 0.691) / 10.0);
            if (k >= w) sum -= pow(10.0, (mom[4 * (k - w) + 3] + 0.691) / 10.0);
            if (k + 1 >= w && sum > best) { best = sum; best_k = k + 1 - w; }
        }
        an->chorus_start = best_k * 0.4;
        an->chorus_end = an->chorus_start + w * 0.4;
        an->chorus_lufs = lufs(-0.691 + 10.0 * log10(best / w));
    }
    free(mom);

    double pk = 0, ss = 0, sl = 0, sr = 0, slr = 0, sll = 0, srr = 0;
    for (size_t i = 0; i < n; i++) {
        double l = a->pcm[2 * i], r = a->pcm[2 * i + 1];
        pk = fmax(pk, fmax(fabs(l), fabs(r)));
        an->clipped += (fabs(l) >= 0.9999) + (fabs(r) >= 0.9999);
        ss += l * l + r * r; sl += l; sr += r; slr += l * r; sll += l * l; srr += r * r;
    }
    an->sample_peak = sm_db(pk, -120.0);
    an->rms = sm_db(sqrt(ss / (2.0 * n)), -120.0);
    an->crest = pk > 0 ? an->sample_peak - an->rms : 0.0;
    an->dc_l = sl / n;
    an->dc_r = sr / n;
    an->corr = (sll > 0 && srr > 0) ? slr / sqrt(sll * srr) : 1.0;

    spectrum(a, an->spec);
    for (size_t i = 0; i < SM_WAVE_POINTS; i++) {
        size_t s0 = i * n / SM_WAVE_POINTS, s1 = (i + 1) * n / SM_WAVE_POINTS;
        float mn = 1e9f, mx = -1e9f;
        if (s1 <= s0) s1 = s0 + 1;
        for (size_t k = s0; k < s1 && k < n; k++) {
            mn = fminf(mn, fminf(a->pcm[2 * k], a->pcm[2 * k + 1]));
            mx = fmaxf(mx, fmaxf(a->pcm[2 * k], a->pcm[2 * k + 1]));
        }
        an->wave[i][0] = s0 < n ? fmaxf(-1.f, mn) : 0.f;
        an->wave[i][1] = s0 < n ? fminf(1.f, mx) : 0.f;
    }
}

static cJSON *arr(const float *v, int n, int stride, double scale)
{
    cJSON *a = cJSON_CreateArray();
    for (int i = 0; i < n; i++) cJSON_AddItemToArray(a, cJSON_CreateNumber(round(v[i * stride] * scale) / scale));
    return a;
}

cJSON *sm_report_json(const SmAudio *a, const SmAnalysis *an)
{
    cJSON *o = cJSON_CreateObject(), *si = cJSON_CreateObject(), *w = cJSON_CreateArray(), *warn = cJSON_CreateArray();
    float freqs[SM_SPEC_POINTS];
    for (int i = 0; i < SM_SPEC_POINTS; i++) freqs[i] = (float)sm_spec_freq(i);
    const char *k[] = {"integrated_lufs", "short_term_max_lufs", "momentary_max_lufs", "sample_peak_dbfs",
                       "true_peak_dbtp", "rms_dbfs", "stereo_correlation", "loudness_range_lu", "crest_factor_db",
                       "dc_offset_left", "dc_offset_right", "chorus_start_secs", "chorus_end_secs", "chorus_lufs"};
    double v[] = {an->integrated, an->st_max, an->m_max, an->sample_peak, an->true_peak, an->rms, an->corr,
                  an->lra, an->crest, an->dc_l, an->dc_r, an->chorus_start, an->chorus_end, an->chorus_lufs};
    for (int i = 0; i < 14; i++) cJSON_AddNumberToObject(o, k[i], round(v[i] * 1e6) / 1e6);
    cJSON_AddNumberToObject(o, "clipped_samples", (double)an->clipped);
    cJSON_AddItemToObject(o, "spectrum_freqs_hz", arr(freqs, SM_SPEC_POINTS, 1, 100.0));
    cJSON_AddItemToObject(o, "spectrum_db", arr(an->spec, SM_SPEC_POINTS, 1, 100.0));
    for (int i = 0; i < SM_WAVE_POINTS; i++) cJSON_AddItemToArray(w, arr(an->wave[i], 2, 1, 1e4));
    cJSON_AddItemToObject(o, "waveform_peaks", w);
    cJSON_AddNumberToObject(si, "sample_rate", a->sample_rate);
    cJSON_AddNumberToObject(si, "channels", a->channels);
    if (a->bit_depth) cJSON_AddNumberToObject(si, "bit_depth", a->bit_depth);
    else cJSON_AddNullToObject(si, "bit_depth");
    cJSON_AddNumberToObject(si, "duration_secs", (double)a->frames / a->sample_rate);
    cJSON_AddNumberToObject(si, "total_frames", (double)a->frames);
    cJSON_AddStringToObject(si, "format", a->format);
    cJSON_AddBoolToObject(si, "is_lossy", a->bit_depth == 0);
    cJSON_AddStringToObject(si, "file_path", a->path ? a->path : "");
    char buf[160];
    if (a->bit_depth == 0) {
        snprintf(buf, sizeof buf, "Lossy source (%s): mastering from a lossless file is recommended.", a->format);
        cJSON_AddItemToArray(warn, cJSON_CreateString(buf));
    }
    if (a->sample_rate < 44100) {
        snprintf(buf, sizeof buf, "Low source sample rate (%d Hz).", a->sample_rate);
        cJSON_AddItemToArray(warn, cJSON_CreateString(buf));
    }
    if (a->channels == 1) cJSON_AddItemToArray(warn, cJSON_CreateString("Mono source: both channels carry the same signal."));
    cJSON_AddItemToObject(si, "warnings", warn);
    cJSON_AddItemToObject(o, "source_info", si);
    return o;
}
