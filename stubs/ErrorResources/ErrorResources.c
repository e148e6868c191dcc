/*
 * Stand-in for the native setup engine's ErrorResources.dll, which holds the engine's error
 * texts and is served by no registry. It exports the one function the setup UI calls,
 * GetErrorDescription, by that plain name. Every error type but 0 gets a plain description that
 * names the type and carries %s1, %s2, %s3 and %hr for the UI to fill.
 *
 * Build (Debian's gcc-mingw-w64-x86-64):
 *   x86_64-w64-mingw32-gcc -shared -o ErrorResources.dll ErrorResources.c
 */

#include <stdio.h>
#include <string.h>
#include <wchar.h>

#define E_FAIL_HRESULT ((int)0x80004005)
#define E_INSUFFICIENT_BUFFER_HRESULT ((int)0x8007007A)

/*
 * With no buffer, sets *size to the byte size of the UTF-16 text with its terminator. With a
 * buffer of at least that size, writes the text. Type 0 has no text, and the UI then falls back
 * to its generic message.
 */
__declspec(dllexport) int __stdcall GetErrorDescription(unsigned int errorTypeId, unsigned int *size, wchar_t *buffer)
{
    wchar_t text[256];
    int length;
    unsigned int textSize;

    if (errorTypeId == 0 || size == NULL)
    {
        return E_FAIL_HRESULT;
    }

    length = _snwprintf(text, 256, L"Setup error %u: %%s1 could not be completed in %%s2 (%%s3). Error code: %%hr.", errorTypeId);
    if (length < 0)
    {
        return E_FAIL_HRESULT;
    }
    textSize = (unsigned int)(length + 1) * sizeof(wchar_t);

    if (buffer == NULL)
    {
        *size = textSize;
        return 0;
    }

    if (*size < textSize)
    {
        return E_INSUFFICIENT_BUFFER_HRESULT;
    }

    memcpy(buffer, text, textSize);
    return 0;
}
