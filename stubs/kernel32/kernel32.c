/*
 * Stand-in for kernel32's profile calls on Linux: a small replacement, not the Windows DLL.
 * It serves the two calls that KeyData makes through [DllImport("kernel32")],
 * WritePrivateProfileString and GetPrivateProfileString, and does their work on the INI file.
 * Built by kernel32.targets into libkernel32.so beside the program. Strings are UTF-8, taken as bytes.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Where a key stands in a file: its line, its value and the place a new key of its section goes. */
struct place
{
    long lineStart, lineEnd, valueStart, valueEnd, insertAt;
};

static char *read_file(const char *path, long *length)
{
    FILE *file = fopen(path, "rb");
    char *data = NULL;
    long size;
    *length = 0;
    if (!file)
        return NULL;
    if (fseek(file, 0, SEEK_END) == 0 && (size = ftell(file)) >= 0 && fseek(file, 0, SEEK_SET) == 0)
    {
        data = malloc(size + 1);
        *length = (long)fread(data, 1, size, file);
    }
    fclose(file);
    return data;
}

static void trim(const char **start, const char **end)
{
    while (*start < *end && (**start == ' ' || **start == '\t'))
        (*start)++;
    while (*end > *start && ((*end)[-1] == ' ' || (*end)[-1] == '\t' || (*end)[-1] == '\r'))
        (*end)--;
}

/* Whether the text from start to end, spaces around it ignored, is name, case ignored. */
static int same_name(const char *start, const char *end, const char *name)
{
    trim(&start, &end);
    return (size_t)(end - start) == strlen(name) && strncasecmp(start, name, end - start) == 0;
}

/* Returns 0 when the section is missing, 1 when it lacks the key, 2 when the key is found. */
static int find_key(const char *data, long length, const char *section, const char *key, struct place *found)
{
    int inSection = 0, result = 0;
    long position = 0;
    while (position < length)
    {
        const char *start = data + position;
        const char *newline = memchr(start, '\n', length - position);
        const char *end = newline ? newline : data + length;
        long next = newline ? newline - data + 1 : length;
        trim(&start, &end);
        if (start < end && *start == '[')
        {
            const char *close = memchr(start, ']', end - start);
            if (inSection)
                break;
            inSection = close && same_name(start + 1, close, section);
            if (inSection)
            {
                result = 1;
                found->insertAt = next;
            }
        }
        else if (inSection && start < end)
        {
            const char *equals = memchr(start, '=', end - start);
            found->insertAt = next;
            if (*start != ';' && equals && same_name(start, equals, key))
            {
                const char *value = equals + 1;
                trim(&value, &end);
                found->lineStart = position;
                found->lineEnd = next;
                found->valueStart = value - data;
                found->valueEnd = end - data;
                return 2;
            }
        }
        position = next;
    }
    return result;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    long length;
    char *data = read_file(path, &length);
    struct place found;
    int result = find_key(data, length, section, key, &found);
    long cut = result == 2 ? found.lineStart : result == 1 ? found.insertAt : length;
    long resume = result == 2 ? found.lineEnd : cut;
    FILE *file = fopen(path, "wb");
    int written = file != NULL;
    if (file)
    {
        fwrite(data, 1, cut, file);
        if (value)
        {
            if (cut > 0 && data[cut - 1] != '\n')
                fputc('\n', file);
            if (result == 0)
                fprintf(file, "[%s]\n", section);
            fprintf(file, "%s=%s\n", key, value);
        }
        fwrite(data + resume, 1, length - resume, file);
        written = fclose(file) == 0;
    }
    free(data);
    return written;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue, char *buffer, int size,
    const char *path)
{
    long length;
    char *data = read_file(path, &length);
    struct place found;
    const char *value = defaultValue ? defaultValue : "";
    long count = (long)strlen(value);
    if (data && find_key(data, length, section, key, &found) == 2)
    {
        value = data + found.valueStart;
        count = found.valueEnd - found.valueStart;
    }
    if (size <= 0)
        count = 0;
    else
    {
        if (count > size - 1)
            count = size - 1;
        memcpy(buffer, value, count);
        buffer[count] = '\0';
    }
    free(data);
    return (int)count;
}
