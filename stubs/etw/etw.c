/* Stand-in of the ETW calls of advapi32.dll (mapped by a dllmap in Tvsu.exe.config): EventWrite
 * appends the text of each event (its UTF-16 data pieces) as a UTF-8 line to the file named by
 * $ETW_LOG, else /tmp/tvsu-etw.log. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct { uint64_t data; uint32_t size; uint32_t reserved; } event_data;

static uint64_t next_handle = 1;

int EventRegister(const void *provider, void *callback, void *context, uint64_t *handle)
{
    *handle = next_handle++;
    return 0;
}

int EventUnregister(uint64_t handle)
{
    return handle == 0 ? 6 : 0;
}

int EventWrite(uint64_t handle, const void *descriptor, uint32_t count, const event_data *data)
{
    const char *path = getenv("ETW_LOG");
    FILE *log;
    if (handle == 0)
        return 6; /* ERROR_INVALID_HANDLE */
    log = fopen(path ? path : "/tmp/tvsu-etw.log", "a");
    if (log == NULL)
        return 5; /* ERROR_ACCESS_DENIED */
    for (uint32_t i = 0; i < count; i++) {
        const uint16_t *text = (const uint16_t *)(uintptr_t)data[i].data;
        for (uint32_t j = 0; j < data[i].size / 2 && text[j] != 0; j++) {
            uint32_t c = text[j];
            if (c >= 0xD800 && c < 0xDC00 && j + 1 < data[i].size / 2)
                c = 0x10000 + ((c - 0xD800) << 10) + (text[++j] - 0xDC00);
            if (c < 0x80) fputc(c, log);
            else if (c < 0x800) { fputc(0xC0 | c >> 6, log); fputc(0x80 | (c & 0x3F), log); }
            else if (c < 0x10000) { fputc(0xE0 | c >> 12, log); fputc(0x80 | (c >> 6 & 0x3F), log); fputc(0x80 | (c & 0x3F), log); }
            else { fputc(0xF0 | c >> 18, log); fputc(0x80 | (c >> 12 & 0x3F), log); fputc(0x80 | (c >> 6 & 0x3F), log); fputc(0x80 | (c & 0x3F), log); }
        }
    }
    fputc('\n', log);
    fclose(log);
    return 0;
}
