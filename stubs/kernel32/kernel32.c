/*
 * Stand-in for the Windows kernel32 functions that the program calls through DllImport, for
 * Mono on Linux (mapped to this library by a dllmap): the INI file functions, reading and
 * writing real INI files, and the system information functions.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* Reads the whole file into a new buffer, or an empty one when there is none. */
static char *read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    long size = 0;
    char *text;
    if (f != NULL && fseek(f, 0, SEEK_END) == 0) {
        size = ftell(f);
        rewind(f);
    }
    text = calloc((size_t)(size > 0 ? size : 0) + 1, 1);
    if (f != NULL) {
        if (size > 0 && fread(text, 1, (size_t)size, f) != (size_t)size)
            text[0] = '\0';
        fclose(f);
    }
    return text;
}

/* Copies a line without its end and the white space around it. */
static void trimmed(const char *start, const char *end, char *out, size_t out_size)
{
    size_t n;
    while (start < end && (*start == ' ' || *start == '\t'))
        start++;
    while (end > start && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r'))
        end--;
    n = (size_t)(end - start) < out_size - 1 ? (size_t)(end - start) : out_size - 1;
    memcpy(out, start, n);
    out[n] = '\0';
}

/*
 * Finds the line "key=value" of the section. Returns the start of that line (or of the line
 * after the section's last one, when the key is missing) and sets *section_found.
 */
static const char *find_key(const char *text, const char *section, const char *key,
                            int *section_found, const char **value, const char **line_end)
{
    const char *p = text, *insert_at = NULL;
    int in_section = 0;
    char line[1024];
    *section_found = 0;
    *value = NULL;
    while (*p) {
        const char *end = strchr(p, '\n');
        const char *next = end ? end + 1 : p + strlen(p);
        trimmed(p, end ? end : next, line, sizeof line);
        if (line[0] == '[') {
            char *close = strchr(line, ']');
            if (in_section)
                return insert_at ? insert_at : p;
            if (close != NULL) {
                *close = '\0';
                in_section = strcasecmp(line + 1, section) == 0;
                *section_found |= in_section;
            }
        } else if (in_section) {
            char *eq = strchr(line, '=');
            if (line[0] != '\0')
                insert_at = next;
            if (eq != NULL && key != NULL) {
                const char *k_end = eq;
                while (k_end > line && (k_end[-1] == ' ' || k_end[-1] == '\t'))
                    k_end--;
                if ((size_t)(k_end - line) == strlen(key) && strncasecmp(line, key, strlen(key)) == 0) {
                    *value = strchr(p, '=') + 1;
                    *line_end = end ? end : next;
                    return p;
                }
            }
        }
        p = next;
    }
    return in_section && insert_at ? insert_at : p;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char *text = read_all(path);
    const char *value, *line_end = NULL;
    int found;
    if (size <= 0) {
        free(text);
        return 0;
    }
    find_key(text, section ? section : "", key, &found, &value, &line_end);
    if (value != NULL)
        trimmed(value, line_end, ret, (size_t)size);
    else
        trimmed(def ? def : "", (def ? def : "") + strlen(def ? def : ""), ret, (size_t)size);
    free(text);
    return (int)strlen(ret);
}

int64_t WritePrivateProfileString(const char *section, const char *key, const char *val,
                                  const char *path)
{
    char *text = read_all(path);
    const char *value, *line_end = NULL, *at;
    int found;
    FILE *f;
    if (section == NULL || key == NULL) {
        free(text);
        return 0;
    }
    at = find_key(text, section, key, &found, &value, &line_end);
    f = fopen(path, "wb");
    if (f == NULL) {
        free(text);
        return 0;
    }
    fwrite(text, 1, (size_t)(at - text), f);
    if (at > text && at[-1] != '\n')
        fputc('\n', f);
    if (!found)
        fprintf(f, "[%s]\n", section);
    if (val != NULL)
        fprintf(f, "%s=%s\n", key, val);
    if (value != NULL)
        at = *line_end ? line_end + 1 : line_end;
    fputs(at, f);
    fclose(f);
    free(text);
    return 1;
}

/* The SYSTEM_INFO layout that the program declares. */
typedef struct {
    uint16_t processor_architecture;
    uint16_t reserved;
    uint32_t page_size;
    void *minimum_application_address;
    void *maximum_application_address;
    uintptr_t active_processor_mask;
    uint32_t number_of_processors;
    uint32_t processor_type;
    uint32_t allocation_granularity;
    uint16_t processor_level;
    uint16_t processor_revision;
} system_info;

void GetNativeSystemInfo(system_info *info)
{
    long cpus = sysconf(_SC_NPROCESSORS_ONLN);
    memset(info, 0, sizeof *info);
#if defined(__x86_64__)
    info->processor_architecture = 9;
#elif defined(__i386__)
    info->processor_architecture = 0;
#elif defined(__aarch64__)
    info->processor_architecture = 12;
#else
    info->processor_architecture = 0xffff;
#endif
    info->page_size = (uint32_t)sysconf(_SC_PAGESIZE);
    info->allocation_granularity = 65536;
    info->number_of_processors = (uint32_t)(cpus > 0 ? cpus : 1);
    info->active_processor_mask = cpus >= 64 ? ~(uintptr_t)0 : (((uintptr_t)1 << info->number_of_processors) - 1);
}

void GetSystemInfo(system_info *info)
{
    GetNativeSystemInfo(info);
}
