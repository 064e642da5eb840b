/*
 * Stand-in for the Windows Task Scheduler (COM: CoCreateInstance in ole32.dll for the scheduler's
 * class 148BD52A-A2AB-11CE-B11F-00AA00530503, and the objects behind ITaskScheduler,
 * IEnumWorkItems, ITask, ITaskTrigger and IPersistFile), built as libole32.so, where Mono looks up
 * CoCreateInstance when code does `new TaskSchedulerClass()`.
 *
 * Plain: tasks live in this process; a task object works on its own copy of the task, and
 * IPersistFile.Save stores that copy under the task's name (Activate hands out a new copy).
 * Fields are stored and given back, triggers are kept as TASK_TRIGGER bytes, run times are
 * computed from the triggers' dates, times and intervals, and Run starts the saved task's program
 * with its parameters (through /bin/sh -c) in its working directory, recording start time, status
 * and exit code. EditWorkItem shows nothing. Vtables follow the member order of the declarations
 * in 003_ElriBexCommon/src/TaskSchedulers/Interop after IUnknown's three; slots nobody calls answer
 * E_NOTIMPL. Strings are UTF-16 in and malloc'd UTF-16 out (Mono frees CoTaskMem with free).
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef uint16_t WORD;
typedef uint32_t DWORD;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define CLASS_E_NOAGGREGATION ((HRESULT)0x80040110)
#define CLASS_E_CLASSNOTAVAILABLE ((HRESULT)0x80040111)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define HR_FILE_NOT_FOUND ((HRESULT)0x80070002)
#define HR_FILE_EXISTS ((HRESULT)0x80070050)
#define HR_BAD_NETPATH ((HRESULT)0x80070035)
#define SCHED_S_TASK_READY 0x00041300
#define SCHED_S_TASK_RUNNING 0x00041301
#define SCHED_S_TASK_DISABLED 0x00041302
#define SCHED_S_TASK_HAS_NOT_RUN 0x00041303
#define SCHED_S_TASK_NO_MORE_RUNS 0x00041304
#define SCHED_S_TASK_NO_VALID_TRIGGERS 0x00041307
#define SCHED_S_EVENT_TRIGGER 0x00041308
#define SCHED_E_TASK_NOT_READY ((HRESULT)0x8004130A)
#define SCHED_E_TASK_NOT_RUNNING ((HRESULT)0x8004130B)
#define SCHED_E_ACCOUNT_INFORMATION_NOT_SET ((HRESULT)0x8004130F)

#define TASK_FLAG_DISABLED 0x4
#define TASK_TRIGGER_FLAG_HAS_END_DATE 0x1
#define TASK_TRIGGER_FLAG_DISABLED 0x4
#define TASK_MAX_RUN_TIMES 1440

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define SCHED_GUID(n) { n, 0xA2AB, 0x11CE, { 0xB1, 0x1F, 0x00, 0xAA, 0x00, 0x53, 0x05, 0x03 } }
static const GUID CLSID_CTaskScheduler = SCHED_GUID(0x148BD52A);
static const GUID CLSID_CTask = SCHED_GUID(0x148BD520);
static const GUID IID_ITaskScheduler = SCHED_GUID(0x148BD527);
static const GUID IID_IEnumWorkItems = SCHED_GUID(0x148BD528);
static const GUID IID_ITask = SCHED_GUID(0x148BD524);
static const GUID IID_ITaskTrigger = SCHED_GUID(0x148BD52B);
static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPersistFile = { 0x10B, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

typedef struct {
    WORD wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

typedef struct {
    WORD cbTriggerSize, Reserved1;
    WORD wBeginYear, wBeginMonth, wBeginDay, wEndYear, wEndMonth, wEndDay;
    WORD wStartHour, wStartMinute;
    DWORD MinutesDuration, MinutesInterval, rgFlags;
    int32_t TriggerType;
    union {
        struct { WORD DaysInterval; } Daily;
        struct { WORD WeeksInterval, rgfDaysOfTheWeek; } Weekly;
        struct { DWORD rgfDays; WORD rgfMonths; } MonthlyDate;
        struct { WORD wWhichWeek, rgfDaysOfTheWeek, rgfMonths; } MonthlyDOW;
    } Type;
    WORD Reserved2, wRandomMinutesInterval;
} TASK_TRIGGER;
_Static_assert(sizeof(TASK_TRIGGER) == 48, "TASK_TRIGGER is 48 bytes");

enum { TT_ONCE, TT_DAILY, TT_WEEKLY, TT_MONTHLYDATE, TT_MONTHLYDOW, TT_ON_IDLE, TT_AT_SYSTEMSTART, TT_AT_LOGON };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
#define LOCK() pthread_mutex_lock(&lock)
#define UNLOCK() pthread_mutex_unlock(&lock)

/* ---- strings ---- */

static size_t wlen(const WCHAR *s) { size_t n = 0; while (s[n]) n++; return n; }

static WCHAR *wdup(const WCHAR *s)
{
    if (!s) s = (const WCHAR *)u"";
    size_t n = wlen(s);
    WCHAR *d = malloc((n + 1) * sizeof(WCHAR));
    if (d) memcpy(d, s, (n + 1) * sizeof(WCHAR));
    return d;
}

static WCHAR *wfromutf8(const char *s)
{
    size_t n = strlen(s);
    WCHAR *d = malloc((n + 1) * sizeof(WCHAR)), *p = d;
    if (!d) return NULL;
    while (*s) {
        unsigned char c = (unsigned char)*s;
        uint32_t cp; int extra;
        if (c < 0x80) { cp = c; extra = 0; }
        else if (c < 0xE0) { cp = c & 0x1F; extra = 1; }
        else if (c < 0xF0) { cp = c & 0x0F; extra = 2; }
        else { cp = c & 0x07; extra = 3; }
        s++;
        while (extra-- > 0 && (*s & 0xC0) == 0x80) cp = (cp << 6) | (*s++ & 0x3F);
        if (cp >= 0x10000) { cp -= 0x10000; *p++ = 0xD800 | (cp >> 10); *p++ = 0xDC00 | (cp & 0x3FF); }
        else *p++ = (WCHAR)cp;
    }
    *p = 0;
    return d;
}

static char *wtoutf8(const WCHAR *s)
{
    size_t n = wlen(s);
    char *d = malloc(n * 3 + 1), *p = d;
    if (!d) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t cp = s[i];
        if (cp >= 0xD800 && cp < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            cp = 0x10000 + ((cp - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (cp < 0x80) *p++ = (char)cp;
        else if (cp < 0x800) { *p++ = 0xC0 | (cp >> 6); *p++ = 0x80 | (cp & 0x3F); }
        else if (cp < 0x10000) { *p++ = 0xE0 | (cp >> 12); *p++ = 0x80 | ((cp >> 6) & 0x3F); *p++ = 0x80 | (cp & 0x3F); }
        else { *p++ = 0xF0 | (cp >> 18); *p++ = 0x80 | ((cp >> 12) & 0x3F); *p++ = 0x80 | ((cp >> 6) & 0x3F); *p++ = 0x80 | (cp & 0x3F); }
    }
    *p = 0;
    return d;
}

/* Task names are file names on the real scheduler: compared without regard to case. */
static int wnameeq(const WCHAR *a, const WCHAR *b)
{
    for (;; a++, b++) {
        WCHAR x = *a, y = *b;
        if (x >= 'a' && x <= 'z') x -= 32;
        if (y >= 'a' && y <= 'z') y -= 32;
        if (x != y) return 0;
        if (!x) return 1;
    }
}

static HRESULT set_string(WCHAR **field, const WCHAR *value)
{
    WCHAR *d = wdup(value);
    if (!d) return E_OUTOFMEMORY;
    free(*field);
    *field = d;
    return S_OK;
}

static HRESULT get_string(const WCHAR *field, WCHAR **out)
{
    if (!out) return E_POINTER;
    *out = wdup(field);
    return *out ? S_OK : E_OUTOFMEMORY;
}

/* ---- dates: local wall-clock times as seconds from 1970-01-01 ---- */

static int64_t days_from_civil(int64_t y, int m, int d)
{
    y -= m <= 2;
    int64_t era = (y >= 0 ? y : y - 399) / 400;
    int64_t yoe = y - era * 400;
    int64_t doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    int64_t doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
    return era * 146097 + doe - 719468;
}

static void civil_from_days(int64_t z, int *y, int *m, int *d)
{
    z += 719468;
    int64_t era = (z >= 0 ? z : z - 146096) / 146097;
    int64_t doe = z - era * 146097;
    int64_t yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    int64_t doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    int64_t mp = (5 * doy + 2) / 153;
    *d = (int)(doy - (153 * mp + 2) / 5 + 1);
    *m = (int)(mp < 10 ? mp + 3 : mp - 9);
    *y = (int)(yoe + era * 400 + (*m <= 2));
}

static int day_of_week(int64_t days) { return (int)(((days % 7) + 11) % 7); } /* 0 = Sunday */

static int days_in_month(int y, int m)
{
    return (int)(days_from_civil(m == 12 ? y + 1 : y, m == 12 ? 1 : m + 1, 1) - days_from_civil(y, m, 1));
}

static int64_t st_to_secs(const SYSTEMTIME *st)
{
    return days_from_civil(st->wYear, st->wMonth, st->wDay) * 86400 + st->wHour * 3600 + st->wMinute * 60 + st->wSecond;
}

static void secs_to_st(int64_t t, SYSTEMTIME *st)
{
    int64_t days = t >= 0 ? t / 86400 : -((-t + 86399) / 86400);
    int64_t rest = t - days * 86400;
    int y, m, d;
    civil_from_days(days, &y, &m, &d);
    st->wYear = y; st->wMonth = m; st->wDay = d; st->wDayOfWeek = day_of_week(days);
    st->wHour = rest / 3600; st->wMinute = rest / 60 % 60; st->wSecond = rest % 60; st->wMilliseconds = 0;
}

static int64_t now_secs(void)
{
    /* time() reads the coarse clock, which can lag the clock the caller reads by a tick. */
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    time_t now = ts.tv_sec;
    struct tm tm;
    localtime_r(&now, &tm);
    return days_from_civil(tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday) * 86400 + tm.tm_hour * 3600 + tm.tm_min * 60 + tm.tm_sec;
}

/* ---- tasks ---- */

typedef struct {
    int refs;               /* held by the task's list and by trigger objects */
    TASK_TRIGGER t;
} Trig;

typedef struct {
    WCHAR *app, *params, *dir, *comment, *creator, *account;
    int has_account;
    uint8_t *data;
    WORD data_len, idle, deadline;
    DWORD flags, priority, max_run;
    Trig **trigs;
    int ntrigs;
} TaskData;

/* A saved task and the state of its runs. */
typedef struct Entry {
    struct Entry *next;
    WCHAR *name;
    TaskData d;
    pid_t pid;
    int running, ran;
    SYSTEMTIME last_run;
    DWORD exit_code;
} Entry;

static Entry *saved;

static void trig_release(Trig *t)
{
    if (__atomic_sub_fetch(&t->refs, 1, __ATOMIC_SEQ_CST) == 0) free(t);
}

static Trig *trig_new(const TASK_TRIGGER *from)
{
    Trig *t = calloc(1, sizeof(Trig));
    if (!t) return NULL;
    t->refs = 1;
    t->t = *from;
    return t;
}

static void data_free(TaskData *d)
{
    free(d->app); free(d->params); free(d->dir); free(d->comment); free(d->creator); free(d->account); free(d->data);
    for (int i = 0; i < d->ntrigs; i++) trig_release(d->trigs[i]);
    free(d->trigs);
    memset(d, 0, sizeof(*d));
}

static int data_init(TaskData *d)
{
    memset(d, 0, sizeof(*d));
    d->app = wdup(NULL); d->params = wdup(NULL); d->dir = wdup(NULL); d->comment = wdup(NULL); d->creator = wdup(NULL);
    d->idle = 10; d->deadline = 60;
    d->priority = 0x20;         /* NORMAL_PRIORITY_CLASS */
    d->max_run = 259200000;     /* 72 hours */
    return d->app && d->params && d->dir && d->comment && d->creator;
}

/* Deep copy: the copy gets its own triggers. */
static int data_copy(TaskData *to, const TaskData *from)
{
    memset(to, 0, sizeof(*to));
    *to = *from;
    to->app = wdup(from->app); to->params = wdup(from->params); to->dir = wdup(from->dir);
    to->comment = wdup(from->comment); to->creator = wdup(from->creator);
    to->account = from->account ? wdup(from->account) : NULL;
    to->data = NULL;
    to->trigs = NULL;
    to->ntrigs = 0;
    if (from->data_len) {
        to->data = malloc(from->data_len);
        if (to->data) memcpy(to->data, from->data, from->data_len);
    }
    if (from->ntrigs) {
        to->trigs = calloc(from->ntrigs, sizeof(Trig *));
        for (int i = 0; to->trigs && i < from->ntrigs; i++) {
            if (!(to->trigs[i] = trig_new(&from->trigs[i]->t))) break;
            to->ntrigs++;
        }
    }
    if (!to->app || !to->params || !to->dir || !to->comment || !to->creator ||
        (from->account && !to->account) || (from->data_len && !to->data) || to->ntrigs != from->ntrigs) {
        data_free(to);
        return 0;
    }
    return 1;
}

static Entry *find_saved(const WCHAR *name)
{
    for (Entry *e = saved; e; e = e->next)
        if (wnameeq(e->name, name)) return e;
    return NULL;
}

/* ---- COM objects ---- */

typedef struct { const void *vtbl; int refs; WCHAR *target; } Scheduler;
typedef struct { const void *vtbl; int refs; WCHAR **names; int count, pos; } EnumItems;
typedef struct { const void *vtbl; const void *persist_vtbl; int refs; WCHAR *name; TaskData d; } TaskObj;
typedef struct { const void *vtbl; int refs; Trig *trig; } TriggerObj;

static int guideq(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

static DWORD add_ref(void *refs) { return __atomic_add_fetch((int *)refs, 1, __ATOMIC_SEQ_CST); }

/* ---- run times ---- */

static int cmp_secs(const void *a, const void *b)
{
    int64_t x = *(const int64_t *)a, y = *(const int64_t *)b;
    return x < y ? -1 : x > y;
}

static int trigger_on_day(const TASK_TRIGGER *t, int64_t start_day, int64_t day)
{
    int y, m, d, dow = day_of_week(day);
    switch (t->TriggerType) {
    case TT_ONCE:
        return day == start_day;
    case TT_DAILY: {
        int n = t->Type.Daily.DaysInterval ? t->Type.Daily.DaysInterval : 1;
        return (day - start_day) % n == 0;
    }
    case TT_WEEKLY: {
        int n = t->Type.Weekly.WeeksInterval ? t->Type.Weekly.WeeksInterval : 1;
        int64_t week0 = start_day - day_of_week(start_day);
        return ((day - week0) / 7) % n == 0 && (t->Type.Weekly.rgfDaysOfTheWeek & (1 << dow));
    }
    case TT_MONTHLYDATE:
        civil_from_days(day, &y, &m, &d);
        return (t->Type.MonthlyDate.rgfMonths & (1 << (m - 1))) && (t->Type.MonthlyDate.rgfDays & (1u << (d - 1)));
    case TT_MONTHLYDOW: {
        civil_from_days(day, &y, &m, &d);
        if (!(t->Type.MonthlyDOW.rgfMonths & (1 << (m - 1))) || !(t->Type.MonthlyDOW.rgfDaysOfTheWeek & (1 << dow)))
            return 0;
        if (t->Type.MonthlyDOW.wWhichWeek == 5) return d + 7 > days_in_month(y, m);
        return (d - 1) / 7 + 1 == t->Type.MonthlyDOW.wWhichWeek;
    }
    }
    return 0;
}

/* The run times of one time-based trigger in [from, to], at most max of them, ascending. */
static int trigger_times(const TASK_TRIGGER *t, int64_t from, int64_t to, int64_t *out, int max)
{
    int n = 0;
    if (t->rgFlags & TASK_TRIGGER_FLAG_DISABLED || t->wBeginMonth < 1 || t->wBeginMonth > 12 || t->wBeginDay < 1)
        return 0;
    int64_t start_day = days_from_civil(t->wBeginYear, t->wBeginMonth, t->wBeginDay);
    int64_t last_day = days_from_civil(9999, 12, 31);
    if (t->rgFlags & TASK_TRIGGER_FLAG_HAS_END_DATE && t->wEndMonth >= 1 && t->wEndMonth <= 12)
        last_day = days_from_civil(t->wEndYear, t->wEndMonth, t->wEndDay);
    if (t->TriggerType == TT_ONCE) last_day = start_day;
    int repeat = t->MinutesInterval > 0 && t->MinutesDuration > 0;
    int64_t first_day = (from >= 0 ? from / 86400 : -((-from + 86399) / 86400)) - (repeat ? t->MinutesDuration / 1440 + 1 : 0);
    if (first_day < start_day) first_day = start_day;
    for (int64_t day = first_day; day <= last_day && n < max; day++) {
        int64_t base = day * 86400 + t->wStartHour * 3600 + t->wStartMinute * 60;
        if (base > to) break;
        if (!trigger_on_day(t, start_day, day)) continue;
        for (int64_t k = 0; n < max; k++) {
            int64_t at = base + k * (int64_t)t->MinutesInterval * 60;
            if (k > 0 && (!repeat || k * (int64_t)t->MinutesInterval >= t->MinutesDuration)) break;
            if (at > to) break;
            if (at >= from) out[n++] = at;
        }
    }
    return n;
}

/* All run times of the task in [from, to], at most max; *status says why there are none. */
static int task_times(const TaskData *d, int64_t from, int64_t to, int max, int64_t **out, HRESULT *status)
{
    int timed = 0, n = 0;
    *out = NULL;
    *status = S_OK;
    if (d->flags & TASK_FLAG_DISABLED) { *status = SCHED_S_TASK_DISABLED; return 0; }
    if (d->ntrigs == 0) { *status = SCHED_S_TASK_NO_VALID_TRIGGERS; return 0; }
    for (int i = 0; i < d->ntrigs; i++)
        if (d->trigs[i]->t.TriggerType <= TT_MONTHLYDOW) timed++;
    if (!timed) { *status = SCHED_S_EVENT_TRIGGER; return 0; }
    int64_t *all = malloc(sizeof(int64_t) * (size_t)max * timed);
    if (!all) { *status = E_OUTOFMEMORY; return 0; }
    for (int i = 0; i < d->ntrigs; i++)
        if (d->trigs[i]->t.TriggerType <= TT_MONTHLYDOW)
            n += trigger_times(&d->trigs[i]->t, from, to, all + n, max);
    qsort(all, n, sizeof(int64_t), cmp_secs);
    int u = 0;
    for (int i = 0; i < n; i++)
        if (u == 0 || all[u - 1] != all[i]) all[u++] = all[i];
    *out = all;
    return u < max ? u : max;
}

/* ---- trigger strings ---- */

static const char *day_names[] = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
static const char *month_names[] = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
static const char *week_names[] = { "first", "second", "third", "fourth", "last" };

static void list_bits(char *buf, size_t size, unsigned mask, int count, const char **names, int numbers)
{
    for (int i = 0; i < count; i++) {
        if (!(mask & (1u << i))) continue;
        size_t len = strlen(buf);
        if (numbers) snprintf(buf + len, size - len, "%s%d", len && buf[len - 1] != ' ' ? ", " : "", i + 1);
        else snprintf(buf + len, size - len, "%s%s", len && buf[len - 1] != ' ' ? ", " : "", names[i]);
    }
}

static WCHAR *trigger_string(const TASK_TRIGGER *t)
{
    char s[512] = "";
    size_t len;
    switch (t->TriggerType) {
    case TT_ON_IDLE: strcpy(s, "Run when idle"); break;
    case TT_AT_SYSTEMSTART: strcpy(s, "At system startup"); break;
    case TT_AT_LOGON: strcpy(s, "At logon"); break;
    default:
        snprintf(s, sizeof s, "At %02d:%02d ", t->wStartHour, t->wStartMinute);
        len = strlen(s);
        switch (t->TriggerType) {
        case TT_ONCE:
            snprintf(s + len, sizeof s - len, "on %04d-%02d-%02d", t->wBeginYear, t->wBeginMonth, t->wBeginDay);
            break;
        case TT_DAILY:
            if (t->Type.Daily.DaysInterval <= 1) strcat(s, "every day");
            else snprintf(s + len, sizeof s - len, "every %d days", t->Type.Daily.DaysInterval);
            break;
        case TT_WEEKLY:
            strcat(s, "every ");
            list_bits(s, sizeof s, t->Type.Weekly.rgfDaysOfTheWeek, 7, day_names, 0);
            len = strlen(s);
            if (t->Type.Weekly.WeeksInterval <= 1) strcat(s, " of every week");
            else snprintf(s + len, sizeof s - len, " of every %d weeks", t->Type.Weekly.WeeksInterval);
            break;
        case TT_MONTHLYDATE:
            strcat(s, "on day ");
            list_bits(s, sizeof s, t->Type.MonthlyDate.rgfDays, 31, NULL, 1);
            strcat(s, " of ");
            list_bits(s, sizeof s, t->Type.MonthlyDate.rgfMonths, 12, month_names, 0);
            break;
        case TT_MONTHLYDOW:
            snprintf(s + len, sizeof s - len, "on the %s ",
                     t->Type.MonthlyDOW.wWhichWeek >= 1 && t->Type.MonthlyDOW.wWhichWeek <= 5
                         ? week_names[t->Type.MonthlyDOW.wWhichWeek - 1] : "?");
            list_bits(s, sizeof s, t->Type.MonthlyDOW.rgfDaysOfTheWeek, 7, day_names, 0);
            strcat(s, " of ");
            list_bits(s, sizeof s, t->Type.MonthlyDOW.rgfMonths, 12, month_names, 0);
            break;
        }
        len = strlen(s);
        if (t->TriggerType != TT_ONCE)
            snprintf(s + len, sizeof s - len, ", starting %04d-%02d-%02d", t->wBeginYear, t->wBeginMonth, t->wBeginDay);
        len = strlen(s);
        if (t->MinutesInterval > 0 && t->MinutesDuration > 0)
            snprintf(s + len, sizeof s - len, ", every %u minutes for %u minutes", t->MinutesInterval, t->MinutesDuration);
        len = strlen(s);
        if (t->rgFlags & TASK_TRIGGER_FLAG_HAS_END_DATE)
            snprintf(s + len, sizeof s - len, ", until %04d-%02d-%02d", t->wEndYear, t->wEndMonth, t->wEndDay);
    }
    if (t->rgFlags & TASK_TRIGGER_FLAG_DISABLED) strcat(s, " (disabled)");
    return wfromutf8(s);
}

/* ---- ITaskTrigger ---- */

static HRESULT trg_QueryInterface(TriggerObj *self, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    if (guideq(iid, &IID_IUnknown) || guideq(iid, &IID_ITaskTrigger)) {
        add_ref(&self->refs);
        *out = self;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}
static DWORD trg_AddRef(TriggerObj *self) { return add_ref(&self->refs); }
static DWORD trg_Release(TriggerObj *self)
{
    int r = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    if (r == 0) { trig_release(self->trig); free(self); }
    return r;
}
static HRESULT trg_SetTrigger(TriggerObj *self, const TASK_TRIGGER *t)
{
    if (!t) return E_POINTER;
    if (t->cbTriggerSize != sizeof(TASK_TRIGGER)) return E_INVALIDARG;
    /* as the scheduler: a repetition interval must be shorter than the repetition duration */
    if (t->MinutesInterval && t->MinutesInterval >= t->MinutesDuration) return E_INVALIDARG;
    LOCK();
    self->trig->t = *t;
    UNLOCK();
    return S_OK;
}
static HRESULT trg_GetTrigger(TriggerObj *self, TASK_TRIGGER *t)
{
    if (!t) return E_POINTER;
    LOCK();
    *t = self->trig->t;
    UNLOCK();
    return S_OK;
}
static HRESULT notimpl(void) { return E_NOTIMPL; }

static const void *trigger_vtbl[] = {
    trg_QueryInterface, trg_AddRef, trg_Release, trg_SetTrigger, trg_GetTrigger,
    notimpl, /* GetTriggerString */
};

static HRESULT trigger_object(Trig *trig, void **out)
{
    TriggerObj *o = calloc(1, sizeof(TriggerObj));
    if (!o) return E_OUTOFMEMORY;
    o->vtbl = trigger_vtbl;
    o->refs = 1;
    o->trig = trig;
    add_ref(&trig->refs);
    *out = o;
    return S_OK;
}

/* ---- ITask and IPersistFile ---- */

static HRESULT task_QueryInterface(TaskObj *self, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    if (guideq(iid, &IID_IUnknown) || guideq(iid, &IID_ITask)) *out = self;
    else if (guideq(iid, &IID_IPersistFile)) *out = &self->persist_vtbl;
    else { *out = NULL; return E_NOINTERFACE; }
    add_ref(&self->refs);
    return S_OK;
}
static DWORD task_AddRef(TaskObj *self) { return add_ref(&self->refs); }
static DWORD task_Release(TaskObj *self)
{
    int r = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    if (r == 0) {
        LOCK();
        data_free(&self->d);
        UNLOCK();
        free(self->name);
        free(self);
    }
    return r;
}

static HRESULT task_CreateTrigger(TaskObj *self, WORD *index, void **trigger)
{
    if (!index || !trigger) return E_POINTER;
    int64_t now = now_secs();
    SYSTEMTIME st;
    secs_to_st(now, &st);
    TASK_TRIGGER t;
    memset(&t, 0, sizeof t);
    t.cbTriggerSize = sizeof t;
    t.wBeginYear = st.wYear; t.wBeginMonth = st.wMonth; t.wBeginDay = st.wDay;
    t.wStartHour = st.wHour; t.wStartMinute = st.wMinute;
    t.TriggerType = TT_ONCE;
    LOCK();
    HRESULT hr = E_OUTOFMEMORY;
    Trig **grown = realloc(self->d.trigs, sizeof(Trig *) * (self->d.ntrigs + 1));
    if (grown) {
        self->d.trigs = grown;
        Trig *trig = trig_new(&t);
        if (trig && (hr = trigger_object(trig, trigger)) == S_OK) {
            *index = (WORD)self->d.ntrigs;
            self->d.trigs[self->d.ntrigs++] = trig;
        } else if (trig) trig_release(trig);
    }
    UNLOCK();
    return hr;
}
static HRESULT task_DeleteTrigger(TaskObj *self, WORD index)
{
    LOCK();
    HRESULT hr = E_INVALIDARG;
    if (index < self->d.ntrigs) {
        trig_release(self->d.trigs[index]);
        memmove(self->d.trigs + index, self->d.trigs + index + 1, sizeof(Trig *) * (self->d.ntrigs - index - 1));
        self->d.ntrigs--;
        hr = S_OK;
    }
    UNLOCK();
    return hr;
}
static HRESULT task_GetTriggerCount(TaskObj *self, WORD *count)
{
    if (!count) return E_POINTER;
    LOCK();
    *count = (WORD)self->d.ntrigs;
    UNLOCK();
    return S_OK;
}
static HRESULT task_GetTrigger(TaskObj *self, WORD index, void **trigger)
{
    if (!trigger) return E_POINTER;
    LOCK();
    HRESULT hr = index < self->d.ntrigs ? trigger_object(self->d.trigs[index], trigger) : E_INVALIDARG;
    UNLOCK();
    return hr;
}
static HRESULT task_GetTriggerString(TaskObj *self, WORD index, WCHAR **out)
{
    if (!out) return E_POINTER;
    LOCK();
    HRESULT hr = E_INVALIDARG;
    if (index < self->d.ntrigs) {
        *out = trigger_string(&self->d.trigs[index]->t);
        hr = *out ? S_OK : E_OUTOFMEMORY;
    }
    UNLOCK();
    return hr;
}
static HRESULT task_GetRunTimes(TaskObj *self, const SYSTEMTIME *begin, const SYSTEMTIME *end, WORD *count, SYSTEMTIME **times)
{
    if (!begin || !count || !times) return E_POINTER;
    if (*count < 1 || *count > TASK_MAX_RUN_TIMES) return E_INVALIDARG;
    int64_t *all;
    HRESULT status;
    int wanted = *count;
    LOCK();
    int n = task_times(&self->d, st_to_secs(begin), end ? st_to_secs(end) : INT64_MAX, wanted, &all, &status);
    UNLOCK();
    *count = 0;
    *times = NULL;
    if (status != S_OK) { free(all); return status; }
    if (n > 0) {
        if (!(*times = malloc(sizeof(SYSTEMTIME) * n))) { free(all); return E_OUTOFMEMORY; }
        for (int i = 0; i < n; i++) secs_to_st(all[i], &(*times)[i]);
    }
    free(all);
    *count = (WORD)n;
    return n == wanted ? S_OK : S_FALSE;
}
static HRESULT task_GetNextRunTime(TaskObj *self, SYSTEMTIME *next)
{
    if (!next) return E_POINTER;
    int64_t *all;
    HRESULT status;
    memset(next, 0, sizeof *next);
    LOCK();
    int n = task_times(&self->d, now_secs() + 1, INT64_MAX, 1, &all, &status);
    UNLOCK();
    if (n > 0) secs_to_st(all[0], next);
    free(all);
    return status != S_OK ? status : n > 0 ? S_OK : SCHED_S_TASK_NO_MORE_RUNS;
}
static HRESULT task_SetIdleWait(TaskObj *self, WORD idle, WORD deadline)
{
    LOCK();
    self->d.idle = idle;
    self->d.deadline = deadline;
    UNLOCK();
    return S_OK;
}
static HRESULT task_GetIdleWait(TaskObj *self, WORD *idle, WORD *deadline)
{
    if (!idle || !deadline) return E_POINTER;
    LOCK();
    *idle = self->d.idle;
    *deadline = self->d.deadline;
    UNLOCK();
    return S_OK;
}

/* Waits for a started program and records its end on the saved task that still runs it. */
static void *wait_run(void *arg)
{
    pid_t pid = (pid_t)(intptr_t)arg;
    int status = 0;
    pid_t r;
    while ((r = waitpid(pid, &status, 0)) < 0 && errno == EINTR)
        ;
    LOCK();
    for (Entry *e = saved; e; e = e->next) {
        if (e->running && e->pid == pid) {
            e->running = 0;
            if (r == pid)
                e->exit_code = WIFEXITED(status) ? (DWORD)WEXITSTATUS(status) : (DWORD)(128 + WTERMSIG(status));
        }
    }
    UNLOCK();
    return NULL;
}

static char *shell_quote(const char *s)
{
    char *d = malloc(strlen(s) * 4 + 3), *p = d;
    if (!d) return NULL;
    *p++ = '\'';
    for (; *s; s++) {
        if (*s == '\'') { memcpy(p, "'\\''", 4); p += 4; }
        else *p++ = *s;
    }
    *p++ = '\'';
    *p = 0;
    return d;
}

/* Runs the saved task now: its program with its parameters, in its working directory. */
static HRESULT task_Run(TaskObj *self)
{
    HRESULT hr = S_OK;
    char *app = NULL, *quoted = NULL, *params = NULL, *dir = NULL, *cmd = NULL;
    LOCK();
    Entry *e = find_saved(self->name);
    if (!e) { hr = HR_FILE_NOT_FOUND; goto done; }
    if (e->running) goto done;
    if (!e->d.app[0]) { hr = SCHED_E_TASK_NOT_READY; goto done; }
    app = wtoutf8(e->d.app);
    params = wtoutf8(e->d.params);
    dir = wtoutf8(e->d.dir);
    quoted = app ? shell_quote(app) : NULL;
    if (!quoted || !params || !dir || !(cmd = malloc(strlen(quoted) + strlen(params) + 2))) { hr = E_OUTOFMEMORY; goto done; }
    sprintf(cmd, "%s %s", quoted, params);
    int devnull = open("/dev/null", O_RDWR | O_CLOEXEC);
    pid_t pid = fork();
    if (pid == 0) {
        setpgid(0, 0);
        if (devnull >= 0) { dup2(devnull, 0); dup2(devnull, 1); dup2(devnull, 2); }
#ifdef SYS_close_range
        if (syscall(SYS_close_range, 3, ~0U, 0) != 0)
#endif
            for (int fd = 3; fd < 1024; fd++) close(fd);
        if (dir[0] && chdir(dir) != 0) _exit(127);
        execl("/bin/sh", "sh", "-c", cmd, (char *)NULL);
        _exit(127);
    }
    if (devnull >= 0) close(devnull);
    if (pid < 0) { hr = (HRESULT)(0x80070000 | (errno & 0xFFFF)); goto done; }
    setpgid(pid, pid);
    e->pid = pid;
    e->running = 1;
    e->ran = 1;
    secs_to_st(now_secs(), &e->last_run);
    pthread_t waiter;
    pthread_attr_t attr;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    pthread_create(&waiter, &attr, wait_run, (void *)(intptr_t)pid);
    pthread_attr_destroy(&attr);
done:
    UNLOCK();
    free(app); free(quoted); free(params); free(dir); free(cmd);
    return hr;
}
static HRESULT task_Terminate(TaskObj *self)
{
    LOCK();
    Entry *e = find_saved(self->name);
    HRESULT hr = SCHED_E_TASK_NOT_RUNNING;
    if (e && e->running) {
        kill(-e->pid, SIGTERM);
        hr = S_OK;
    }
    UNLOCK();
    return hr;
}
static HRESULT task_EditWorkItem(TaskObj *self, void *parent, DWORD reserved)
{
    (void)self; (void)parent; (void)reserved;
    return S_OK;
}
static HRESULT task_GetMostRecentRunTime(TaskObj *self, SYSTEMTIME *last)
{
    if (!last) return E_POINTER;
    LOCK();
    Entry *e = find_saved(self->name);
    HRESULT hr = e && e->ran ? S_OK : SCHED_S_TASK_HAS_NOT_RUN;
    if (hr == S_OK) *last = e->last_run;
    else memset(last, 0, sizeof *last);
    UNLOCK();
    return hr;
}
static HRESULT task_GetStatus(TaskObj *self, HRESULT *status)
{
    if (!status) return E_POINTER;
    LOCK();
    Entry *e = find_saved(self->name);
    *status = e && e->running ? SCHED_S_TASK_RUNNING : SCHED_S_TASK_READY;
    UNLOCK();
    return S_OK;
}
static HRESULT task_GetExitCode(TaskObj *self, DWORD *code)
{
    if (!code) return E_POINTER;
    LOCK();
    Entry *e = find_saved(self->name);
    HRESULT hr = e && e->ran ? S_OK : SCHED_S_TASK_HAS_NOT_RUN;
    *code = hr == S_OK ? e->exit_code : 0;
    UNLOCK();
    return hr;
}

#define STRING_FIELD(Name, field)                                                              \
    static HRESULT task_Set##Name(TaskObj *self, const WCHAR *value)                           \
    {                                                                                          \
        LOCK();                                                                                \
        HRESULT hr = set_string(&self->d.field, value);                                        \
        UNLOCK();                                                                              \
        return hr;                                                                             \
    }                                                                                          \
    static HRESULT task_Get##Name(TaskObj *self, WCHAR **out)                                  \
    {                                                                                          \
        LOCK();                                                                                \
        HRESULT hr = get_string(self->d.field, out);                                           \
        UNLOCK();                                                                              \
        return hr;                                                                             \
    }
STRING_FIELD(Comment, comment)
STRING_FIELD(Creator, creator)
STRING_FIELD(ApplicationName, app)
STRING_FIELD(Parameters, params)
STRING_FIELD(WorkingDirectory, dir)

static HRESULT task_SetWorkItemData(TaskObj *self, WORD size, const uint8_t *data)
{
    if (size && !data) return E_INVALIDARG;
    uint8_t *copy = NULL;
    if (size) {
        if (!(copy = malloc(size))) return E_OUTOFMEMORY;
        memcpy(copy, data, size);
    }
    LOCK();
    free(self->d.data);
    self->d.data = copy;
    self->d.data_len = size;
    UNLOCK();
    return S_OK;
}
static HRESULT task_GetWorkItemData(TaskObj *self, WORD *size, uint8_t **data)
{
    if (!size || !data) return E_POINTER;
    HRESULT hr = S_OK;
    LOCK();
    *size = self->d.data_len;
    *data = NULL;
    if (self->d.data_len) {
        if ((*data = malloc(self->d.data_len))) memcpy(*data, self->d.data, self->d.data_len);
        else { *size = 0; hr = E_OUTOFMEMORY; }
    }
    UNLOCK();
    return hr;
}
static HRESULT task_SetFlags(TaskObj *self, DWORD flags)
{
    LOCK();
    self->d.flags = flags;
    UNLOCK();
    return S_OK;
}
static HRESULT task_GetFlags(TaskObj *self, DWORD *flags)
{
    if (!flags) return E_POINTER;
    LOCK();
    *flags = self->d.flags;
    UNLOCK();
    return S_OK;
}
/* The password is taken and not kept: nothing here logs on. */
static HRESULT task_SetAccountInformation(TaskObj *self, const WCHAR *account, const WCHAR *password)
{
    (void)password;
    if (!account) return E_INVALIDARG;
    LOCK();
    HRESULT hr = set_string(&self->d.account, account);
    if (hr == S_OK) self->d.has_account = 1;
    UNLOCK();
    return hr;
}
static HRESULT task_GetAccountInformation(TaskObj *self, WCHAR **account)
{
    if (!account) return E_POINTER;
    LOCK();
    HRESULT hr = self->d.has_account ? get_string(self->d.account, account) : SCHED_E_ACCOUNT_INFORMATION_NOT_SET;
    UNLOCK();
    return hr;
}
/* The scheduler takes the four plain classes: normal, idle, high and realtime. */
static HRESULT task_SetPriority(TaskObj *self, DWORD priority)
{
    if (priority != 0x20 && priority != 0x40 && priority != 0x80 && priority != 0x100) return E_INVALIDARG;
    LOCK();
    self->d.priority = priority;
    UNLOCK();
    return S_OK;
}
static HRESULT task_GetPriority(TaskObj *self, DWORD *priority)
{
    if (!priority) return E_POINTER;
    LOCK();
    *priority = self->d.priority;
    UNLOCK();
    return S_OK;
}
static HRESULT task_SetMaxRunTime(TaskObj *self, DWORD ms)
{
    LOCK();
    self->d.max_run = ms;
    UNLOCK();
    return S_OK;
}
static HRESULT task_GetMaxRunTime(TaskObj *self, DWORD *ms)
{
    if (!ms) return E_POINTER;
    LOCK();
    *ms = self->d.max_run;
    UNLOCK();
    return S_OK;
}

static const void *task_vtbl[] = {
    task_QueryInterface, task_AddRef, task_Release,
    task_CreateTrigger, task_DeleteTrigger, task_GetTriggerCount, task_GetTrigger, task_GetTriggerString,
    task_GetRunTimes, task_GetNextRunTime, task_SetIdleWait, task_GetIdleWait, task_Run, task_Terminate,
    task_EditWorkItem, task_GetMostRecentRunTime, task_GetStatus, task_GetExitCode,
    task_SetComment, task_GetComment, task_SetCreator, task_GetCreator, task_SetWorkItemData, task_GetWorkItemData,
    notimpl, notimpl, notimpl, notimpl, /* Set/GetErrorRetryCount, Set/GetErrorRetryInterval */
    task_SetFlags, task_GetFlags, task_SetAccountInformation, task_GetAccountInformation,
    task_SetApplicationName, task_GetApplicationName, task_SetParameters, task_GetParameters,
    task_SetWorkingDirectory, task_GetWorkingDirectory, task_SetPriority, task_GetPriority,
    notimpl, notimpl, /* Set/GetTaskFlags */
    task_SetMaxRunTime, task_GetMaxRunTime,
};

#define TASK_OF(persist) ((TaskObj *)((char *)(persist) - offsetof(TaskObj, persist_vtbl)))
static HRESULT pf_QueryInterface(void *self, const GUID *iid, void **out) { return task_QueryInterface(TASK_OF(self), iid, out); }
static DWORD pf_AddRef(void *self) { return task_AddRef(TASK_OF(self)); }
static DWORD pf_Release(void *self) { return task_Release(TASK_OF(self)); }

/* Stores a copy of the task under its name (or under the file's name without its extension). */
static HRESULT pf_Save(void *persist, const WCHAR *file, int remember)
{
    (void)remember;
    TaskObj *self = TASK_OF(persist);
    WCHAR *name = NULL;
    if (file) {
        const WCHAR *base = file;
        for (const WCHAR *p = file; *p; p++)
            if (*p == '\\' || *p == '/') base = p + 1;
        if (!(name = wdup(base))) return E_OUTOFMEMORY;
        for (WCHAR *p = name + wlen(name); p > name; p--)
            if (p[-1] == '.') { p[-1] = 0; break; }
    }
    LOCK();
    HRESULT hr = E_OUTOFMEMORY;
    TaskData copy;
    if (data_copy(&copy, &self->d)) {
        Entry *e = find_saved(name ? name : self->name);
        if (e) data_free(&e->d);
        else if ((e = calloc(1, sizeof(Entry))) && (e->name = wdup(name ? name : self->name))) {
            e->next = saved;
            saved = e;
        } else {
            free(e);
            e = NULL;
        }
        if (e) { e->d = copy; hr = S_OK; }
        else data_free(&copy);
    }
    UNLOCK();
    free(name);
    return hr;
}

static const void *persist_vtbl[] = {
    pf_QueryInterface, pf_AddRef, pf_Release,
    notimpl, notimpl, notimpl, /* GetClassID, IsDirty, Load */
    pf_Save,
    notimpl, notimpl, /* SaveCompleted, GetCurFile */
};

static TaskObj *task_object(const WCHAR *name)
{
    TaskObj *o = calloc(1, sizeof(TaskObj));
    if (!o) return NULL;
    o->vtbl = task_vtbl;
    o->persist_vtbl = persist_vtbl;
    o->refs = 1;
    if (!(o->name = wdup(name))) { free(o); return NULL; }
    return o;
}

/* ---- IEnumWorkItems ---- */

static HRESULT enum_QueryInterface(EnumItems *self, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    if (guideq(iid, &IID_IUnknown) || guideq(iid, &IID_IEnumWorkItems)) {
        add_ref(&self->refs);
        *out = self;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}
static DWORD enum_AddRef(EnumItems *self) { return add_ref(&self->refs); }
static DWORD enum_Release(EnumItems *self)
{
    int r = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    if (r == 0) {
        for (int i = 0; i < self->count; i++) free(self->names[i]);
        free(self->names);
        free(self);
    }
    return r;
}
/* Gives the next names as job file names ("name.job"), in a malloc'd array of malloc'd strings. */
static HRESULT enum_Next(EnumItems *self, DWORD wanted, WCHAR ***names, DWORD *fetched)
{
    if (!names || (!fetched && wanted != 1)) return E_INVALIDARG;
    DWORD n = 0;
    *names = NULL;
    LOCK();
    DWORD left = (DWORD)(self->count - self->pos);
    DWORD take = wanted < left ? wanted : left;
    if (take && (*names = calloc(take, sizeof(WCHAR *)))) {
        for (; n < take; n++) {
            const WCHAR *src = self->names[self->pos + n];
            size_t len = wlen(src);
            WCHAR *s = malloc((len + 5) * sizeof(WCHAR));
            if (!s) break;
            memcpy(s, src, len * sizeof(WCHAR));
            memcpy(s + len, u".job", 5 * sizeof(WCHAR));
            (*names)[n] = s;
        }
        self->pos += n;
        if (n == 0) { free(*names); *names = NULL; }
    }
    UNLOCK();
    if (fetched) *fetched = n;
    if (take && n < take && n == 0) return E_OUTOFMEMORY;
    return n == wanted ? S_OK : S_FALSE;
}

static const void *enum_vtbl[] = {
    enum_QueryInterface, enum_AddRef, enum_Release, enum_Next,
    notimpl, notimpl, notimpl, /* Skip, Reset, Clone */
};

/* ---- ITaskScheduler ---- */

static WCHAR *local_computer(void)
{
    char host[256] = "\\\\";
    gethostname(host + 2, sizeof host - 3);
    host[sizeof host - 1] = 0;
    char *dot = strchr(host, '.');
    if (dot) *dot = 0;
    return wfromutf8(host);
}

static HRESULT sch_QueryInterface(Scheduler *self, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    if (guideq(iid, &IID_IUnknown) || guideq(iid, &IID_ITaskScheduler)) {
        add_ref(&self->refs);
        *out = self;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}
static DWORD sch_AddRef(Scheduler *self) { return add_ref(&self->refs); }
static DWORD sch_Release(Scheduler *self)
{
    int r = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    if (r == 0) { free(self->target); free(self); }
    return r;
}
/* Only this computer can be reached: NULL, "" or its name, with or without the leading "\\". */
static HRESULT sch_SetTargetComputer(Scheduler *self, const WCHAR *name)
{
    WCHAR *local = local_computer();
    if (!local) return E_OUTOFMEMORY;
    HRESULT hr = HR_BAD_NETPATH;
    if (!name || !name[0]) hr = S_OK;
    else {
        const WCHAR *bare = name;
        while (*bare == '\\') bare++;
        if (wnameeq(bare, local + 2)) hr = S_OK;
    }
    if (hr == S_OK) {
        LOCK();
        free(self->target);
        self->target = local;
        UNLOCK();
    } else free(local);
    return hr;
}
static HRESULT sch_GetTargetComputer(Scheduler *self, WCHAR **name)
{
    LOCK();
    HRESULT hr = get_string(self->target, name);
    UNLOCK();
    return hr;
}
static HRESULT sch_Enum(Scheduler *self, void **out)
{
    (void)self;
    if (!out) return E_POINTER;
    EnumItems *o = calloc(1, sizeof(EnumItems));
    if (!o) return E_OUTOFMEMORY;
    o->vtbl = enum_vtbl;
    o->refs = 1;
    LOCK();
    int n = 0;
    for (Entry *e = saved; e; e = e->next) n++;
    o->names = calloc(n ? n : 1, sizeof(WCHAR *));
    for (Entry *e = saved; o->names && e; e = e->next)
        if ((o->names[o->count] = wdup(e->name))) o->count++;
    UNLOCK();
    if (!o->names) { free(o); return E_OUTOFMEMORY; }
    *out = o;
    return S_OK;
}
static HRESULT hand_out(TaskObj *task, const GUID *iid, void **out)
{
    HRESULT hr = task_QueryInterface(task, iid, out);
    task_Release(task);
    return hr;
}
static HRESULT sch_Activate(Scheduler *self, const WCHAR *name, const GUID *iid, void **out)
{
    (void)self;
    if (!name || !iid || !out) return E_POINTER;
    *out = NULL;
    TaskObj *o = task_object(name);
    if (!o) return E_OUTOFMEMORY;
    LOCK();
    Entry *e = find_saved(name);
    HRESULT hr = !e ? HR_FILE_NOT_FOUND : data_copy(&o->d, &e->d) ? S_OK : E_OUTOFMEMORY;
    UNLOCK();
    if (hr != S_OK) { task_Release(o); return hr; }
    return hand_out(o, iid, out);
}
static HRESULT sch_Delete(Scheduler *self, const WCHAR *name)
{
    (void)self;
    if (!name) return E_INVALIDARG;
    HRESULT hr = HR_FILE_NOT_FOUND;
    LOCK();
    for (Entry **p = &saved; *p; p = &(*p)->next) {
        if (wnameeq((*p)->name, name)) {
            Entry *e = *p;
            *p = e->next;
            data_free(&e->d);
            free(e->name);
            free(e);
            hr = S_OK;
            break;
        }
    }
    UNLOCK();
    return hr;
}
static HRESULT sch_NewWorkItem(Scheduler *self, const WCHAR *name, const GUID *clsid, const GUID *iid, void **out)
{
    (void)self;
    if (!name || !clsid || !iid || !out) return E_POINTER;
    *out = NULL;
    if (!guideq(clsid, &CLSID_CTask)) return CLASS_E_CLASSNOTAVAILABLE;
    LOCK();
    int exists = find_saved(name) != NULL;
    UNLOCK();
    if (exists) return HR_FILE_EXISTS;
    TaskObj *o = task_object(name);
    if (!o) return E_OUTOFMEMORY;
    if (!data_init(&o->d)) { task_Release(o); return E_OUTOFMEMORY; }
    return hand_out(o, iid, out);
}

static const void *scheduler_vtbl[] = {
    sch_QueryInterface, sch_AddRef, sch_Release,
    sch_SetTargetComputer, sch_GetTargetComputer, sch_Enum, sch_Activate, sch_Delete, sch_NewWorkItem,
    notimpl, notimpl, /* AddWorkItem, IsOfType */
};

/* ---- entry point ---- */

HRESULT CoCreateInstance(const GUID *clsid, void *outer, DWORD context, const GUID *iid, void **out)
{
    (void)context;
    if (!clsid || !iid || !out) return E_POINTER;
    *out = NULL;
    if (outer) return CLASS_E_NOAGGREGATION;
    if (!guideq(clsid, &CLSID_CTaskScheduler)) return REGDB_E_CLASSNOTREG;
    Scheduler *o = calloc(1, sizeof(Scheduler));
    if (!o) return E_OUTOFMEMORY;
    o->vtbl = scheduler_vtbl;
    o->refs = 1;
    if (!(o->target = local_computer())) { free(o); return E_OUTOFMEMORY; }
    HRESULT hr = sch_QueryInterface(o, iid, out);
    sch_Release(o);
    return hr;
}
