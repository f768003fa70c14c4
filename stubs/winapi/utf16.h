/*
 * Part of stubs/winapi, the stand-in for Windows libraries on Linux (Mono): turns the UTF-16
 * strings that Mono hands to CharSet.Unicode imports into UTF-8.
 */
#ifndef WINAPI_STANDIN_UTF16_H
#define WINAPI_STANDIN_UTF16_H

#include <stdint.h>
#include <stdlib.h>

/* Returns a malloc'ed UTF-8 copy of a NUL-terminated UTF-16 string, or NULL. */
static char *utf16_to_utf8(const uint16_t *text)
{
    size_t length = 0;
    if (text == NULL)
        return NULL;
    while (text[length] != 0)
        length++;

    char *result = malloc(length * 3 + 1);
    char *out = result;
    if (result == NULL)
        return NULL;

    for (size_t i = 0; i < length; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xF0 | (c >> 18));
            *out++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return result;
}

#endif
