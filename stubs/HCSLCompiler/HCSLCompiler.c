/* Stand-in for the native HCSL to ShaderLab compiler (HCSLCompiler.dll). It is no real compiler: it wraps the
   HCSL source and its libraries in a ShaderLab Shader block that keeps them, and logs what it was given. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *s_ShaderLab;

const char *CompileHCSL2Lab(const char *source, const char *filePath, const char **libSources, const char **libPaths,
                            int libCount, char *log, int logSize, int *shaderLabSize, int *logResult, int *result)
{
    free(s_ShaderLab);
    s_ShaderLab = NULL;
    *shaderLabSize = 0;
    *logResult = 1;
    if (source[strspn(source, " \t\r\n")] == '\0')
    {
        snprintf(log, logSize, "%s: error: the HCSL source is empty", filePath);
        *result = 0;
        return NULL;
    }

    /* the shader is named after the file, without its folder and extension */
    const char *name = filePath;
    for (const char *c = filePath; *c; c++)
        if (*c == '/' || *c == '\\')
            name = c + 1;
    const char *dot = strrchr(name, '.');
    int nameLength = dot ? (int)(dot - name) : (int)strlen(name);

    size_t size = strlen(source) + strlen(filePath) + nameLength + 64;
    for (int i = 0; i < libCount; i++)
        size += strlen(libSources[i]) + strlen(libPaths[i]) + 32;
    s_ShaderLab = malloc(size);
    char *end = s_ShaderLab + sprintf(s_ShaderLab, "Shader \"%.*s\"\n{\n", nameLength, name);
    for (int i = 0; i < libCount; i++)
        end += sprintf(end, "// library: %s\n%s\n", libPaths[i], libSources[i]);
    end += sprintf(end, "// source: %s\n%s\n}\n", filePath, source);
    *shaderLabSize = (int)(end - s_ShaderLab);

    snprintf(log, logSize, "%s: compiled with %d libraries", filePath, libCount);
    *result = 1;
    return s_ShaderLab;
}
