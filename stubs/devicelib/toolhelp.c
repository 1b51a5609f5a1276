/*
 * Stand-in for the Windows Mobile library toolhelp.dll, built as libtoolhelp.so: the process list
 * of a snapshot, read from /proc. Process32First/Next fill the caller's PROCESSENTRY32 bytes as the
 * first commit's Process.cs reads them (process id at 8, threads at 20, parent at 24, the name in
 * UTF-16 at 36, 564 bytes in all); the name is the one in /proc/<pid>/comm.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_SNAPSHOTS 16

typedef struct { int count, next; int pids[]; } Snapshot;

/* Handles are small numbers, as on the device: slot + 1. */
static Snapshot *snapshots[MAX_SNAPSHOTS];

void *CreateToolhelp32Snapshot(uint32_t flags, uint32_t processid)
{
	DIR *proc = opendir("/proc");
	struct dirent *entry;
	Snapshot *snap;
	int slot, size = 256;

	for (slot = 0; slot < MAX_SNAPSHOTS && snapshots[slot]; slot++) ;
	if (!proc || slot == MAX_SNAPSHOTS) {
		if (proc) closedir(proc);
		return (void *)-1; /* INVALID_HANDLE_VALUE */
	}
	snap = calloc(1, sizeof(Snapshot) + size * sizeof(int));
	while ((entry = readdir(proc)) != NULL) {
		if (!isdigit((unsigned char)entry->d_name[0])) continue;
		if (snap->count == size) snap = realloc(snap, sizeof(Snapshot) + (size *= 2) * sizeof(int));
		snap->pids[snap->count++] = atoi(entry->d_name);
	}
	closedir(proc);
	snapshots[slot] = snap;
	return (void *)(intptr_t)(slot + 1);
}

int CloseToolhelp32Snapshot(void *handle)
{
	intptr_t slot = (intptr_t)handle - 1;
	if (slot < 0 || slot >= MAX_SNAPSHOTS || !snapshots[slot]) return 0;
	free(snapshots[slot]);
	snapshots[slot] = NULL;
	return 1;
}

/* Fills pe from the next process of the snapshot that still runs; 0 at the end. */
static int fill(void *handle, uint8_t *pe)
{
	intptr_t slot = (intptr_t)handle - 1;
	Snapshot *snap = slot >= 0 && slot < MAX_SNAPSHOTS ? snapshots[slot] : NULL;
	char path[64], name[260], stat[512], *fields;
	uint32_t pid, threads, parent;
	char state;
	FILE *f;

	while (snap && snap->next < snap->count) {
		pid = snap->pids[snap->next++];
		snprintf(path, sizeof path, "/proc/%u/stat", pid);
		if (!(f = fopen(path, "r"))) continue;
		stat[fread(stat, 1, sizeof stat - 1, f)] = 0;
		fclose(f);
		/* after "pid (comm) ": state, ppid, ... field 20 is num_threads; an exited process is not listed */
		if (!(fields = strrchr(stat, ')')) || sscanf(fields + 2, "%c %u %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %u",
			&state, &parent, &threads) != 3 || state == 'Z') continue;
		snprintf(path, sizeof path, "/proc/%u/comm", pid);
		if (!(f = fopen(path, "r"))) continue;
		name[fread(name, 1, sizeof name - 1, f)] = 0;
		fclose(f);
		name[strcspn(name, "\n")] = 0;

		memset(pe + 4, 0, 564 - 4);
		pe[4] = 1; /* cntUsage */
		memcpy(pe + 8, &pid, 4);
		memcpy(pe + 20, &threads, 4);
		memcpy(pe + 24, &parent, 4);
		for (int i = 0; name[i] && i < 259; i++) pe[36 + 2 * i] = (uint8_t)name[i];
		return 1;
	}
	return 0;
}

int Process32First(void *handle, uint8_t *pe)
{
	intptr_t slot = (intptr_t)handle - 1;
	if (slot >= 0 && slot < MAX_SNAPSHOTS && snapshots[slot]) snapshots[slot]->next = 0;
	return fill(handle, pe);
}

int Process32Next(void *handle, uint8_t *pe)
{
	return fill(handle, pe);
}
