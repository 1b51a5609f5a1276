/*
 * Shared by the native device stand-in's sources (coredll.c, aygshell.c): the stand-in's root
 * folder ($DEVICELIB_ROOT, default /tmp/devicelib) and its device log, <root>/device.log, where the
 * calls that ask the device for a state (vibrate, LED, backlight event, idle timer, provisioning
 * XML) record it, one line each.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

static const char *device_root(void)
{
	const char *root = getenv("DEVICELIB_ROOT");
	return root && *root ? root : "/tmp/devicelib";
}

/* Makes the folder p_path and the ones above it. */
static void make_dirs(const char *p_path)
{
	char dir[1024];
	snprintf(dir, sizeof dir, "%s", p_path);
	for (char *c = dir + 1; *c; c++)
		if (*c == '/') { *c = 0; mkdir(dir, 0755); *c = '/'; }
	mkdir(dir, 0755);
}

static void record(const char *format, ...)
{
	char path[1024];
	FILE *log;
	va_list args;
	make_dirs(device_root());
	snprintf(path, sizeof path, "%s/device.log", device_root());
	if (!(log = fopen(path, "a"))) return;
	va_start(args, format);
	vfprintf(log, format, args);
	va_end(args);
	fputc('\n', log);
	fclose(log);
}
