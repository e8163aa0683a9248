/*
 * Stand-in for the Windows kernel32 call that InstEx07 makes: WritePrivateProfileString.
 * Built into bin/libkernel32.so, where Mono's DllImport("kernel32") finds it. It creates or
 * updates "key=value" in "[section]" of an INI file; backslashes in the path are taken as
 * folder separators. Returns non-zero on success, 0 on failure.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static int is_section(const char *line, const char *section)
{
    size_t n = strlen(section);
    return line[0] == '[' && strncasecmp(line + 1, section, n) == 0 && line[n + 1] == ']';
}

static int is_key(const char *line, const char *key)
{
    size_t n = strlen(key);
    return strncasecmp(line, key, n) == 0 && line[n] == '=';
}

int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char path[4096], line[4096];
    char *out = NULL;
    size_t len = 0;
    FILE *mem, *f;
    int in_sect = 0, found_sect = 0, done = 0;

    if (section == NULL || key == NULL || val == NULL || file == NULL || strlen(file) >= sizeof(path))
        return 0;
    strcpy(path, file);
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';

    mem = open_memstream(&out, &len);
    if ((f = fopen(path, "r")) != NULL) {
        while (fgets(line, sizeof(line), f) != NULL) {
            if (line[0] == '[') {
                /* Leaving our section without the key: add it at the section's end. */
                if (in_sect && !done) {
                    fprintf(mem, "%s=%s\n", key, val);
                    done = 1;
                }
                in_sect = is_section(line, section);
                found_sect |= in_sect;
            } else if (in_sect && !done && is_key(line, key)) {
                fprintf(mem, "%s=%s\n", key, val);
                done = 1;
                continue;
            }
            fputs(line, mem);
        }
        fclose(f);
    }
    if (!done) {
        if (!found_sect)
            fprintf(mem, "[%s]\n", section);
        fprintf(mem, "%s=%s\n", key, val);
    }
    fclose(mem);

    if ((f = fopen(path, "w")) == NULL) {
        free(out);
        return 0;
    }
    done = fwrite(out, 1, len, f) == len;
    free(out);
    return (fclose(f) == 0 && done) ? 1 : 0;
}
