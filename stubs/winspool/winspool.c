/*
 * Stand-in for the Windows spooler API (winspool.drv), which no Linux package has: only the
 * functions that PrinterHelper.SendStringToPrinter calls. Built as libwinspool.Drv.so, which Mono
 * loads for a DllImport of "winspool.Drv". Each document's bytes are appended to a file named
 * after the printer, in the folder that WINSPOOL_DIR names, or else the working folder.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    char *pDocName;
    char *pOutputFile;
    char *pDatatype;
} DOC_INFO_1A;

typedef struct {
    char path[4096];
    FILE *doc;
} PRINTER;

int OpenPrinterA(const char *name, PRINTER **printer, void *defaults)
{
    const char *dir = getenv("WINSPOOL_DIR");
    PRINTER *p;

    (void) defaults;
    if (name == NULL || *name == '\0' || strchr(name, '/') != NULL) {
        errno = ENOENT;
        return 0;
    }
    p = calloc(1, sizeof(PRINTER));
    if (p == NULL)
        return 0;
    snprintf(p->path, sizeof(p->path), "%s/%s", dir != NULL && *dir != '\0' ? dir : ".", name);
    *printer = p;
    return 1;
}

int StartDocPrinterA(PRINTER *p, int level, DOC_INFO_1A *info)
{
    (void) level;
    (void) info;
    if (p == NULL || p->doc != NULL)
        return 0;
    p->doc = fopen(p->path, "ab");
    return p->doc != NULL;
}

int StartPagePrinter(PRINTER *p)
{
    return p != NULL && p->doc != NULL;
}

int WritePrinter(PRINTER *p, const void *bytes, int count, int *written)
{
    if (p == NULL || p->doc == NULL || count < 0)
        return 0;
    *written = (int) fwrite(bytes, 1, (size_t) count, p->doc);
    return *written == count;
}

int EndPagePrinter(PRINTER *p)
{
    return p != NULL && p->doc != NULL && fflush(p->doc) == 0;
}

int EndDocPrinter(PRINTER *p)
{
    int ok;

    if (p == NULL || p->doc == NULL)
        return 0;
    ok = fclose(p->doc) == 0;
    p->doc = NULL;
    return ok;
}

int ClosePrinter(PRINTER *p)
{
    if (p == NULL)
        return 0;
    if (p->doc != NULL)
        fclose(p->doc);
    free(p);
    return 1;
}
