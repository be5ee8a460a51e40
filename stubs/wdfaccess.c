/* Stand-in for the recorder maker's WDF access library (DL850E.dll, DL950.dll, DL350.dll):
   the 18 functions WDFFileAccess binds, over a simple layout of its own, not a real recorder's.
   Built by stubs.targets once for each library name.
   Layout, little-endian, packed; strings NUL-padded ASCII:
     offset 0: 32 bytes not read; 32: char[8] model name; 40: uint32 trace count T; 44: uint32 blocks per trace B;
     48: T x B records (trace by trace, block by block), each a Record below followed by
         size samples of 2 bytes (data types 0x1?) or 4 bytes (0x2?). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { OK = 0, ERR_InvalidHandle = 1, ERR_Open = 100, ERR_NotDualCap = 105,
       ERR_UnknownFormat = 201, ERR_ParamBoundary = 300 };

#pragma pack(push, 1)
typedef struct
{
    char name[17], vUnit[17], hUnit[17], date[33], time[33];
    double hResolution, hOffset, vResolution, vOffset;
    int32_t vDataType, illegalEnabled;
    double illegalValue;
    int64_t size;
} Record;
#pragma pack(pop)

typedef struct /* WDFAccessParam64, in the C# struct's sequential layout */
{
    uint32_t version, trace, block;
    int64_t start, count, ppRate;
    int32_t waveType, dataType;
    int64_t cntOut;
    char *dst;
    int32_t box, compMode, rsv[4];
} AccessParam;

typedef struct
{
    char *bytes;
    uint32_t traces, blocks;
    Record **records;
} File;

static int width(const Record *r)
{
    return (r->vDataType & 0xF0) == 0x20 ? 4 : 2;
}

static int find(File *f, uint32_t trace, uint32_t block, Record **r)
{
    if (!f) return ERR_InvalidHandle;
    if (trace >= f->traces || block >= f->blocks) return ERR_ParamBoundary;
    *r = f->records[trace * f->blocks + block];
    return OK;
}

int WdfCloseFile(File **handle)
{
    if (!*handle) return ERR_InvalidHandle;
    free((*handle)->records);
    free((*handle)->bytes);
    free(*handle);
    *handle = 0;
    return OK;
}

int WdfOpenFileEx(File **handle, const char *fileName, uint32_t mode)
{
    if (mode == 1) return ERR_NotDualCap;
    FILE *fp = fopen(fileName, "rb");
    if (!fp) return ERR_Open;
    File *f = *handle = calloc(1, sizeof(File));
    fseek(fp, 0, SEEK_END);
    long length = ftell(fp);
    rewind(fp);
    f->bytes = length > 0 ? malloc(length) : 0;
    long got = f->bytes ? (long)fread(f->bytes, 1, length, fp) : 0;
    fclose(fp);
    int e = got != length ? ERR_Open : length < 48 ? ERR_UnknownFormat : OK;
    if (e == OK)
    {
        memcpy(&f->traces, f->bytes + 40, 4);
        memcpy(&f->blocks, f->bytes + 44, 4);
        uint64_t count = (uint64_t)f->traces * f->blocks;
        if (count > (uint64_t)length / sizeof(Record)) e = ERR_UnknownFormat;
        else f->records = calloc(count + 1, sizeof(Record *));
        long pos = 48;
        for (uint64_t i = 0; i < count && e == OK; i++)
        {
            Record *r = (Record *)(f->bytes + pos);
            long left = length - pos - (long)sizeof(Record);
            if (left < 0 || r->size < 0 || left / width(r) < r->size) e = ERR_UnknownFormat;
            else
            {
                f->records[i] = r;
                pos += sizeof(Record) + r->size * width(r);
            }
        }
    }
    if (e != OK) WdfCloseFile(handle);
    return e;
}

int WdfGetTraceNumber(File *f, uint32_t *traceNumber)
{
    if (!f) return ERR_InvalidHandle;
    *traceNumber = f->traces;
    return OK;
}

int WdfGetTraceBlockNumber(File *f, uint32_t trace, uint32_t *blockNumber)
{
    if (!f) return ERR_InvalidHandle;
    if (trace >= f->traces) return ERR_ParamBoundary;
    *blockNumber = f->blocks;
    return OK;
}

#define STRING_GETTER(fn, field) \
    int fn(File *f, uint32_t trace, uint32_t block, char *out) \
    { \
        Record *r; \
        int e = find(f, trace, block, &r); \
        if (e == OK) { memcpy(out, r->field, sizeof r->field); out[sizeof r->field] = 0; } \
        return e; \
    }

#define VALUE_GETTER(fn, type, field) \
    int fn(File *f, uint32_t trace, uint32_t block, type *out) \
    { \
        Record *r; \
        int e = find(f, trace, block, &r); \
        if (e == OK) *out = r->field; \
        return e; \
    }

STRING_GETTER(WdfGetHUnit, hUnit)
STRING_GETTER(WdfGetVUnit, vUnit)
STRING_GETTER(WdfGetDate, date)
STRING_GETTER(WdfGetTime, time)
static STRING_GETTER(WdfGetTraceNameOfBlock, name)
VALUE_GETTER(WdfGetHResolution, double, hResolution)
VALUE_GETTER(WdfGetHOffset, double, hOffset)
VALUE_GETTER(WdfGetVResolution, double, vResolution)
VALUE_GETTER(WdfGetVOffset, double, vOffset)
VALUE_GETTER(WdfGetVDataType, int32_t, vDataType)
VALUE_GETTER(WdfGetBlockSize64, int64_t, size)
VALUE_GETTER(WdfGetVIllegalData, double, illegalValue)
static VALUE_GETTER(WdfIsEnabledVIllegalDataOfBlock, int32_t, illegalEnabled)

int WdfGetTraceName(File *f, uint32_t trace, char *traceName)
{
    return WdfGetTraceNameOfBlock(f, trace, 0, traceName);
}

int WdfIsEnabledVIllegalData(File *f, uint32_t trace, int32_t *enable)
{
    return WdfIsEnabledVIllegalDataOfBlock(f, trace, 0, enable);
}

int WdfGetScaleWave64(File *f, AccessParam *param)
{
    Record *r;
    int e = find(f, param->trace, param->block, &r);
    if (e != OK) return e;
    if (param->start < 0 || param->start > r->size || param->count < 0) return ERR_ParamBoundary;
    int64_t n = r->size - param->start < param->count ? r->size - param->start : param->count;
    memcpy(param->dst, (char *)(r + 1) + param->start * width(r), n * width(r));
    param->cntOut = n;
    return OK;
}
