/*
 * Stand-in for the Windows Mobile system library coredll.dll, built as libcoredll.so.
 * It takes the calls the first commit's DllImports make, in the marshalled form each declaration
 * gives under Mono on 64-bit Linux (CharSet Ansi/Auto strings as UTF-8, strings the code copies
 * into Local* memory as UTF-16, structs laid out as declared), and does the plain work with POSIX:
 * stat, statvfs, posix_spawn, kill, malloc. Paths from the code use '\': they are translated.
 * Special folders live under $DEVICELIB_ROOT (default /tmp/devicelib), laid out as on the device.
 * A process handle is the process id. Where there is no such work (beep, LED, backlight event, idle
 * timer) the call records the device state asked for in the device log (devicelib.h); the LED
 * count is $DEVICELIB_LED_COUNT (default 1). Sounds play nothing. `free` is the C library's, found
 * through this library's own dependency on it: it releases what aygshell's DMProcessConfigXML
 * allocates.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/wait.h>
#include <unistd.h>
#include "devicelib.h"

extern char **environ;

typedef struct { uint32_t low, high; } FILETIME;
typedef struct {
	uint32_t fileAttributes;
	FILETIME creationTime, lastAccessTime, lastWriteTime;
	uint32_t fileSizeHigh, fileSizeLow;
} WIN32_FILE_ATTRIBUTE_DATA;
typedef struct {
	int cbSize, fMask;
	void *hwnd;
	uint16_t *lpVerb, *lpFile, *lpParameters, *lpDirectory;
	int nShow;
	void *hInstApp, *lpIDList, *lpClass;
	int hkeyClass, dwHotKey, hIcon;
	void *hProcess;
} SHELLEXECUTEINFO;
typedef struct {
	int cb;
	void *lpReserved, *lpDesktop, *lpTitle;
	int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
	short wShowWindow, cbReserved2;
	int lpReserved2, hStdInput, hStdOutput, hStdError;
} STARTUPINFO;
typedef struct { void *hProcess, *hThread; int dwProcessId, dwThreadId; } PROCESS_INFORMATION;

#define SEE_MASK_NOCLOSEPROCESS 0x40
#define LMEM_ZEROINIT 0x40
#define WAIT_TIMEOUT 0x102

/* A copy of a device path with '\' turned into '/'. */
static char *unix_path(const char *p_path)
{
	char *path = strdup(p_path ? p_path : ""), *c;
	for (c = path; *c; c++)
		if (*c == '\\') *c = '/';
	return path;
}

/* UTF-16 from Local* memory to a new UTF-8 string. */
static char *utf8(const uint16_t *s)
{
	size_t n = 0, i = 0;
	char *out, *o;
	if (!s) return NULL;
	while (s[n]) n++;
	o = out = malloc(n * 3 + 1);
	for (; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) *o++ = c;
		else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
		else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
	}
	*o = 0;
	return out;
}

static void *reap(void *pid)
{
	waitpid((pid_t)(intptr_t)pid, NULL, 0);
	return NULL;
}

/* Starts p_file with the words of the command line p_args ("..." groups words); 0 when it can't. */
static pid_t spawn(const char *p_file, const char *p_args, const char *p_dir)
{
	char *file = unix_path(p_file), *args = strdup(p_args ? p_args : ""), *argv[64], *c = args, *w;
	int argc = 0, quoted;
	pid_t pid = 0;
	pthread_t reaper;
	posix_spawn_file_actions_t actions;

	argv[argc++] = file;
	while (*c && argc < 63) {
		while (*c == ' ' || *c == '\t') c++;
		if (!*c) break;
		argv[argc++] = w = c;
		for (quoted = 0; *c && (quoted || (*c != ' ' && *c != '\t')); c++)
			if (*c == '"') quoted = !quoted;
			else *w++ = *c;
		if (*c) c++;
		*w = 0;
	}
	argv[argc] = NULL;
	posix_spawn_file_actions_init(&actions);
	if (p_dir) {
		char *dir = unix_path(p_dir);
		posix_spawn_file_actions_addchdir_np(&actions, dir);
		free(dir);
	}
	if (posix_spawn(&pid, file, &actions, NULL, argv, environ) != 0)
		pid = 0;
	else if (pthread_create(&reaper, NULL, reap, (void *)(intptr_t)pid) == 0)
		pthread_detach(reaper); /* the device has no zombies */
	posix_spawn_file_actions_destroy(&actions);
	free(file);
	free(args);
	return pid;
}

/* CSIDL values and where the folders are on the device. */
static const struct { int csidl; const char *path; } folders[] = {
	{ 0x02, "Windows/Start Menu/Programs" }, { 0x05, "My Documents" }, { 0x06, "Windows/Favorites" },
	{ 0x07, "Windows/StartUp" }, { 0x08, "Windows/Recent" }, { 0x0b, "Windows/Start Menu" },
	{ 0x10, "Windows/Desktop" }, { 0x14, "Windows/Fonts" }, { 0x1a, "Application Data" },
	{ 0x24, "Windows" }, { 0x26, "Program Files" },
};

int SHGetSpecialFolderPath(void *hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
	size_t i;
	for (i = 0; i < sizeof folders / sizeof folders[0]; i++)
		if (folders[i].csidl == nFolder) {
			snprintf(lpszPath, 260, "%s/%s", device_root(), folders[i].path);
			make_dirs(lpszPath); /* the device has its folders */
			return 1;
		}
	return 0;
}

int GetDiskFreeSpaceEx(const char *directoryName, int64_t *freeBytesAvailable, int64_t *totalBytes, int64_t *totalFreeBytes)
{
	struct statvfs fs;
	char *path = unix_path(directoryName);
	int ok = statvfs(path, &fs) == 0;
	free(path);
	if (!ok) return 0;
	*freeBytesAvailable = (int64_t)fs.f_bavail * fs.f_frsize;
	*totalBytes = (int64_t)fs.f_blocks * fs.f_frsize;
	*totalFreeBytes = (int64_t)fs.f_bfree * fs.f_frsize;
	return 1;
}

static FILETIME filetime(struct timespec t)
{
	uint64_t ticks = ((uint64_t)t.tv_sec + 11644473600ULL) * 10000000ULL + t.tv_nsec / 100;
	FILETIME ft = { (uint32_t)ticks, (uint32_t)(ticks >> 32) };
	return ft;
}

int GetFileAttributesEx(const char *path, int level, WIN32_FILE_ATTRIBUTE_DATA *dat)
{
	struct stat st;
	char *file = unix_path(path);
	int ok = stat(file, &st) == 0;
	free(file);
	if (!ok || level != 0) return 0;
	dat->fileAttributes = S_ISDIR(st.st_mode) ? 0x10 /* DIRECTORY */ : 0x80 /* NORMAL */;
	dat->creationTime = filetime(st.st_ctim);
	dat->lastAccessTime = filetime(st.st_atim);
	dat->lastWriteTime = filetime(st.st_mtim);
	dat->fileSizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
	dat->fileSizeLow = (uint32_t)st.st_size;
	return 1;
}

/* As on the device, the command line holds the arguments only. */
int CreateProcess(const char *imageName, const char *cmdLine, void *lpProcessAttributes, void *lpThreadAttributes,
	int boolInheritHandles, int dwCreationFlags, void *lpEnvironment, void *lpszCurrentDir,
	STARTUPINFO *si, PROCESS_INFORMATION *pi)
{
	pid_t pid = spawn(imageName, cmdLine, NULL);
	memset(pi, 0, sizeof *pi);
	pi->hProcess = (void *)(intptr_t)pid;
	pi->dwProcessId = pid;
	return pid != 0;
}

int ShellExecuteEx(SHELLEXECUTEINFO *lpExecInfo)
{
	char *file = utf8(lpExecInfo->lpFile), *args = utf8(lpExecInfo->lpParameters), *dir = utf8(lpExecInfo->lpDirectory);
	pid_t pid = file ? spawn(file, args, dir) : 0;
	free(file);
	free(args);
	free(dir);
	lpExecInfo->hInstApp = (void *)(intptr_t)(pid ? 33 : 2 /* SE_ERR_FNF */);
	if (pid && (lpExecInfo->fMask & SEE_MASK_NOCLOSEPROCESS)) lpExecInfo->hProcess = (void *)(intptr_t)pid;
	return pid != 0;
}

int CloseHandle(void *Handle)
{
	return 1;
}

int WaitForSingleObjectEx(void *hHandle, int dwMilliseconds, int bAlertable)
{
	if ((intptr_t)hHandle <= 0) return -1; /* WAIT_FAILED */
	for (int waited = 0; kill((pid_t)(intptr_t)hHandle, 0) == 0; waited += 10) {
		if (dwMilliseconds >= 0 && waited >= dwMilliseconds) return WAIT_TIMEOUT;
		usleep(10000);
	}
	return 0; /* WAIT_OBJECT_0 */
}

void *OpenProcess(int flags, int fInherit, int PID)
{
	return PID > 0 && (kill(PID, 0) == 0 || errno == EPERM) ? (void *)(intptr_t)PID : NULL;
}

int TerminateProcess(void *hProcess, uint32_t ExitCode)
{
	return (intptr_t)hProcess > 0 && kill((pid_t)(intptr_t)hProcess, SIGKILL) == 0;
}

void *LocalAlloc(unsigned uFlags, unsigned Bytes)
{
	return uFlags & LMEM_ZEROINIT ? calloc(1, Bytes) : malloc(Bytes);
}

void *LocalReAlloc(void *hMem, int uBytes, int fuFlags)
{
	return realloc(hMem, uBytes);
}

void *LocalFree(void *hMem)
{
	free(hMem);
	return NULL;
}

void *LocalLock(void *hMem)
{
	return hMem;
}

void MessageBeep(int type)
{
	record("MessageBeep %d", type);
}

typedef struct { uint32_t cLeds; } NLED_COUNT_INFO;
typedef struct {
	uint32_t LedNum;
	int32_t lCycleAdjust;
	int fAdjustTotalCycleTime, fAdjustOnTime, fAdjustOffTime, fMetaCycleOn, fMetaCycleOff;
} NLED_SUPPORTS_INFO;
typedef struct { int32_t LedNum, OffOnBlink, TotalCycleTime, OnTime, OffTime, MetaCycleOn, MetaCycleOff; } NLED_SETTINGS_INFO;

static int led_count(void)
{
	const char *count = getenv("DEVICELIB_LED_COUNT");
	return count && *count ? atoi(count) : 1;
}

/* Info 0 is the LED count; info 1 what an LED supports: on, off and blink, nothing adjustable. */
int NLedGetDeviceInfo(short nID, void *pOutput)
{
	if (nID == 0) {
		((NLED_COUNT_INFO *)pOutput)->cLeds = led_count();
		return 1;
	}
	if (nID == 1 && ((NLED_SUPPORTS_INFO *)pOutput)->LedNum < (uint32_t)led_count()) {
		*(NLED_SUPPORTS_INFO *)pOutput = (NLED_SUPPORTS_INFO){ ((NLED_SUPPORTS_INFO *)pOutput)->LedNum };
		return 1;
	}
	return 0;
}

int NLedSetDevice(short nID, NLED_SETTINGS_INFO *pOutput)
{
	static const char *states[] = { "off", "on", "blink" };
	if (nID != 2 || pOutput->LedNum < 0 || pOutput->LedNum >= led_count() || pOutput->OffOnBlink < 0 || pOutput->OffOnBlink > 2)
		return 0;
	record("LED %d %s", pOutput->LedNum, states[pOutput->OffOnBlink]);
	return 1;
}

void SystemIdleTimerReset(void)
{
	record("SystemIdleTimerReset");
}

/* Events live as long as the process; a named one is opened again by its name. Handle: slot + 1. */
#define MAX_EVENTS 64
static char *events[MAX_EVENTS];
static pthread_mutex_t events_lock = PTHREAD_MUTEX_INITIALIZER;

void *CreateEvent(void *lpEventAttributes, int bManualReset, int bInitialState, const char *lpName)
{
	int slot;
	pthread_mutex_lock(&events_lock);
	for (slot = 0; slot < MAX_EVENTS && events[slot] && !(lpName && strcmp(events[slot], lpName) == 0); slot++) ;
	if (slot < MAX_EVENTS && !events[slot]) events[slot] = strdup(lpName ? lpName : "");
	pthread_mutex_unlock(&events_lock);
	return slot < MAX_EVENTS ? (void *)(intptr_t)(slot + 1) : NULL;
}

/* ef: 1 EVENT_PULSE, 2 EVENT_RESET, 3 EVENT_SET. */
int EventModify(void *hEvent, int ef)
{
	static const char *changes[] = { "pulse", "reset", "set" };
	intptr_t slot = (intptr_t)hEvent - 1;
	if (slot < 0 || slot >= MAX_EVENTS || !events[slot] || ef < 1 || ef > 3) return 0;
	record("Event %s %s", events[slot], changes[ef - 1]);
	return 1;
}

int PlaySound(const char *szSound, void *hModule, int flags)
{
	return 1;
}

int sndPlaySound(const char *soundfilename, int type)
{
	return 1;
}
