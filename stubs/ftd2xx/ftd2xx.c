/*
 * STAND-IN, not the FTDI driver: a small libFTD2XX.so that replaces the FTDI D2XX library
 * (FTD2XX.dll) and the door unit behind the USB adapter, so that ConnectClass and
 * TuerMangagerClass can run on a machine without either. It exports only the functions that
 * ConnectClass calls on the program's paths, with the signatures of its DllImports.
 *
 * Attached units: the serial numbers in FTD2XX_DEVICES (comma-separated, read at every list and
 * open call; unset means one unit, TM3A0001). A unit that is no longer listed counts as
 * unplugged: what is written to it is lost and it answers nothing.
 *
 * Each unit keeps its settings and answers the text commands of TuerMangagerClass, each reply
 * ended by ';' and arriving byte by byte as over a 9600 baud line: DE, VS, VH, queries "XX?;" and set commands (answered OK, or ERROR for an unknown
 * command or a wrong old code in DC and LN). GU enters the bootloader (binary commands p P S a A W
 * X); X leaves it and writes the flash to the file named by FTD2XX_FLASH, if set.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define FT_OK 0
#define FT_INVALID_HANDLE 1
#define FT_DEVICE_NOT_FOUND 2
#define FT_INVALID_PARAMETER 6

#define MAX_UNITS 8
#define MAX_KEYS 32
#define FLASH_SIZE 32768
#define QUEUE_SIZE 4096

struct setting { char key[8]; char value[32]; };

struct unit {
	char serial[16];
	int used, open, boot;
	struct setting settings[MAX_KEYS];
	int nsettings;
	char line[256];
	int nline;
	unsigned char cmd[140];
	int ncmd;
	unsigned char queue[QUEUE_SIZE];
	double arrives[QUEUE_SIZE];
	int nqueue;
	double announce_at;
	unsigned char flash[FLASH_SIZE];
	int addr, flash_end;
};

static struct unit units[MAX_UNITS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The unit's own values when it is first seen. */
static const char *factory[][2] = {
	{"DE", "TM3-010108"}, {"VS", "1.1.8"}, {"VH", "2.0"},
	{"RT", "1"}, {"OT", "1"}, {"DC", "123"}, {"MT", "1"}, {"AK", "0"}, {"UI", "1"},
	{"SQ", "077"}, {"RS", "066"}, {"FL", "R"}, {"FS", "1"},
	{"BN1", "0301234"}, {"BN2", "0305678"}, {"BN3", "R12"},
	{"UA0", "1"}, {"UA1", "0"}, {"UA2", "0"},
	{"LN0", "051"}, {"LN1", "050"}, {"LN2", "052"},
};

static double now(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* Copies the listed serial numbers into list, returns their count. */
static int listed(char list[MAX_UNITS][16])
{
	const char *env = getenv("FTD2XX_DEVICES");
	char buf[256];
	int n = 0;
	snprintf(buf, sizeof buf, "%s", env ? env : "TM3A0001");
	for (char *tok = strtok(buf, ","); tok && n < MAX_UNITS; tok = strtok(NULL, ","))
		if (*tok)
			snprintf(list[n++], 16, "%s", tok);
	return n;
}

static int is_listed(const char *serial)
{
	char list[MAX_UNITS][16];
	int n = listed(list);
	for (int i = 0; i < n; i++)
		if (strcmp(list[i], serial) == 0)
			return 1;
	return 0;
}

static struct unit *unit_for(const char *serial)
{
	for (int i = 0; i < MAX_UNITS; i++)
		if (units[i].used && strcmp(units[i].serial, serial) == 0)
			return &units[i];
	for (int i = 0; i < MAX_UNITS; i++)
		if (!units[i].used) {
			struct unit *u = &units[i];
			memset(u, 0, sizeof *u);
			u->used = 1;
			snprintf(u->serial, sizeof u->serial, "%s", serial);
			u->nsettings = sizeof factory / sizeof factory[0];
			for (int k = 0; k < u->nsettings; k++) {
				snprintf(u->settings[k].key, 8, "%s", factory[k][0]);
				snprintf(u->settings[k].value, 32, "%s", factory[k][1]);
			}
			memset(u->flash, 0xFF, FLASH_SIZE);
			return u;
		}
	return NULL;
}

static struct setting *find(struct unit *u, const char *key)
{
	for (int k = 0; k < u->nsettings; k++)
		if (strcmp(u->settings[k].key, key) == 0)
			return &u->settings[k];
	return NULL;
}

/* Queues a reply; its bytes arrive one by one as over a 9600 baud line (about 1 ms each). */
static void put(struct unit *u, const void *data, int n)
{
	double t = u->nqueue ? u->arrives[u->nqueue - 1] : 0;
	if (t < now())
		t = now();
	if (u->nqueue + n > QUEUE_SIZE)
		n = QUEUE_SIZE - u->nqueue;
	memcpy(u->queue + u->nqueue, data, n);
	for (int i = 0; i < n; i++)
		u->arrives[u->nqueue + i] = t += 1.0 / 960;
	u->nqueue += n;
}

/* The bytes of the queue that have arrived by now. */
static int arrived(struct unit *u)
{
	int n = 0;
	double t = now();
	while (n < u->nqueue && u->arrives[n] <= t)
		n++;
	return n;
}

static void reply(struct unit *u, const char *a, const char *b)
{
	put(u, a, strlen(a));
	put(u, b, strlen(b));
	put(u, ";", 1);
}

/* The device text and the versions: asked for without '?', never set. */
static int info(const char *key)
{
	return strcmp(key, "DE") == 0 || strcmp(key, "VS") == 0 || strcmp(key, "VH") == 0;
}

/* A set command that carries the old and the new three-digit code. */
static int change_code(struct setting *s, const char *codes)
{
	if (!s || strlen(codes) != 6 || strspn(codes, "0123456789") != 6)
		return 0;
	char old[4];
	memcpy(old, codes, 3);
	old[3] = 0;
	if (atoi(old) != atoi(s->value))
		return 0;
	snprintf(s->value, 32, "%s", codes + 3);
	return 1;
}

static void command(struct unit *u, char *cmd)
{
	size_t len = strlen(cmd);
	struct setting *s;
	char key[8];
	if (len < 2) {
		reply(u, "ERROR", "");
		return;
	}
	if (info(cmd)) {
		reply(u, cmd, find(u, cmd)->value);
		return;
	}
	if (strcmp(cmd, "SV") == 0) {
		reply(u, "OK", "");
		return;
	}
	if (strcmp(cmd, "GU") == 0) {
		reply(u, "OK", "");
		u->boot = 1;
		u->ncmd = 0;
		u->announce_at = now() + 0.3;
		return;
	}
	if (cmd[len - 1] == '?') {
		cmd[len - 1] = 0;
		s = find(u, cmd);
		if (s && !info(cmd))
			reply(u, cmd, s->value);
		else
			reply(u, "ERROR", "");
		return;
	}
	int indexed = strncmp(cmd, "BN", 2) == 0 || strncmp(cmd, "UA", 2) == 0 || strncmp(cmd, "LN", 2) == 0;
	int keylen = indexed ? 3 : 2;
	int ok = 0;
	snprintf(key, (size_t)keylen + 1, "%s", cmd);
	s = info(key) ? NULL : find(u, key);
	if (strcmp(key, "DC") == 0 || strncmp(key, "LN", 2) == 0)
		ok = change_code(s, cmd + keylen);
	else if (s && strlen(cmd + keylen) < 32) {
		snprintf(s->value, 32, "%s", cmd + keylen);
		ok = 1;
	}
	reply(u, ok ? "OK" : "ERROR", "");
}

static void save_flash(struct unit *u)
{
	const char *path = getenv("FTD2XX_FLASH");
	if (!path)
		return;
	FILE *f = fopen(path, "wb");
	if (f) {
		fwrite(u->flash, 1, u->flash_end, f);
		fclose(f);
	}
}

/* One byte for the bootloader; binary commands wait until their arguments are there. */
static void boot_byte(struct unit *u, unsigned char c)
{
	u->cmd[u->ncmd++] = c;
	unsigned char *b = u->cmd;
	switch (b[0]) {
	case 'p': put(u, "p", 1); break;
	case 'P': put(u, "\r", 1); break;
	case 'S': put(u, "TMBOOT\r", 7); break;
	case 'a': put(u, "Y\r", 2); break;
	case 'A':
		if (u->ncmd < 3)
			return;
		u->addr = (b[1] << 8) | b[2];
		put(u, "\r", 1);
		break;
	case 'W': {
		if (u->ncmd < 4)
			return;
		int n = (b[1] << 8) | b[2];
		if (n > 128 || b[3] != 'F') {
			put(u, "?", 1);
			break;
		}
		if (u->ncmd < 4 + n)
			return;
		if (u->addr + n <= FLASH_SIZE) {
			memcpy(u->flash + u->addr, b + 4, n);
			u->addr += n;
			if (u->addr > u->flash_end)
				u->flash_end = u->addr;
		}
		put(u, "\r", 1);
		break;
	}
	case 'X':
		put(u, "\r", 1);
		u->boot = 0;
		save_flash(u);
		break;
	default: put(u, "?", 1); break;
	}
	u->ncmd = 0;
}

static void receive(struct unit *u, const unsigned char *data, uint32_t n)
{
	for (uint32_t i = 0; i < n; i++) {
		if (u->boot) {
			boot_byte(u, data[i]);
		} else if (data[i] == ';') {
			u->line[u->nline] = 0;
			command(u, u->line);
			u->nline = 0;
		} else if (u->nline < (int)sizeof u->line - 1) {
			u->line[u->nline++] = data[i];
		}
	}
}

/* The open unit behind a handle, or NULL; the bootloader announces itself once it is due. */
static struct unit *handle_unit(uint32_t h)
{
	if (h < 1 || h > MAX_UNITS || !units[h - 1].used || !units[h - 1].open)
		return NULL;
	struct unit *u = &units[h - 1];
	if (u->announce_at && now() >= u->announce_at) {
		u->announce_at = 0;
		put(u, "\xEE", 1);
	}
	return u;
}

int FT_GetLibraryVersion(uint32_t *version)
{
	*version = 0x00030215;
	return FT_OK;
}

int FT_CreateDeviceInfoList(uint32_t *count)
{
	char list[MAX_UNITS][16];
	*count = listed(list);
	return FT_OK;
}

#pragma pack(push, 1)
struct device_info {
	uint32_t flags, type, id, location;
	char serial[16];
	char description[64];
	uint32_t handle;
};
#pragma pack(pop)

int FT_GetDeviceInfoList(struct device_info *dest, uint32_t *count)
{
	char list[MAX_UNITS][16];
	uint32_t n = listed(list);
	if (n > *count)
		n = *count;
	pthread_mutex_lock(&lock);
	for (uint32_t i = 0; i < n; i++) {
		struct unit *u = unit_for(list[i]);
		memset(&dest[i], 0, sizeof dest[i]);
		dest[i].type = 5;
		dest[i].id = 0x04036001;
		dest[i].location = i + 1;
		memcpy(dest[i].serial, list[i], 15);
		snprintf(dest[i].description, 64, "Tuermanager III");
		dest[i].flags = u && u->open;
		dest[i].handle = u && u->open ? (uint32_t)(u - units) + 1 : 0;
	}
	pthread_mutex_unlock(&lock);
	*count = n;
	return FT_OK;
}

int FT_OpenEx(const char *arg, uint32_t flags, uint32_t *handle)
{
	char list[MAX_UNITS][16];
	int n = listed(list);
	if (flags != 1)
		return FT_INVALID_PARAMETER;
	for (int i = 0; i < n; i++)
		if (strcmp(arg, list[i]) == 0) {
			pthread_mutex_lock(&lock);
			struct unit *u = unit_for(list[i]);
			if (u) {
				u->open = 1;
				*handle = (uint32_t)(u - units) + 1;
			}
			pthread_mutex_unlock(&lock);
			return u ? FT_OK : FT_DEVICE_NOT_FOUND;
		}
	return FT_DEVICE_NOT_FOUND;
}

int FT_Close(uint32_t h)
{
	pthread_mutex_lock(&lock);
	struct unit *u = handle_unit(h);
	if (u) {
		u->open = 0;
		u->nqueue = u->nline = u->ncmd = 0;
	}
	pthread_mutex_unlock(&lock);
	return u ? FT_OK : FT_INVALID_HANDLE;
}

static int check(uint32_t h)
{
	pthread_mutex_lock(&lock);
	int ok = handle_unit(h) != NULL;
	pthread_mutex_unlock(&lock);
	return ok ? FT_OK : FT_INVALID_HANDLE;
}

int FT_SetBaudRate(uint32_t h, uint32_t baud) { (void)baud; return check(h); }
int FT_SetDataCharacteristics(uint32_t h, uint8_t bits, uint8_t stop, uint8_t parity) { (void)bits; (void)stop; (void)parity; return check(h); }
int FT_SetFlowControl(uint32_t h, uint16_t flow, uint8_t xon, uint8_t xoff) { (void)flow; (void)xon; (void)xoff; return check(h); }
int FT_SetTimeouts(uint32_t h, uint32_t rd, uint32_t wr) { (void)rd; (void)wr; return check(h); }

int FT_Purge(uint32_t h, uint32_t mask)
{
	pthread_mutex_lock(&lock);
	struct unit *u = handle_unit(h);
	if (u && (mask & 1))
		u->nqueue = 0;
	pthread_mutex_unlock(&lock);
	return u ? FT_OK : FT_INVALID_HANDLE;
}

int FT_GetQueueStatus(uint32_t h, uint32_t *rx)
{
	pthread_mutex_lock(&lock);
	struct unit *u = handle_unit(h);
	*rx = u && is_listed(u->serial) ? arrived(u) : 0;
	pthread_mutex_unlock(&lock);
	return u ? FT_OK : FT_INVALID_HANDLE;
}

int FT_Read(uint32_t h, void *buf, uint32_t want, uint32_t *got)
{
	pthread_mutex_lock(&lock);
	struct unit *u = handle_unit(h);
	uint32_t n = 0;
	if (u && is_listed(u->serial)) {
		n = arrived(u);
		if (want < n)
			n = want;
		memcpy(buf, u->queue, n);
		memmove(u->queue, u->queue + n, u->nqueue - n);
		memmove(u->arrives, u->arrives + n, (u->nqueue - n) * sizeof(double));
		u->nqueue -= n;
	}
	*got = n;
	pthread_mutex_unlock(&lock);
	return u ? FT_OK : FT_INVALID_HANDLE;
}

int FT_Write(uint32_t h, const void *buf, uint32_t n, uint32_t *written)
{
	pthread_mutex_lock(&lock);
	struct unit *u = handle_unit(h);
	if (u && is_listed(u->serial))
		receive(u, buf, n);
	*written = u ? n : 0;
	pthread_mutex_unlock(&lock);
	return u ? FT_OK : FT_INVALID_HANDLE;
}
