/*
 * Stand-in for the Windows Mobile shell library aygshell.dll, built as libaygshell.so, taking the
 * calls in the marshalled form the first commit's DllImports give under Mono (strings without a
 * CharSet as UTF-8; buffers the code reads or fills itself as UTF-16). Vibration records the state
 * asked for in the device log (devicelib.h). DMProcessConfigXML stores each provisioning document
 * in <root>/provisioning.log, one a line, and returns it as the result document (UTF-16, malloc'd:
 * the code releases it with coredll's free). GetOpenFileNameEx shows no dialog: the chosen file is
 * $DEVICELIB_OPEN_FILE; without it the user cancels.
 */
#include <stdint.h>
#include <string.h>
#include "devicelib.h"

/* s (UTF-8) as UTF-16 into out: at most max - 1 units and a 0, no surrogate pair split. */
static void to_utf16(const char *s, uint16_t *out, size_t max)
{
	const unsigned char *c = (const unsigned char *)s;
	size_t n = 0;
	while (*c) {
		uint32_t u = *c < 0x80 ? *c : *c < 0xE0 ? *c & 0x1F : *c < 0xF0 ? *c & 0x0F : *c & 0x07;
		for (c++; (*c & 0xC0) == 0x80; c++) u = u << 6 | (*c & 0x3F);
		if (n + (u >= 0x10000) + 1 >= max) break;
		if (u >= 0x10000) { out[n++] = 0xD800 + ((u - 0x10000) >> 10); u = 0xDC00 + (u & 0x3FF); }
		out[n++] = u;
	}
	out[n] = 0;
}

/* The default vibration (no pattern), until VibrateStop; S_OK. */
int Vibrate(int cvn, void *rgvn, uint32_t fRepeat, uint32_t dwTimeout)
{
	record("Vibrate on");
	return 0;
}

int VibrateStop(void)
{
	record("Vibrate off");
	return 0;
}

/* One level of amplitude and of frequency (the motor is on or off); 0 for another capability. */
int VibrateGetDeviceCaps(int caps)
{
	return caps == 0 || caps == 1 ? 1 : 0;
}

int DMProcessConfigXML(const char *pszWXMLin, int dwFlags, uint16_t **ppszwXMLout)
{
	char path[1024];
	FILE *store;
	make_dirs(device_root());
	snprintf(path, sizeof path, "%s/provisioning.log", device_root());
	if (!pszWXMLin || !(store = fopen(path, "a"))) return 87; /* ERROR_INVALID_PARAMETER */
	fprintf(store, "%s\n", pszWXMLin);
	fclose(store);
	*ppszwXMLout = malloc((strlen(pszWXMLin) + 1) * 2); /* no more UTF-16 units than UTF-8 bytes */
	to_utf16(pszWXMLin, *ppszwXMLout, strlen(pszWXMLin) + 1);
	return 0;
}

typedef struct {
	uint32_t lStructSize;
	void *hwndOwner, *hInstance;
	uint16_t *pszFilter, *lpstrCustomFilter;
	uint32_t nMaxCustFilter, nFilterIndex;
	uint16_t *pszFile;
	uint32_t maxFile;
	uint16_t *lpstrFileTitle;
	uint32_t nMaxFileTitle;
	uint16_t *pszInitialDir, *pszTitle;
	uint32_t flags;
	uint16_t nFileOffset, nFileExtension;
	uint16_t *lpstrDefExt;
	uint32_t lCustData;
	void *lpfnHook, *lpTemplateName;
	uint32_t dwSortOrder, ExFlags;
} OPENFILENAMEEX;

int GetOpenFileNameEx(OPENFILENAMEEX *ofnex)
{
	const char *file = getenv("DEVICELIB_OPEN_FILE");
	if (!file || !*file || !ofnex->pszFile || ofnex->maxFile == 0) return 0;
	to_utf16(file, ofnex->pszFile, ofnex->maxFile);
	return 1;
}
