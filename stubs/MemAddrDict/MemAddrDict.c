/*
 * Stand-in for the vendor's native address dictionary (MemAddrDict.dll), built into
 * bin/libMemAddrDict.so. A dictionary is a list of e-mail addresses, matched without regard to
 * case. Besides plain addresses it holds the wildcard forms of the configuration dialogs:
 * "*@domain" (anyone at domain) and "*@*.domain" (anyone at a subdomain of domain).
 * Strings arrive as BSTRs: NUL-terminated UTF-16. Every call returns 0 on success.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <ctype.h>

typedef struct {
    char *header;
    char **addrs;
    size_t count;
} MemDict;

/* UTF-16 to lower-case UTF-8. */
static char *from_bstr(const uint16_t *bstr)
{
    size_t n = 0, o = 0;
    char *out;

    while (bstr[n])
        n++;
    if ((out = malloc(n * 3 + 1)) == NULL)
        return NULL;
    for (size_t i = 0; i < n; i++) {
        unsigned c = bstr[i];
        if (c < 0x80) {
            out[o++] = (char)tolower((int)c);
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = '\0';
    return out;
}

static int has(const MemDict *d, const char *s)
{
    for (size_t i = 0; i < d->count; i++)
        if (strcmp(d->addrs[i], s) == 0)
            return 1;
    return 0;
}

uint32_t MemDictInit(const uint16_t *header, MemDict **out)
{
    MemDict *d = calloc(1, sizeof(MemDict));

    *out = NULL;
    if (d == NULL || header == NULL || (d->header = from_bstr(header)) == NULL) {
        free(d);
        return 1;
    }
    *out = d;
    return 0;
}

uint32_t MemDictClose(MemDict *d)
{
    if (d == NULL)
        return 1;
    for (size_t i = 0; i < d->count; i++)
        free(d->addrs[i]);
    free(d->addrs);
    free(d->header);
    free(d);
    return 0;
}

uint32_t MemDictAdd(MemDict *d, const uint16_t *addr)
{
    char *s, **grown;

    if (d == NULL || addr == NULL || (s = from_bstr(addr)) == NULL)
        return 1;
    if (has(d, s)) {
        free(s);
        return 0;
    }
    if ((grown = realloc(d->addrs, (d->count + 1) * sizeof(char *))) == NULL) {
        free(s);
        return 1;
    }
    d->addrs = grown;
    d->addrs[d->count++] = s;
    return 0;
}

uint32_t MemDictFind(MemDict *d, const uint16_t *addr, uint32_t *found)
{
    char *s, *dom, *key;

    *found = 0;
    if (d == NULL || addr == NULL || (s = from_bstr(addr)) == NULL)
        return 1;
    if (has(d, s)) {
        *found = 1;
    } else if ((dom = strrchr(s, '@')) != NULL && (key = malloc(strlen(dom) + 4)) != NULL) {
        dom++;
        sprintf(key, "*@%s", dom);
        *found = has(d, key);
        /* "*@*.b.c" takes a.b.c and x.a.b.c, but not b.c itself. */
        for (char *p = strchr(dom, '.'); !*found && p != NULL; p = strchr(p + 1, '.')) {
            sprintf(key, "*@*%s", p);
            *found = has(d, key);
        }
        free(key);
    }
    free(s);
    return 0;
}

uint32_t MemDictTrace(MemDict *d)
{
    if (d == NULL)
        return 1;
    fprintf(stderr, "MemAddrDict '%s': %zu entries\n", d->header, d->count);
    for (size_t i = 0; i < d->count; i++)
        fprintf(stderr, "  %s\n", d->addrs[i]);
    return 0;
}
