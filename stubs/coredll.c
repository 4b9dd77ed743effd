/*
 * Stand-in for coredll.dll, the Windows CE system library: the device this clock runs on.
 * It is not the device. The build makes it into libcoredll.so beside RalsaLio.exe, where Mono
 * resolves the program's DllImport("coredll.dll") to it. Only the functions the program calls
 * are here. Each call writes one line saying what the device was told, to standard error, or
 * appended to the file named by the environment variable COREDLL_LOG where that is set.
 * It keeps what the program reads back: the volume, and the system time from the UTC clock.
 * Strings arrive as UTF-8 char* under Mono.
 */
#include <dirent.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/time.h>
#include <time.h>

static uint32_t volume = 0xFFFFFFFF;
static int speaker, screen;

static void say(const char *format, ...)
{
	const char *name = getenv("COREDLL_LOG");
	FILE *log = name && *name ? fopen(name, "a") : NULL;
	FILE *out = log ? log : stderr;
	va_list args;

	va_start(args, format);
	fprintf(out, "coredll: ");
	vfprintf(out, format, args);
	fputc('\n', out);
	va_end(args);
	if (log)
		fclose(log);
}

/* The device's file system ignores case, so each part of the path is looked up that way. */
static int exists(const char *path)
{
	char found[4096] = "", parts[4096];
	char *part, *rest;

	snprintf(parts, sizeof parts, "%s", path);
	for (part = strtok_r(parts, "/", &rest); part; part = strtok_r(NULL, "/", &rest)) {
		DIR *dir = opendir(*found ? found : path[0] == '/' ? "/" : ".");
		struct dirent *entry = NULL;
		size_t length = strlen(found);

		while (dir && (entry = readdir(dir)) && strcasecmp(entry->d_name, part))
			;
		if (entry)
			snprintf(found + length, sizeof found - length, "%s%s",
				length || path[0] == '/' ? "/" : "", entry->d_name);
		if (dir)
			closedir(dir);
		if (!entry)
			return 0;
	}
	return 1;
}

int PlaySound(const char *name, int module, int flags)
{
	char path[4096];
	size_t i;

	/* The device's paths use backslashes; here they are read as '/'. */
	snprintf(path, sizeof path, "%s", name ? name : "");
	for (i = 0; path[i]; i++)
		if (path[i] == '\\')
			path[i] = '/';
	say("PlaySound %s (%s) at volume 0x%08X", path,
		*path && exists(path) ? "exists" : "missing", volume);
	return 1;
}

/* time is a SYSTEMTIME: year, month, weekday, day, hour, minute, second, milliseconds. */
int CeRunAppAtTime(const char *app, const uint16_t *time)
{
	if (!time)
		say("CeRunAppAtTime %s wake-up cleared", app);
	else
		say("CeRunAppAtTime %s wake-up at %04u-%02u-%02u %02u:%02u:%02u weekday %u", app,
			time[0], time[1], time[3], time[4], time[5], time[6], time[2]);
	return 1;
}

void GetSystemTime(uint16_t *time)
{
	struct timeval now;
	struct tm utc;

	gettimeofday(&now, NULL);
	gmtime_r(&now.tv_sec, &utc);
	time[0] = utc.tm_year + 1900;
	time[1] = utc.tm_mon + 1;
	time[2] = utc.tm_wday;
	time[3] = utc.tm_mday;
	time[4] = utc.tm_hour;
	time[5] = utc.tm_min;
	time[6] = utc.tm_sec;
	time[7] = now.tv_usec / 1000;
	say("GetSystemTime %04u-%02u-%02u %02u:%02u:%02u UTC", time[0], time[1], time[3],
		time[4], time[5], time[6]);
}

int waveOutOpen(void **wave, int device, const uint8_t *format, void *callback, int instance,
	int flags)
{
	*wave = &speaker;
	say("waveOutOpen device %d", device);
	return 0;
}

int waveOutGetVolume(void *wave, uint32_t *level)
{
	*level = volume;
	say("waveOutGetVolume 0x%08X", volume);
	return 0;
}

int waveOutSetVolume(void *wave, uint32_t level)
{
	volume = level;
	say("waveOutSetVolume 0x%08X", volume);
	return 0;
}

int waveOutClose(void *wave)
{
	say("waveOutClose");
	return 0;
}

int CreateProcess(const char *program, const char *commandLine, void *processAttributes,
	void *threadAttributes, int inheritHandles, int creationFlags, void *environment,
	void *currentDirectory, uint8_t *startupInfo, void *processInfo)
{
	say("CreateProcess %s %s", program, commandLine ? commandLine : "");
	return 1;
}

void *GetDC(void *window)
{
	say("GetDC %s", window ? "window" : "screen");
	return &screen;
}

int ExtEscape(void *dc, int escape, int inputSize, const uint8_t *input, int outputSize,
	void *output)
{
	static const char *states[] = { "?", "on", "standby", "suspend", "off" };
	uint32_t state;

	/* 6147 is SETPOWERMANAGEMENT; input is VIDEO_POWER_MANAGEMENT, PowerState at byte 8. */
	if (escape != 6147 || inputSize < 12) {
		say("ExtEscape %d ignored", escape);
		return 0;
	}
	memcpy(&state, input + 8, 4);
	say("ExtEscape SETPOWERMANAGEMENT display power %u (%s)", state, states[state <= 4 ? state : 0]);
	return 1;
}

int ReleaseDC(void *window, void *dc)
{
	say("ReleaseDC");
	return 1;
}
