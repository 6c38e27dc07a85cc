/*
 * Stand-in for btkeyLib.dll, the Bluetooth gamepad driver (a device, not rebuilt here).
 * Every function NxControllerInterface imports records the call with its values: one line a
 * call on standard output, so a run shows what the program sent, and kept in a buffer that a
 * test reads back with btkey_take_log(). get_rumble answers what btkey_set_rumble() or the
 * environment variable BTKEYLIB_RUMBLE=1 set, false otherwise.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char log_buf[65536];
static size_t log_len;
static int rumble = -1;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void record(const char *format, ...)
{
	char line[512];
	va_list ap;
	va_start(ap, format);
	vsnprintf(line, sizeof line - 1, format, ap);
	va_end(ap);
	strcat(line, "\n");
	printf("btkeyLib: %s", line);
	fflush(stdout);
	pthread_mutex_lock(&lock);
	if (log_len + strlen(line) < sizeof log_buf) {
		memcpy(log_buf + log_len, line, strlen(line));
		log_len += strlen(line);
	}
	pthread_mutex_unlock(&lock);
}

void start_gamepad(void) { record("start_gamepad"); }
void shutdown_gamepad(void) { record("shutdown_gamepad"); }
void send_button(unsigned key, unsigned waittime) { record("send_button %06X", key); }
void release_button(unsigned key) { record("release_button %06X", key); }
void send_stick_l(unsigned h, unsigned v) { record("send_stick_l %u %u", h, v); }
void send_stick_r(unsigned h, unsigned v) { record("send_stick_r %u %u", h, v); }

void send_padcolor(unsigned pad, unsigned button, unsigned leftgrip, unsigned rightgrip)
{
	record("send_padcolor %06X %06X %06X %06X", pad, button, leftgrip, rightgrip);
}

/* The amiibo file is read whole; its size is recorded, -1 when it cannot be read. */
void send_amiibo(const char *filename)
{
	long size = -1;
	FILE *f = fopen(filename, "rb");
	if (f) {
		for (size = 0; fgetc(f) != EOF; size++)
			;
		fclose(f);
	}
	record("send_amiibo %s %ld", filename, size);
}

int get_rumble(void)
{
	if (rumble < 0) {
		const char *env = getenv("BTKEYLIB_RUMBLE");
		return env && strcmp(env, "1") == 0;
	}
	return rumble;
}

void btkey_set_rumble(int on) { rumble = on; }

/* Copies the calls recorded since the last take into buf and clears the record. */
int btkey_take_log(char *buf, int size)
{
	pthread_mutex_lock(&lock);
	int n = (int)log_len < size - 1 ? (int)log_len : size - 1;
	memcpy(buf, log_buf, n);
	buf[n] = 0;
	log_len = 0;
	pthread_mutex_unlock(&lock);
	return n;
}
