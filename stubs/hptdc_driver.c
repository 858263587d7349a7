/*
 * Stand-in for the HPTDC board driver, libhptdc_driver.so: the real one drives TDC boards that
 * can't be had here. It emulates two boards that measure nothing, and keeps the driver's state,
 * parameters, serial numbers and flash flags, so that talrano's HPTDCManager runs on it.
 * hptdc_driver.targets builds it with gcc next to the program that loads it.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* HPTDCManager's STATE_ constants. */
enum { STATE_NOT_CONFIGURED = 1, STATE_CONFIGURED, STATE_RUNNING, STATE_PAUSED, STATE_SHUTDOWN };
/* Bits of a board's status register. */
enum { STATUS_PRESENT = 1, STATUS_CONFIGURED = 2, STATUS_RUNNING = 4, STATUS_FLASH_VALID = 8 };
enum { BOARDS = 2, CHANNELS = 8, TABLE_SIZE = 1024, FIFO_SIZE = 256, BUFFER_SIZE = 1 << 16 };
#define DRIVER_VERSION 0x010000

/* One board's record; the same layout as TDCInfo in NativeMethods.cs. */
typedef struct {
    int32_t index, channelStart, channelCount, highResChannelCount, highResChannelStart,
        lowResChannelCount, lowResChannelStart;
    double resolution;
    int32_t serialNumber, version, fifoSize;
    int32_t INLCorrection[TABLE_SIZE];
    int16_t DNLData[TABLE_SIZE];
    uint8_t flashValid, boardConfiguration;
    int32_t bufferSize;
} TDCInfo;

typedef struct Parameter {
    struct Parameter *next;
    char *key, *value;
} Parameter;

typedef struct {
    int32_t state; /* first, where the C# struct TDCManager reads it */
    int32_t maxDevices, deviceCount;
    uint32_t serialNumber[BOARDS];
    uint8_t flashValid[BOARDS];
    Parameter *parameters;
    TDCInfo *info; /* the record GetTDCInfo filled last */
} TDCManager;

_Static_assert(sizeof(TDCManager) <= 172, "HPTDCManager allocates 172 bytes for the driver object");

void *New(uint32_t size) { return calloc(1, size); }

void Delete(void *memory) { free(memory); }

/* vendorId and deviceId name the PCI boards to look for; the emulated boards are always found. */
TDCManager *ConstructTDCManager(TDCManager *m, int vendorId, int deviceId)
{
    (void)vendorId;
    (void)deviceId;
    memset(m, 0, sizeof *m);
    m->state = STATE_NOT_CONFIGURED;
    m->maxDevices = BOARDS;
    return m;
}

void ReconfigureBoards(TDCManager *m)
{
    m->deviceCount = m->maxDevices < BOARDS ? m->maxDevices : BOARDS;
    m->state = STATE_CONFIGURED;
}

void Start(TDCManager *m) { m->state = STATE_RUNNING; }
void Continue(TDCManager *m) { m->state = STATE_RUNNING; }
void Pause(TDCManager *m) { m->state = STATE_PAUSED; }
void Stop(TDCManager *m) { m->state = STATE_CONFIGURED; }
void SetMaxDevices(TDCManager *m, int deviceCount) { m->maxDevices = deviceCount; }
int GetDriverVersion(TDCManager *m) { (void)m; return DRIVER_VERSION; }

/* The emulated boards measure nothing, so their hit buffers are always empty. */
void ClearBuffer(TDCManager *m) { (void)m; }

void SetTDCSerialNumber(TDCManager *m, int index, uint32_t serialNumber)
{
    if (index >= 0 && index < BOARDS)
        m->serialNumber[index] = serialNumber;
}

void WriteConfigFlash(TDCManager *m)
{
    for (int i = 0; i < m->deviceCount; i++)
        m->flashValid[i] = 1;
}

int64_t GetStatus(TDCManager *m, int index)
{
    if (index < 0 || index >= m->deviceCount)
        return 0;
    int64_t status = STATUS_PRESENT;
    if (m->state >= STATE_CONFIGURED && m->state <= STATE_PAUSED)
        status |= STATUS_CONFIGURED;
    if (m->state == STATE_RUNNING)
        status |= STATUS_RUNNING;
    if (m->flashValid[index])
        status |= STATUS_FLASH_VALID;
    return status;
}

TDCInfo *GetTDCInfo(TDCManager *m, int index)
{
    if (index < 0 || index >= m->deviceCount)
        return NULL;
    if (!m->info)
        m->info = malloc(sizeof *m->info);
    TDCInfo *info = m->info;
    /* Zero correction tables: an emulated board has no nonlinearity. */
    memset(info, 0, sizeof *info);
    info->index = index;
    info->channelStart = info->highResChannelStart = index * CHANNELS;
    info->channelCount = info->highResChannelCount = CHANNELS;
    info->lowResChannelStart = info->channelStart + CHANNELS;
    info->resolution = 25000.0 / TABLE_SIZE; /* picoseconds a bin */
    info->serialNumber = (int32_t)m->serialNumber[index];
    info->version = 1;
    info->fifoSize = FIFO_SIZE;
    info->flashValid = m->flashValid[index];
    info->bufferSize = BUFFER_SIZE;
    return info;
}

static Parameter *find(TDCManager *m, const char *key)
{
    Parameter *p = m->parameters;
    while (p && strcmp(p->key, key))
        p = p->next;
    return p;
}

void SetParameterValue(TDCManager *m, const char *key, const char *value)
{
    Parameter *p = find(m, key);
    if (!p) {
        p = calloc(1, sizeof *p);
        p->key = strdup(key);
        p->next = m->parameters;
        m->parameters = p;
    }
    free(p->value);
    p->value = strdup(value);
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s))
        s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = 0;
    return s;
}

/* Sets one "key=value" line; a line without '=' or starting with '#' sets nothing. */
void SetParameter(TDCManager *m, const char *line)
{
    char *copy = strdup(line), *key = trim(copy), *eq = strchr(key, '=');
    if (*key != '#' && eq) {
        *eq = 0;
        SetParameterValue(m, trim(key), trim(eq + 1));
    }
    free(copy);
}

void ReadConfigurationString(TDCManager *m, const char *config)
{
    char *copy = strdup(config), *rest;
    for (char *line = strtok_r(copy, "\n", &rest); line; line = strtok_r(NULL, "\n", &rest))
        SetParameter(m, line);
    free(copy);
}

int ReadConfigurationFile(TDCManager *m, const char *filename)
{
    char line[1024];
    FILE *f = fopen(filename, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f))
        SetParameter(m, line);
    fclose(f);
    return 1;
}

const char *GetParameter(TDCManager *m, const char *key)
{
    Parameter *p = find(m, key);
    return p ? p->value : "";
}

void Cleanup(TDCManager *m)
{
    while (m->parameters) {
        Parameter *p = m->parameters;
        m->parameters = p->next;
        free(p->key);
        free(p->value);
        free(p);
    }
    free(m->info);
    m->info = NULL;
    m->deviceCount = 0;
    m->state = STATE_SHUTDOWN;
}
