/*
 * Stand-in of Windows' Comdlg32.dll file dialog, for WindowDll.GetOpenFileName. No dialog is shown:
 * the user's pick is the path in the environment variable COMDLG32_PICK. Without one the dialog
 * counts as cancelled; a path that does not fit the caller's buffer fails, as on Windows.
 */
#include <stdlib.h>
#include <string.h>

/* The fields of WindowDll.cs's OpenFileName, in its order, as .NET marshals it on Linux. */
struct OpenFileName
{
    int structSize;
    void *dlgOwner;
    void *instance;
    char *filter;
    char *customFilter;
    int maxCustFilter;
    int filterIndex;
    char *file;
    int maxFile;
};

int GetOpenFileName(struct OpenFileName *ofn)
{
    const char *pick = getenv("COMDLG32_PICK");
    if (pick == NULL || *pick == '\0' || ofn->file == NULL || strlen(pick) >= (size_t)ofn->maxFile)
    {
        return 0;
    }
    strcpy(ofn->file, pick);
    return 1;
}
