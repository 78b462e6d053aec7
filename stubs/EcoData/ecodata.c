/*
 * Stand-in for EcoData.dll, the instrument's native run-file library (P/Invoke in
 * 001_EcoModel/src/DataInterface.cs). The real library and its header are not available; this
 * one answers the zd_* calls the program makes from a plain-text run file of its own, so the
 * model can be run under Mono. Build: gcc -shared -fPIC -o libEcoData.so ecodata.c
 * (Mono resolves DllImport "EcoData.dll" to libEcoData.so beside the calling assembly).
 *
 * The structs below follow the layouts declared in Common/Lorroza/Structs/ (sequential, UTF-16
 * strings, bools as 4-byte ints, the SAFEARRAYs of the original as a count plus a fixed block).
 * Strings marked "buffer" are allocated by the caller with the length in the m_s*Len field and
 * filled in place.
 *
 * RUN FILE FORMAT (UTF-8 text; one record a line; fields separated by TAB; lines starting with
 * '#' and empty lines are ignored; a plate has 48 wells, 6 rows A-F by 8 columns 1-8, well index
 * = row * 8 + column, from 0):
 *
 *   ecod<TAB>1                                       first line, required
 *   session  app exp chem startMat name instrumentId clientVersion clientComputer
 *            app = enumApplicationOptions (0 absolute quant, 1 melt curves, 2 genotyping),
 *            exp = enumExperimentType (0 standard curve, 1 gene expression, 2 genotyping, 3 SNP,
 *            4 end point), chem = enumDetectionChemistry, startMat = an int
 *   run      startSeconds endSeconds                  seconds since 1970-01-01 UTC, 0 = none
 *   protocol templateName
 *   stage    type reps name                           type = enumStageType (1 PCR, 2 melt, 0 other)
 *   step     temperature holdSeconds ramp collectRamp collectHold     belongs to the last stage
 *   rox      0|1                                      ROX normalization of the amplicon list
 *   rq       0|1                                      singleplex relative quantity
 *   amplicon name reporter quencher color reference efficiency baselineStart baselineEnd
 *            threshold unit quantities
 *            reporter = enumReporter, quencher = enumQuencher, color = ARGB int, reference 0|1,
 *            efficiency a fraction (0.95), threshold a number or nan (unset), quantities comma-separated
 *            (may be empty); amplicon ids are the line order, from 0
 *   sample   name color reference                     sample ids are the line order, from 0
 *   marker   name bothName variant1 variant2 amplicon1 amplicon2 color
 *   control  name shortName color                     genotype control list, ids in line order
 *   call     well controlId                           genotype call record of a well
 *   well     index sample omit reference amplicons roles quantityIndexes
 *            sample = sample id or -1; amplicons, roles (enumAssayRole: 0 Unknown, 1 Standard,
 *            2 Negative, 3 Positive, 4 NTC) and quantityIndexes (-1 = none) are comma-separated,
 *            one per slot (at most 4), or empty; wells not listed are blank
 *   curve    well resultType reporter yValues xValues
 *            resultType = enumResultType (0 raw, 1 component fluorescence, 2 Rn, 3 delta Rn,
 *            4 melt curve, 5 component melt curve, 6 tabular, 7 raw melt, 8 fit point);
 *            reporter = enumReporter id given as the curve's first long value; yValues and
 *            xValues comma-separated (xValues: temperatures of a melt curve, may be empty). The
 *            curves of one well and type are its results 0, 1, ... in line order: one per slot,
 *            or one per reporter for component fluorescence, or one per channel for raw data.
 *
 * Calls that set values (session, experiment type, wells, amplicon list, ROX flag, appended
 * amplicons) change the open handle only; the file is never written (the program keeps its plate
 * layout in the study file and pushes it in again on open). Each zd_OpenFile reads the file into
 * a new handle. Return codes: -1 bad handle, -2 file not found, -3 not in this format, -4 index
 * out of range; SN_EXPORT_NO_ADDITIONAL_DATA (1) when a caller's string buffer is missing or too
 * small (the length fields then hold the lengths needed). zd_DoAnalysis computes nothing; the
 * SAFEARRAY parameters (zd_ExecuteTunnelCommand, zd_GetWellTableResult) get nothing back.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define WELLS 48
#define SLOTS 4
#define MAX_QUANTITIES 32
#define SN_EXPORT_NO_ADDITIONAL_DATA 1
#define ERR_HANDLE -1
#define ERR_NOFILE -2
#define ERR_FORMAT -3
#define ERR_INDEX -4

typedef uint16_t wchar16;

/* ---- marshalled structs (Common/Lorroza/Structs) ---- */

typedef struct { int32_t m_count; int32_t m_values[SLOTS]; } zd_SlotArray;
typedef struct { int32_t m_count; double m_values[MAX_QUANTITIES]; } zd_QuantityArray;
typedef struct { wchar16 m_clientVersionName[64]; wchar16 m_clientComputerName[64]; } zd_RunClientInfo;

typedef struct {
    wchar16 *m_name; int32_t m_sNameLen;
    int32_t m_appType, m_expType, m_detChem, m_startMat;
    wchar16 m_appTypeName[64], m_detChemName[64], m_startMatName[64], m_expTypeName[64];
    wchar16 m_InstrumentId[64];
    zd_RunClientInfo m_RunClientInfo;
} zd_Session;

typedef struct { int64_t m_RunStartTime, m_RunEndTime; } zd_RunInfo;

typedef struct {
    int32_t m_bOmitWell, m_bReferenceWell, m_SampleId;
    zd_SlotArray m_psaAmpliconId, m_psaAmpliconType, m_psaStdQuantityIndex;
} zd_Well;

typedef struct { int32_t m_nBaselineStart, m_nBaselineEnd; double m_dDeltaRnThreshold; } zd_AmpliconAnalysisSettings;
typedef struct { wchar16 m_bstrQuantityUnits[32]; zd_QuantityArray m_psaQuantityArray; } zd_StandardQuantityInfo;

typedef struct {
    wchar16 *m_name; int32_t m_sNameLen;
    int32_t m_idNumber, m_color, m_reporter, m_quencher, m_reference;
    double m_dUserDefinedPcrEfficiency;
    zd_StandardQuantityInfo m_StandardQuantityInfo;
    zd_AmpliconAnalysisSettings m_amplAnalysisSettings;
} zd_Amplicon;

typedef struct { int32_t m_numAmplicons, m_roxNormalization, m_NormalizationDye; } zd_AmpliconList;
typedef struct { wchar16 m_sSampleName[128]; int32_t m_SampleColor, m_bReferenceSample; } zd_Sample;

typedef struct {
    wchar16 *m_name; int32_t m_sNameLen;
    wchar16 *m_both_name; int32_t m_sBothNameLen;
    wchar16 *m_variant1_name; int32_t m_sV1NameLen;
    wchar16 *m_variant2_name; int32_t m_sV2NameLen;
    int32_t m_ampliconID1, m_ampliconID2, m_color;
} zd_Marker;

typedef struct { wchar16 m_bstrName[64]; wchar16 m_bstrShortName[16]; int32_t m_Color; } zd_GenotypeCall;
typedef struct { int32_t m_iGenotypeControlId; } zd_GenotypeCallRecord;
typedef struct { int32_t m_bSimplex; } zd_RqAnalysisSettings;
typedef struct { wchar16 *m_sourceTemplate; int32_t m_sLen, m_numStages; } zd_TCProtocol;
typedef struct { wchar16 *m_pName; int32_t m_sLen, m_numSteps, m_reps, stageType; } zd_TCStage;
typedef struct { double m_temperature, m_holdTime; int32_t m_ramp, m_collectRamp, m_collectHold; } zd_TCStep;

/* ---- what a handle holds ---- */

typedef struct {
    char *name, *unit; int reporter, quencher, color, reference;
    double efficiency; int baselineStart, baselineEnd; double threshold;
    int nq; double q[MAX_QUANTITIES];
} Amplicon;
typedef struct { char *name; int color, reference; } Sample;
typedef struct { char *name, *both, *v1, *v2; int a1, a2, color; } Marker;
typedef struct { char *name, *shortName; int color; } Control;
typedef struct { int well, control; } Call;
typedef struct { double temperature, hold; int ramp, collectRamp, collectHold; } Step;
typedef struct { char *name; int type, reps, nsteps; Step *steps; } Stage;
typedef struct { int sample, omit, reference; int ids[SLOTS], roles[SLOTS], qidx[SLOTS]; } Well;
typedef struct { int well, type, reporter, n; double *x, *y; } Curve;

typedef struct {
    int app, exp, chem, startMat;
    char *name, *instrument, *clientVersion, *clientComputer;
    char *appName, *chemName, *startMatName, *expName;
    int64_t start, end;
    char *template_;
    Stage *stages; int nstages;
    int rox, dye, simplex;
    Amplicon *amps; int namps;
    Sample *samples; int nsamples;
    Marker *markers; int nmarkers;
    Control *controls; int ncontrols;
    Call *calls; int ncalls;
    Well wells[WELLS];
    Curve *curves; int ncurves;
} Run;

static Run **runs;
static int nruns;

#define PUSH(arr, n) (arr = realloc(arr, sizeof(*(arr)) * ((n) + 1)), memset(&(arr)[n], 0, sizeof(*(arr))), &(arr)[(n)++])

/* ---- strings ---- */

static char *dupstr(const char *s) { char *d = malloc(strlen(s) + 1); strcpy(d, s); return d; }

/* UTF-8 to UTF-16 into dst of cap units (terminator included); returns the units needed without terminator. */
static int to16(const char *s, wchar16 *dst, int cap)
{
    int n = 0;
    const unsigned char *p = (const unsigned char *)(s ? s : "");
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 7) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 15) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 31) << 6; c |= *p++ & 0x3F; }
        if (c >= 0x10000) {
            c -= 0x10000;
            if (dst && n + 1 < cap - 1) { dst[n] = 0xD800 | (c >> 10); dst[n + 1] = 0xDC00 | (c & 0x3FF); }
            n += 2;
        } else {
            if (dst && n < cap - 1) dst[n] = (wchar16)c;
            n++;
        }
    }
    if (dst && cap > 0) dst[n < cap - 1 ? n : cap - 1] = 0;
    return n;
}

/* UTF-16 (null-terminated) to a new UTF-8 string. */
static char *from16(const wchar16 *s)
{
    size_t len = 0, i = 0;
    char *d, *q;
    if (!s) return dupstr("");
    while (s[len]) len++;
    d = q = malloc(len * 3 + 1);
    for (i = 0; i < len; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len) { c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00); }
        if (c < 0x80) *q++ = (char)c;
        else if (c < 0x800) { *q++ = 0xC0 | (c >> 6); *q++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *q++ = 0xE0 | (c >> 12); *q++ = 0x80 | ((c >> 6) & 0x3F); *q++ = 0x80 | (c & 0x3F); }
        else { *q++ = 0xF0 | (c >> 18); *q++ = 0x80 | ((c >> 12) & 0x3F); *q++ = 0x80 | ((c >> 6) & 0x3F); *q++ = 0x80 | (c & 0x3F); }
    }
    *q = 0;
    return d;
}

#define FIXED(dst, s) to16((s), (dst), (int)(sizeof(dst) / sizeof(wchar16)))

/* ---- reading a run file ---- */

static int split(char *line, char **f, int max)
{
    int n = 0;
    f[n++] = line;
    for (char *p = line; *p && n < max; p++)
        if (*p == '\t') { *p = 0; f[n++] = p + 1; }
    return n;
}

static int list(const char *s, double *out, int max)
{
    int n = 0;
    char *end;
    while (s && *s && n < max) {
        out[n++] = strtod(s, &end);
        if (end == s) break;
        s = (*end == ',') ? end + 1 : end;
    }
    return n;
}

static double *dlist(const char *s, int *n)
{
    int cap = 1;
    for (const char *p = s; *p; p++) if (*p == ',') cap++;
    double *v = malloc(sizeof(double) * cap);
    *n = *s ? list(s, v, cap) : 0;
    return v;
}

static void slots(const char *s, int *out)
{
    double v[SLOTS];
    int n = list(s, v, SLOTS);
    for (int i = 0; i < SLOTS; i++) out[i] = i < n ? (int)v[i] : -1;
}

static const char *fld(char **f, int n, int i) { return i < n ? f[i] : ""; }
#define I(i) atoi(fld(f, n, i))
#define D(i) strtod(fld(f, n, i), NULL)
#define S(i) dupstr(fld(f, n, i))

static int readRun(const char *path, Run *r)
{
    char line[65536];
    char *f[16];
    FILE *fp = fopen(path, "r");
    if (!fp) return ERR_NOFILE;
    if (!fgets(line, sizeof line, fp) || strncmp(line, "ecod\t1", 6) != 0) { fclose(fp); return ERR_FORMAT; }
    for (int w = 0; w < WELLS; w++) { r->wells[w].sample = -1; slots("", r->wells[w].ids); slots("", r->wells[w].roles); slots("", r->wells[w].qidx); }
    r->name = r->instrument = r->clientVersion = r->clientComputer = r->template_ = dupstr("");
    r->appName = r->chemName = r->startMatName = r->expName = dupstr("");
    while (fgets(line, sizeof line, fp)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!line[0] || line[0] == '#') continue;
        int n = split(line, f, 16);
        const char *k = f[0];
        if (!strcmp(k, "session")) {
            r->app = I(1); r->exp = I(2); r->chem = I(3); r->startMat = I(4);
            r->name = S(5); r->instrument = S(6); r->clientVersion = S(7); r->clientComputer = S(8);
        } else if (!strcmp(k, "run")) {
            r->start = atoll(fld(f, n, 1)); r->end = atoll(fld(f, n, 2));
        } else if (!strcmp(k, "protocol")) {
            r->template_ = S(1);
        } else if (!strcmp(k, "stage")) {
            Stage *s = PUSH(r->stages, r->nstages);
            s->type = I(1); s->reps = I(2); s->name = S(3);
        } else if (!strcmp(k, "step")) {
            if (!r->nstages) { fclose(fp); return ERR_FORMAT; }
            Stage *s = &r->stages[r->nstages - 1];
            Step *t = PUSH(s->steps, s->nsteps);
            t->temperature = D(1); t->hold = D(2); t->ramp = I(3); t->collectRamp = I(4); t->collectHold = I(5);
        } else if (!strcmp(k, "rox")) {
            r->rox = I(1);
        } else if (!strcmp(k, "rq")) {
            r->simplex = I(1);
        } else if (!strcmp(k, "amplicon")) {
            Amplicon *a = PUSH(r->amps, r->namps);
            a->name = S(1); a->reporter = I(2); a->quencher = I(3); a->color = I(4); a->reference = I(5);
            a->efficiency = D(6); a->baselineStart = I(7); a->baselineEnd = I(8); a->threshold = D(9);
            a->unit = S(10); a->nq = list(fld(f, n, 11), a->q, MAX_QUANTITIES);
        } else if (!strcmp(k, "sample")) {
            Sample *s = PUSH(r->samples, r->nsamples);
            s->name = S(1); s->color = I(2); s->reference = I(3);
        } else if (!strcmp(k, "marker")) {
            Marker *m = PUSH(r->markers, r->nmarkers);
            m->name = S(1); m->both = S(2); m->v1 = S(3); m->v2 = S(4); m->a1 = I(5); m->a2 = I(6); m->color = I(7);
        } else if (!strcmp(k, "control")) {
            Control *c = PUSH(r->controls, r->ncontrols);
            c->name = S(1); c->shortName = S(2); c->color = I(3);
        } else if (!strcmp(k, "call")) {
            Call *c = PUSH(r->calls, r->ncalls);
            c->well = I(1); c->control = I(2);
        } else if (!strcmp(k, "well")) {
            int w = I(1);
            if (w < 0 || w >= WELLS) { fclose(fp); return ERR_FORMAT; }
            r->wells[w].sample = I(2); r->wells[w].omit = I(3); r->wells[w].reference = I(4);
            slots(fld(f, n, 5), r->wells[w].ids); slots(fld(f, n, 6), r->wells[w].roles); slots(fld(f, n, 7), r->wells[w].qidx);
        } else if (!strcmp(k, "curve")) {
            Curve *c = PUSH(r->curves, r->ncurves);
            int nx;
            c->well = I(1); c->type = I(2); c->reporter = I(3);
            c->y = dlist(fld(f, n, 4), &c->n);
            c->x = dlist(fld(f, n, 5), &nx);
            if (nx != c->n) { free(c->x); c->x = NULL; }
        } else {
            fclose(fp);
            return ERR_FORMAT;
        }
    }
    fclose(fp);
    return 0;
}

static Run *run(int h) { return (h >= 0 && h < nruns) ? runs[h] : NULL; }

/* The index of the i-th curve of a well and type in the run's curve list, or -1. */
static int findCurve(Run *r, int well, int type, int i)
{
    for (int c = 0; c < r->ncurves; c++)
        if (r->curves[c].well == well && r->curves[c].type == type && i-- == 0) return c;
    return -1;
}

/* Writes s into a caller buffer of cap units, if the caller gave one. */
static void fill(wchar16 *buf, int cap, const char *s) { if (buf && cap > 0) to16(s, buf, cap); }

/* ---- the library calls ---- */

int zd_OpenFile(const wchar16 *fileName)
{
    char *path = from16(fileName);
    Run *r = calloc(1, sizeof(Run));
    int rc = readRun(path, r);
    free(path);
    if (rc < 0) { free(r); return rc; }
    runs = realloc(runs, sizeof(Run *) * (nruns + 1));
    runs[nruns] = r;
    return nruns++;
}

int zd_GetSession(int h, zd_Session *s)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    fill(s->m_name, s->m_sNameLen, r->name);
    s->m_appType = r->app; s->m_expType = r->exp; s->m_detChem = r->chem; s->m_startMat = r->startMat;
    FIXED(s->m_appTypeName, r->appName); FIXED(s->m_detChemName, r->chemName);
    FIXED(s->m_startMatName, r->startMatName); FIXED(s->m_expTypeName, r->expName);
    FIXED(s->m_InstrumentId, r->instrument);
    FIXED(s->m_RunClientInfo.m_clientVersionName, r->clientVersion);
    FIXED(s->m_RunClientInfo.m_clientComputerName, r->clientComputer);
    return 0;
}

int zd_ChangeExperimentType(int h, zd_Session *s)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    r->app = s->m_appType; r->exp = s->m_expType;
    return 0;
}

int zd_SetSession(int h, zd_Session *s)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (s->m_name) r->name = from16(s->m_name);
    r->app = s->m_appType; r->exp = s->m_expType; r->chem = s->m_detChem; r->startMat = s->m_startMat;
    r->appName = from16(s->m_appTypeName); r->chemName = from16(s->m_detChemName);
    r->startMatName = from16(s->m_startMatName); r->expName = from16(s->m_expTypeName);
    r->instrument = from16(s->m_InstrumentId);
    r->clientVersion = from16(s->m_RunClientInfo.m_clientVersionName);
    r->clientComputer = from16(s->m_RunClientInfo.m_clientComputerName);
    return 0;
}

int zd_GetRunInfo(int h, zd_RunInfo *info)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    info->m_RunStartTime = r->start; info->m_RunEndTime = r->end;
    return 0;
}

int zd_ExecuteTunnelCommand(int h, int command, void *data)
{
    return run(h) ? 0 : ERR_HANDLE;
}

int zd_GetWell(int h, int index, zd_Well *w)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (index < 0 || index >= WELLS) return ERR_INDEX;
    Well *src = &r->wells[index];
    int n = 0;
    w->m_bOmitWell = src->omit; w->m_bReferenceWell = src->reference; w->m_SampleId = src->sample;
    for (int i = 0; i < SLOTS; i++) {
        w->m_psaAmpliconId.m_values[i] = w->m_psaAmpliconType.m_values[i] = w->m_psaStdQuantityIndex.m_values[i] = -1;
        if (src->ids[i] < 0) continue;
        w->m_psaAmpliconId.m_values[n] = src->ids[i];
        w->m_psaAmpliconType.m_values[n] = src->roles[i];
        w->m_psaStdQuantityIndex.m_values[n] = src->qidx[i];
        n++;
    }
    w->m_psaAmpliconId.m_count = w->m_psaAmpliconType.m_count = w->m_psaStdQuantityIndex.m_count = n;
    return 0;
}

int zd_SetWell(int h, int index, zd_Well *w)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (index < 0 || index >= WELLS) return ERR_INDEX;
    Well *dst = &r->wells[index];
    dst->omit = w->m_bOmitWell; dst->reference = w->m_bReferenceWell; dst->sample = w->m_SampleId;
    for (int i = 0; i < SLOTS; i++) {
        dst->ids[i] = i < w->m_psaAmpliconId.m_count ? w->m_psaAmpliconId.m_values[i] : -1;
        dst->roles[i] = i < w->m_psaAmpliconType.m_count ? w->m_psaAmpliconType.m_values[i] : -1;
        dst->qidx[i] = i < w->m_psaStdQuantityIndex.m_count ? w->m_psaStdQuantityIndex.m_values[i] : -1;
    }
    return 0;
}

int zd_GetAmpliconList(int h, zd_AmpliconList *list)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    list->m_numAmplicons = r->namps; list->m_roxNormalization = r->rox; list->m_NormalizationDye = r->dye;
    return 0;
}

int zd_ClearAmpliconList(int h)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    r->namps = 0;
    return 0;
}

int zd_SetAmpliconList(int h, zd_AmpliconList *list, int clearAmplicons)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    r->rox = list->m_roxNormalization; r->dye = list->m_NormalizationDye;
    if (clearAmplicons) r->namps = 0;
    return 0;
}

int zd_GetAmplicon(int h, int index, zd_Amplicon *a)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (index < 0 || index >= r->namps) return ERR_INDEX;
    Amplicon *src = &r->amps[index];
    int len = to16(src->name, NULL, 0);
    if (!a->m_name || a->m_sNameLen < len) { a->m_sNameLen = len; return SN_EXPORT_NO_ADDITIONAL_DATA; }
    fill(a->m_name, len + 1, src->name);
    a->m_sNameLen = len;
    a->m_idNumber = index; a->m_color = src->color; a->m_reporter = src->reporter; a->m_quencher = src->quencher;
    a->m_reference = src->reference; a->m_dUserDefinedPcrEfficiency = src->efficiency;
    FIXED(a->m_StandardQuantityInfo.m_bstrQuantityUnits, src->unit);
    a->m_StandardQuantityInfo.m_psaQuantityArray.m_count = src->nq;
    memcpy(a->m_StandardQuantityInfo.m_psaQuantityArray.m_values, src->q, sizeof(double) * src->nq);
    a->m_amplAnalysisSettings.m_nBaselineStart = src->baselineStart;
    a->m_amplAnalysisSettings.m_nBaselineEnd = src->baselineEnd;
    a->m_amplAnalysisSettings.m_dDeltaRnThreshold = src->threshold;
    return 0;
}

int zd_AppendAmplicon(int h, zd_Amplicon *a)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    Amplicon *dst = PUSH(r->amps, r->namps);
    dst->name = from16(a->m_name);
    dst->reporter = a->m_reporter; dst->quencher = a->m_quencher; dst->color = a->m_color; dst->reference = a->m_reference;
    dst->efficiency = a->m_dUserDefinedPcrEfficiency;
    dst->unit = from16(a->m_StandardQuantityInfo.m_bstrQuantityUnits);
    dst->nq = a->m_StandardQuantityInfo.m_psaQuantityArray.m_count;
    if (dst->nq > MAX_QUANTITIES) dst->nq = MAX_QUANTITIES;
    memcpy(dst->q, a->m_StandardQuantityInfo.m_psaQuantityArray.m_values, sizeof(double) * dst->nq);
    dst->baselineStart = a->m_amplAnalysisSettings.m_nBaselineStart;
    dst->baselineEnd = a->m_amplAnalysisSettings.m_nBaselineEnd;
    dst->threshold = a->m_amplAnalysisSettings.m_dDeltaRnThreshold;
    return 0;
}

int zd_GetSampleListSize(int h)
{
    Run *r = run(h);
    return r ? r->nsamples : ERR_HANDLE;
}

int zd_GetSample(int h, int index, zd_Sample *s)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (index < 0 || index >= r->nsamples) return ERR_INDEX;
    FIXED(s->m_sSampleName, r->samples[index].name);
    s->m_SampleColor = r->samples[index].color; s->m_bReferenceSample = r->samples[index].reference;
    return 0;
}

int zd_GetGenotypeControlListSize(int h)
{
    Run *r = run(h);
    return r ? r->ncontrols : ERR_HANDLE;
}

int zd_GetGenotypeControlList(int h, int controlId, int listSize, zd_GenotypeCall *list)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    for (int i = 0; i < listSize && i < r->ncontrols; i++) {
        FIXED(list[i].m_bstrName, r->controls[i].name);
        FIXED(list[i].m_bstrShortName, r->controls[i].shortName);
        list[i].m_Color = r->controls[i].color;
    }
    return 0;
}

int zd_GetNumMarkers(int h)
{
    Run *r = run(h);
    return r ? r->nmarkers : ERR_HANDLE;
}

int zd_GetMarker(int h, int index, zd_Marker *m)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (index < 0 || index >= r->nmarkers) return ERR_INDEX;
    Marker *src = &r->markers[index];
    int ln = to16(src->name, NULL, 0), lb = to16(src->both, NULL, 0), l1 = to16(src->v1, NULL, 0), l2 = to16(src->v2, NULL, 0);
    if (!m->m_name || !m->m_both_name || !m->m_variant1_name || !m->m_variant2_name ||
        m->m_sNameLen < ln || m->m_sBothNameLen < lb || m->m_sV1NameLen < l1 || m->m_sV2NameLen < l2) {
        m->m_sNameLen = ln; m->m_sBothNameLen = lb; m->m_sV1NameLen = l1; m->m_sV2NameLen = l2;
        return SN_EXPORT_NO_ADDITIONAL_DATA;
    }
    fill(m->m_name, ln + 1, src->name); fill(m->m_both_name, lb + 1, src->both);
    fill(m->m_variant1_name, l1 + 1, src->v1); fill(m->m_variant2_name, l2 + 1, src->v2);
    m->m_ampliconID1 = src->a1; m->m_ampliconID2 = src->a2; m->m_color = src->color;
    return 0;
}

int zd_GetGenotypeCallRecordListSize(int h, int well, int ampliconMarkerId)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    int n = 0;
    for (int i = 0; i < r->ncalls; i++) if (r->calls[i].well == well) n++;
    return n;
}

int zd_GetGenotypeCallRecordList(int h, int well, int ampliconMarkerId, int *listSize, zd_GenotypeCallRecord *list)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    int n = 0;
    for (int i = 0; i < r->ncalls; i++) {
        if (r->calls[i].well != well) continue;
        if (n < *listSize) list[n].m_iGenotypeControlId = r->calls[i].control;
        n++;
    }
    *listSize = n;
    return 0;
}

int zd_GetTCProtocol(int h, zd_TCProtocol *p)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    fill(p->m_sourceTemplate, p->m_sLen, r->template_);
    p->m_numStages = r->nstages;
    return 0;
}

/* Returns the stage handle, which is the stage's index. */
int zd_GetStageInx(int h, int index, zd_TCStage *s)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (index < 0 || index >= r->nstages) return ERR_INDEX;
    fill(s->m_pName, s->m_sLen, r->stages[index].name);
    s->m_numSteps = r->stages[index].nsteps; s->m_reps = r->stages[index].reps; s->stageType = r->stages[index].type;
    return index;
}

int zd_GetStepInx(int h, int stageHandle, int stepIndex, zd_TCStep *t)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (stageHandle < 0 || stageHandle >= r->nstages || stepIndex < 0 || stepIndex >= r->stages[stageHandle].nsteps) return ERR_INDEX;
    Step *src = &r->stages[stageHandle].steps[stepIndex];
    t->m_temperature = src->temperature; t->m_holdTime = src->hold; t->m_ramp = src->ramp;
    t->m_collectRamp = src->collectRamp; t->m_collectHold = src->collectHold;
    return 0;
}

int zd_GetResultCount(int h, int well, int type)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    int n = 0;
    for (int c = 0; c < r->ncurves; c++) if (r->curves[c].well == well && r->curves[c].type == type) n++;
    return n;
}

/* Returns the result handle, which is the curve's index in the run. */
int zd_GetResultDetailsEx(int h, int well, int type, int iResult, int *lValSize, int *dValSize, int *xValLen, int *yValLen)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    int c = findCurve(r, well, type, iResult);
    *lValSize = *dValSize = *xValLen = *yValLen = 0;
    if (c < 0) return ERR_INDEX;
    *lValSize = 1;
    *xValLen = r->curves[c].x ? r->curves[c].n : 0;
    *yValLen = r->curves[c].n;
    return c;
}

int zd_GetResult_lVals(int h, int result, int *vals, int len)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (result < 0 || result >= r->ncurves) return ERR_INDEX;
    if (len > 0) vals[0] = r->curves[result].reporter;
    return 0;
}

int zd_GetResultCurve(int h, int result, double *curve, int len)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (result < 0 || result >= r->ncurves) return ERR_INDEX;
    Curve *c = &r->curves[result];
    for (int i = 0; i < len && i < c->n; i++) curve[i] = c->y[i];
    return 0;
}

int zd_GetResult_XY_Curve(int h, int result, double *x, double *y, int len)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    if (result < 0 || result >= r->ncurves) return ERR_INDEX;
    Curve *c = &r->curves[result];
    for (int i = 0; i < len && i < c->n; i++) { x[i] = c->x ? c->x[i] : i + 1; y[i] = c->y[i]; }
    return 0;
}

int zd_GetWellTableResult(int h, int well, int amplicon, int *maxPeak, void *columnDescriptor, void *table)
{
    return run(h) ? 0 : ERR_HANDLE;
}

int zd_DoAnalysis(int h)
{
    return run(h) ? 0 : ERR_HANDLE;
}

int zd_GetDefinedWellCount(int h)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    int n = 0;
    for (int w = 0; w < WELLS; w++) {
        int used = 0;
        for (int i = 0; i < SLOTS; i++) if (r->wells[w].ids[i] >= 0) used = 1;
        n += used;
    }
    return n;
}

int zd_GetRqAnalysisSettings(int h, zd_RqAnalysisSettings *s)
{
    Run *r = run(h);
    if (!r) return ERR_HANDLE;
    s->m_bSimplex = r->simplex;
    return 0;
}
