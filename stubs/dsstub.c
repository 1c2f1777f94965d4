/*
 * Stand-in native library (see README). It stands in for libraries that do not exist here:
 *  - DsApi.dll: the backup service's client API. The service is not rebuilt: this plain stand-in
 *    keeps its state in files under $DSSTUB_STATE (default ~/.dsstub), so both programs see the
 *    same service, and computes every answer from what it was told. Local disks, the storage
 *    servers that answer and their account come from the data file $DSSTUB_CONF (default
 *    stubs/dsstub.conf beside this library). Activities move on with elapsed time
 *    ($DSSTUB_SECONDS seconds each, 20 by default).
 *  - IMALib.dll: the iSCSI/storage-server library and the licence library. Licence calls
 *    always refuse: no key is ever valid.
 *  - ALStrTable.dll: the language string table, read from <path>/<prefix>_<lang>.<suffix>
 *    files of key=value lines, answered in UTF-16.
 *  - kernel32.dll, shell32.dll and the C runtime's 32-bit time calls of msvcrt.dll.
 * Each program maps these names to this library with <dllmap> entries in its .exe.config.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>
#include <fcntl.h>
#include <dirent.h>
#include <dlfcn.h>
#include <pthread.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netdb.h>
#include <arpa/inet.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <mono/jit/jit.h>
#include <mono/metadata/object.h>
#include <mono/metadata/threads.h>

typedef uint16_t wch;
#define NAME_LEN 64
#define PATH_LEN 260
#define MAXN 64

/* ---- records shared with DemoUI.DsApiStructure (same field order and sizes) ---- */
typedef struct { wch diskID[NAME_LEN]; int32_t nPartitionNo; } DSKEY_DISK;
typedef struct { DSKEY_DISK diskKey; int32_t snapshotTime; } DSKEY_SNAPSHOT;
typedef struct { int64_t sectors; int32_t bytesPerSector; } DS_DISKSIZE;
typedef struct {
	wch diskName[NAME_LEN]; DSKEY_DISK diskKey; int32_t diskNo, isIPStorDisk, isPreviousMirror;
	DS_DISKSIZE diskSize; wch serverName[NAME_LEN];
	wch ipstorName[NAME_LEN]; int32_t vscSupported, snapshotEnabled;
	wch drives[PATH_LEN]; int32_t volType;
} DS_DISK;
typedef struct { int32_t nCount; void *list; } DS_LIST;
typedef struct { int32_t type, periodDays, periodHours, periodMinutes, actionTime, skipFrom, skipTo; } DS_SCHEDULE;
typedef struct {
	DSKEY_DISK diskKey, mirrorKey; DS_SCHEDULE schedule; int32_t initSyncTime, mode, throttleMax,
	snapshotBeforeSync, snapshotAfterSchedule, maxSnapshots, postInitialMicroSync, microSyncBlock,
	bothSyncInterval; wch umapPath[NAME_LEN], preScript[NAME_LEN], postScript[NAME_LEN];
	int32_t retryPeriod, snapshotAgent, callDBAgentValve; wch encryptKeyName[NAME_LEN];
	int32_t zp[5], maxPendingIos, desiredSyncCmdsOut;
} DS_MIRRORCONFIG;
typedef struct { int32_t copyDataByFileSystem, scanDifference, partitionAllowed, initialMicroSync; DS_MIRRORCONFIG mirrorConfig; } DS_ENABLEMIRRORPARAM;
typedef struct { int32_t state; uint32_t totalDone, dirtyData; int32_t iReturn; } DS_PROGRESS;
typedef struct { int32_t state, err; uint32_t totalDone, dirtyData; int32_t lastSync; DS_PROGRESS progress; } DS_MIRRORSTAT;
typedef struct { DSKEY_SNAPSHOT snapshotKey; void *timeview; } DS_SNAPSHOT;
typedef struct { int32_t diskNo; DSKEY_DISK diskKey; } DS_CONFLICTPARTITION;
typedef struct { uint8_t mac[6]; wch description[128]; } NIC_INFO;
typedef struct { void *nics; int32_t count; } NIC_LIST;
typedef struct { uint8_t mac[6]; uint32_t bootVid; int32_t bootType, osType, timestamp; wch ipAddress[NAME_LEN]; int32_t useStaticIP; } REMOTEBOOT_PROPERTIES;
typedef struct { wch systemDiskId[NAME_LEN]; int32_t systemPartition; wch installDiskId[NAME_LEN]; int32_t installPartition; } SAFESYSTEMINFO;
typedef struct { int32_t isRemoteBoot; wch bootDiskId[NAME_LEN]; } BOOT_PROPERTIES;
typedef struct { int32_t size, major, minor, build, platform; wch csd[128]; uint16_t spMajor, spMinor, suite; uint8_t productType, reserved; } OSVERSIONINFOEX;
typedef struct { wch userName[NAME_LEN]; wch password[NAME_LEN]; } TAUTHINFO;
typedef struct { wch name[NAME_LEN]; uint8_t ip[4]; } TDISCOVERYSERVERINFO;
typedef struct { wch trueName[NAME_LEN]; wch name[NAME_LEN]; int32_t enabledProtocol; } ISSERVERINFO;
typedef struct { int32_t count; ISSERVERINFO entries[16]; } TSERVERLIST;
typedef struct { int32_t count; wch **keycodes; } TLICENSE_KEYCODES;
typedef struct { int32_t sec, min, hour, mday, mon, year, wday, yday, isdst; } TM32;
typedef struct { uint16_t year, month, dayOfWeek, day, hour, minute, second, ms; } SYSTEMTIME;
typedef struct { uint32_t sn, type, timestamp; wch *text; } DS_NOTIFICATION;
typedef struct { uint32_t num; DS_NOTIFICATION *list; } DS_NOTIFICATIONS;
typedef struct { wch **items; int32_t count; } AL_STR_ARRAY;

/* codes of ErrorStatus */
#define OK 0
#define E_INVALID_HANDLE 0x6FFC8000
#define E_RPCCALL 0x6FFC8005
#define E_DISK_NOT_FOUND 0x6FFC0010
#define E_PARTITION_NOT_FOUND 0x6FFC0011
#define E_OTHER_TASK 0x6FFC0060
#define E_NO_TASK 0x6FFC0067
#define E_CANCELED 0x6FFC0065
#define E_MIRROR_OFFLINE 0x6FFC0032
#define I_CONNECT_FAIL 918
#define I_INVALID_PARAM 833
#define I_AUTH_FAIL 847
#define I_NOT_ENOUGH_SPACE 1010
#define I_SERVER_NOT_FOUND 840
#define I_ALREADY_ADDED 835
#define L_INVALID_KEY 1519
#define L_NO_LICENSE 1520

/* mirror states of DS_ENUM_MIRRORSTATE */
enum { ST_INIT, ST_STOPPED, ST_SYNCING, ST_SNAPSHOTING, ST_ROLLBACKING, ST_WAITNEXT, ST_WAITINIT,
	ST_SWAPPED, ST_RESTORING };

/* ---------------------------------------------------------------- strings */
static void to_utf8(const wch *s, char *out, size_t n)
{
	size_t o = 0;
	for (; s && *s && o + 4 < n; s++) {
		unsigned c = *s;
		if (c < 0x80) out[o++] = c;
		else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
		else { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
	}
	out[o] = 0;
}

static void to_wch(const char *s, wch *out, size_t n)
{
	size_t o = 0;
	const unsigned char *p = (const unsigned char *)s;
	while (p && *p && o + 1 < n) {
		unsigned c = *p++;
		if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
		else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p++; }
		out[o++] = c;
	}
	out[o] = 0;
}

static wch *wdup(const char *s)
{
	size_t n = strlen(s) + 1;
	wch *w = calloc(n, sizeof(wch));
	to_wch(s, w, n);
	return w;
}

static void wcopy_out(const char *s, wch *buf, int size)
{
	if (buf && size > 0) to_wch(s, buf, size);
}

/* ---------------------------------------------------------------- state */
typedef struct { char id[NAME_LEN]; int part, no; long long sectors; char drive[PATH_LEN]; char name[NAME_LEN]; } Disk;
typedef struct { char addr[NAME_LEN], name[NAME_LEN]; long long capacity; } ConfServer;
typedef struct { char addr[NAME_LEN], name[NAME_LEN], pwd[NAME_LEN]; int flag, protocol; } Server;
typedef struct { char server[NAME_LEN]; int vid; long long sectors; } Mirror;
typedef struct {
	DS_MIRRORCONFIG cfg;
	int offline, state, result, kind;  /* kind: 0 sync+snapshot, 1 rollback, 2 restore */
	long start, total, lastSync, lastRun;
	char target[NAME_LEN];
} Policy;
typedef struct { char id[NAME_LEN]; int part; long time; long mounted; } Snap;

static struct {
	Disk disks[MAXN]; int ndisks;
	ConfServer confServers[MAXN]; int nconfServers;
	char user[NAME_LEN], password[NAME_LEN];
	char sysId[NAME_LEN]; int sysPart; char instId[NAME_LEN]; int instPart;
	int version[3];
	/* service state */
	char lang[32]; unsigned sn; int reboots;
	Server servers[16]; int nservers;
	Mirror mirrors[MAXN]; int nmirrors;
	Policy policies[MAXN]; int npolicies;
	Snap snaps[256]; int nsnaps;
	int pxeClient, pxeServer; uint8_t pxeMac[6]; unsigned pxeVid;
} S;

static pthread_mutex_t g_mutex = PTHREAD_MUTEX_INITIALIZER;
static int g_lockfd = -1;

static const char *state_dir(void)
{
	static char dir[PATH_LEN];
	const char *env = getenv("DSSTUB_STATE");
	if (env && *env) snprintf(dir, sizeof dir, "%s", env);
	else snprintf(dir, sizeof dir, "%s/.dsstub", getenv("HOME") ? getenv("HOME") : "/tmp");
	mkdir(dir, 0755);
	return dir;
}

static void state_path(char *out, const char *name)
{
	snprintf(out, PATH_LEN, "%s/%s", state_dir(), name);
}

static long activity_seconds(void)
{
	const char *env = getenv("DSSTUB_SECONDS");
	long s = env ? atol(env) : 20;
	return s > 0 ? s : 1;
}

static void load_conf(void)
{
	char path[PATH_LEN], line[512];
	const char *env = getenv("DSSTUB_CONF");
	Dl_info info;
	if (env && *env) snprintf(path, sizeof path, "%s", env);
	else {
		dladdr((void *)load_conf, &info);
		snprintf(path, sizeof path, "%s", info.dli_fname);
		char *slash = strrchr(path, '/');
		snprintf(slash ? slash + 1 : path, sizeof path - (slash ? slash + 1 - path : 0), "stubs/dsstub.conf");
	}
	S.ndisks = S.nconfServers = 0;
	FILE *f = fopen(path, "r");
	if (!f) return;
	while (fgets(line, sizeof line, f)) {
		Disk *d = &S.disks[S.ndisks];
		ConfServer *c = &S.confServers[S.nconfServers];
		int n = 0;
		line[strcspn(line, "\r\n")] = 0;
		if (sscanf(line, "disk %63s %d %d %lld %259s %n", d->id, &d->part, &d->no, &d->sectors, d->drive, &n) == 5 && S.ndisks < MAXN) {
			snprintf(d->name, sizeof d->name, "%s", line + n);
			S.ndisks++;
		} else if (sscanf(line, "server %63s %63s %lld", c->addr, c->name, &c->capacity) == 3 && S.nconfServers < MAXN)
			S.nconfServers++;
		else if (sscanf(line, "account %63s %63s", S.user, S.password) == 2) ;
		else if (sscanf(line, "system %63s %d", S.sysId, &S.sysPart) == 2) ;
		else if (sscanf(line, "install %63s %d", S.instId, &S.instPart) == 2) ;
		else sscanf(line, "version %d %d %d", &S.version[0], &S.version[1], &S.version[2]);
	}
	fclose(f);
}

static void hex_out(FILE *f, const void *p, size_t n)
{
	for (size_t i = 0; i < n; i++) fprintf(f, "%02x", ((const uint8_t *)p)[i]);
}

static void hex_in(const char *s, void *p, size_t n)
{
	for (size_t i = 0; i < n && s[2 * i] && s[2 * i + 1]; i++) {
		unsigned v; sscanf(s + 2 * i, "%2x", &v); ((uint8_t *)p)[i] = v;
	}
}

/* Locks the state against the other program, and reads it. */
static void begin(void)
{
	char path[PATH_LEN];
	static char line[8192];
	pthread_mutex_lock(&g_mutex);
	state_path(path, "lock");
	g_lockfd = open(path, O_CREAT | O_RDWR, 0644);
	if (g_lockfd >= 0) flock(g_lockfd, LOCK_EX);
	memset(&S, 0, sizeof S);
	strcpy(S.lang, "en-US");
	S.sn = 1;
	load_conf();
	state_path(path, "state.txt");
	FILE *f = fopen(path, "r");
	while (f && fgets(line, sizeof line, f)) {
		Server *sv = &S.servers[S.nservers];
		Mirror *m = &S.mirrors[S.nmirrors];
		Policy *p = &S.policies[S.npolicies];
		Snap *sp = &S.snaps[S.nsnaps];
		char hex[4096], mac[16];
		int off = 0;
		line[strcspn(line, "\r\n")] = 0;
		if (sscanf(line, "lang %31s", S.lang) == 1) ;
		else if (sscanf(line, "sn %u", &S.sn) == 1) ;
		else if (sscanf(line, "reboots %d", &S.reboots) == 1) ;
		/* The recovery password is the rest of the line, spaces included. */
		else if (sscanf(line, "server %63s %63s %d %d%n", sv->addr, sv->name, &sv->flag, &sv->protocol, &off) == 4 && line[off] == ' ' && S.nservers < 16) {
			snprintf(sv->pwd, sizeof sv->pwd, "%s", strcmp(line + off + 1, "-") ? line + off + 1 : "");
			S.nservers++;
		} else if (sscanf(line, "mirror %63s %d %lld", m->server, &m->vid, &m->sectors) == 3 && S.nmirrors < MAXN)
			S.nmirrors++;
		else if (sscanf(line, "policy %d %d %d %d %ld %ld %ld %ld %63s %4095s", &p->offline, &p->state, &p->result, &p->kind,
				&p->start, &p->total, &p->lastSync, &p->lastRun, p->target, hex) == 10 && S.npolicies < MAXN) {
			hex_in(hex, &p->cfg, sizeof p->cfg);
			S.npolicies++;
		} else if (sscanf(line, "snapshot %63s %d %ld %ld", sp->id, &sp->part, &sp->time, &sp->mounted) == 4 && S.nsnaps < 256)
			S.nsnaps++;
		else if (sscanf(line, "pxe %d %d %12s %u", &S.pxeClient, &S.pxeServer, mac, &S.pxeVid) == 4)
			hex_in(mac, S.pxeMac, 6);
	}
	if (f) fclose(f);
}

static void save(void)
{
	char path[PATH_LEN], tmp[PATH_LEN];
	state_path(path, "state.txt");
	snprintf(tmp, sizeof tmp, "%s.tmp", path);
	FILE *f = fopen(tmp, "w");
	if (!f) return;
	fprintf(f, "lang %s\nsn %u\nreboots %d\n", S.lang, S.sn, S.reboots);
	for (int i = 0; i < S.nservers; i++)
		fprintf(f, "server %s %s %d %d %s\n", S.servers[i].addr, S.servers[i].name, S.servers[i].flag,
			S.servers[i].protocol, S.servers[i].pwd[0] ? S.servers[i].pwd : "-");
	for (int i = 0; i < S.nmirrors; i++)
		fprintf(f, "mirror %s %d %lld\n", S.mirrors[i].server, S.mirrors[i].vid, S.mirrors[i].sectors);
	for (int i = 0; i < S.npolicies; i++) {
		Policy *p = &S.policies[i];
		fprintf(f, "policy %d %d %d %d %ld %ld %ld %ld %s ", p->offline, p->state, p->result, p->kind, p->start, p->total,
			p->lastSync, p->lastRun, p->target[0] ? p->target : "-");
		hex_out(f, &p->cfg, sizeof p->cfg);
		fputc('\n', f);
	}
	for (int i = 0; i < S.nsnaps; i++)
		fprintf(f, "snapshot %s %d %ld %ld\n", S.snaps[i].id, S.snaps[i].part, S.snaps[i].time, S.snaps[i].mounted);
	fprintf(f, "pxe %d %d ", S.pxeClient, S.pxeServer);
	hex_out(f, S.pxeMac, 6);
	fprintf(f, " %u\n", S.pxeVid);
	fclose(f);
	rename(tmp, path);
}

static int end(int result, int changed)
{
	if (changed) save();
	if (g_lockfd >= 0) { flock(g_lockfd, LOCK_UN); close(g_lockfd); g_lockfd = -1; }
	pthread_mutex_unlock(&g_mutex);
	return result;
}

/* Queues a notification for the tray agent: "<sn> <type> <timestamp> <text>" lines. */
static void notify(unsigned kind, unsigned event, const char *fmt, const char *arg)
{
	char path[PATH_LEN], text[512];
	snprintf(text, sizeof text, fmt, arg);
	state_path(path, "notifications.txt");
	FILE *f = fopen(path, "a");
	if (!f) return;
	fprintf(f, "%u %u %ld %s\n", S.sn++, (kind << 16) | event, (long)time(NULL), text);
	fclose(f);
}

static Disk *find_disk(const char *id, int part)
{
	for (int i = 0; i < S.ndisks; i++)
		if (!strcmp(S.disks[i].id, id) && S.disks[i].part == part) return &S.disks[i];
	return NULL;
}

static Policy *find_policy(const DSKEY_DISK *key)
{
	char id[NAME_LEN];
	to_utf8(key->diskID, id, sizeof id);
	for (int i = 0; i < S.npolicies; i++) {
		char pid[NAME_LEN];
		to_utf8(S.policies[i].cfg.diskKey.diskID, pid, sizeof pid);
		if (!strcmp(pid, id) && S.policies[i].cfg.diskKey.nPartitionNo == key->nPartitionNo) return &S.policies[i];
	}
	return NULL;
}

static void policy_id(const Policy *p, char *id)
{
	to_utf8(p->cfg.diskKey.diskID, id, NAME_LEN);
}

static int policy_online(const Policy *p)
{
	return !p->offline;
}

/* The next scheduled backup after 'after', or 0 when there is no schedule. */
static long next_schedule(const DS_SCHEDULE *s, long after)
{
	if (s->periodDays == 0x7fffffff || s->actionTime == 0x7fffffff) return 0;
	if (s->type == 0) {
		struct tm tm;
		time_t t = after;
		localtime_r(&t, &tm);
		tm.tm_hour = tm.tm_min = tm.tm_sec = 0;
		tm.tm_isdst = -1;
		long next = mktime(&tm) + s->actionTime;
		long period = (s->periodDays > 0 ? s->periodDays : 1) * 86400L;
		while (next <= after) next += period;
		return next;
	}
	long period = (s->periodDays * 1440L + s->periodHours * 60L + s->periodMinutes) * 60L;
	long next = s->actionTime;
	if (period <= 0) return next > after ? next : 0;
	while (next <= after) next += period;
	return next;
}

static void snapshot_manifest(const char *id, int part, long t)
{
	char path[PATH_LEN];
	Disk *d = find_disk(id, part);
	snprintf(path, sizeof path, "%s/snapshots", state_dir());
	mkdir(path, 0755);
	snprintf(path, sizeof path, "%s/snapshots/%s_%d_%ld.txt", state_dir(), id, part, t);
	FILE *f = fopen(path, "w");
	if (!f) return;
	fprintf(f, "Restore point of %s partition %d taken at %ld\n", id, part, t);
	DIR *dir = d ? opendir(d->drive) : NULL;
	struct dirent *e;
	while (dir && (e = readdir(dir)))
		if (e->d_name[0] != '.') fprintf(f, "%s\n", e->d_name);
	if (dir) closedir(dir);
	fclose(f);
}

/* A snapshot taken on request first syncs (kind 4); one after a sync only takes the point. */
static long snapshot_end(const Policy *p)
{
	long dur = activity_seconds();
	return p->start + (p->kind == 4 ? dur : 0) + dur / 4 + 1;
}

/* Moves every policy's activity on to where elapsed time has brought it. */
static int advance(void)
{
	long now = time(NULL), dur = activity_seconds();
	int changed = 0;
	for (int i = 0; i < S.npolicies; i++) {
		Policy *p = &S.policies[i];
		char id[NAME_LEN];
		policy_id(p, id);
		/* The first backup starts at initSyncTime, or at the first slot of a periodic schedule. */
		if (p->state == ST_WAITINIT && policy_online(p)) {
			long first = p->cfg.schedule.type == 0 ? p->cfg.initSyncTime : next_schedule(&p->cfg.schedule, p->start - 1);
			if (first && now >= first) {
				p->state = ST_SYNCING; p->kind = 0; p->start = now; p->lastRun = now; changed = 1;
			}
		}
		if (p->state == ST_SYNCING && now >= p->start + dur) {
			p->state = ST_SNAPSHOTING; p->kind = 0; p->start = p->start + dur; changed = 1;
		}
		if (p->state == ST_SNAPSHOTING && now >= snapshot_end(p)) {
			long t = snapshot_end(p);
			int count = 0, oldest = -1;
			for (int k = 0; k < S.nsnaps; k++)
				if (!strcmp(S.snaps[k].id, id) && S.snaps[k].part == p->cfg.diskKey.nPartitionNo) {
					count++;
					if (oldest < 0) oldest = k;
				}
			if (p->cfg.maxSnapshots > 0 && count >= p->cfg.maxSnapshots && oldest >= 0 && !S.snaps[oldest].mounted)
				S.snaps[oldest] = S.snaps[--S.nsnaps];
			if (S.nsnaps < 256) {
				Snap *sp = &S.snaps[S.nsnaps++];
				snprintf(sp->id, sizeof sp->id, "%s", id);
				sp->part = p->cfg.diskKey.nPartitionNo; sp->time = t; sp->mounted = 0;
				snapshot_manifest(id, sp->part, t);
			}
			p->lastSync = t; p->state = ST_WAITNEXT; changed = 1;
			notify(0, 4, "Backup of %s finished; a new restore point was taken.", id);
		}
		if (p->state == ST_WAITNEXT && policy_online(p)) {
			long next = next_schedule(&p->cfg.schedule, p->lastRun);
			if (next && now >= next) {
				p->state = ST_SYNCING; p->kind = 0; p->start = now; p->lastRun = now; changed = 1;
			}
		}
	}
	return changed;
}

/* ---------------------------------------------------------------- service */
static int service_running(void)
{
	char path[PATH_LEN];
	state_path(path, "stopped");
	return access(path, F_OK) != 0;
}

int getIMAPath(void) { return 0; }

int dsIsServiceRunning(void) { return service_running(); }

int dsStartService(void)
{
	char path[PATH_LEN];
	state_path(path, "stopped");
	unlink(path);
	return OK;
}

int dsConnect(void **handle)
{
	if (!service_running()) return E_RPCCALL;
	*handle = (void *)state_dir();
	return OK;
}

void dsDisconnect(void *handle) { (void)handle; }

#define SERVICE(h) do { if (!(h) || !service_running()) return E_RPCCALL; } while (0)

static const struct { int code; const char *text; } messages[] = {
	{ OK, "The operation completed successfully." },
	{ E_INVALID_HANDLE, "The connection to the backup service is not valid." },
	{ E_RPCCALL, "The backup service cannot be reached." },
	{ E_DISK_NOT_FOUND, "The disk was not found." },
	{ E_PARTITION_NOT_FOUND, "The partition was not found." },
	{ E_OTHER_TASK, "Another task is running on this disk." },
	{ E_NO_TASK, "No task is running on this disk." },
	{ E_CANCELED, "The task was cancelled." },
	{ E_MIRROR_OFFLINE, "The backup disk is offline." },
	{ I_CONNECT_FAIL, "Cannot connect to the storage server." },
	{ I_INVALID_PARAM, "Invalid parameter." },
	{ I_AUTH_FAIL, "The storage server refused the user name or password." },
	{ I_NOT_ENOUGH_SPACE, "The storage server does not have enough space." },
	{ I_SERVER_NOT_FOUND, "The storage server was not found." },
	{ I_ALREADY_ADDED, "The storage server has already been added." },
	{ L_INVALID_KEY, "The key code is not valid." },
	{ L_NO_LICENSE, "No licence is installed." },
};

static int format_message(int code, wch *buf, int size)
{
	char text[128];
	for (size_t i = 0; i < sizeof messages / sizeof messages[0]; i++)
		if (messages[i].code == code) { wcopy_out(messages[i].text, buf, size); return OK; }
	snprintf(text, sizeof text, "Error 0x%X.", code);
	wcopy_out(text, buf, size);
	return OK;
}

int dsFormatMessage(int code, wch *buf, int size) { return format_message(code, buf, size); }
int imaFormatMessage(int code, wch *buf, int size) { return format_message(code, buf, size); }

static void fill_local(DS_DISK *o, const Disk *d)
{
	to_wch(d->name, o->diskName, NAME_LEN);
	to_wch(d->id, o->diskKey.diskID, NAME_LEN);
	o->diskKey.nPartitionNo = d->part;
	o->diskNo = d->no;
	o->diskSize.sectors = d->sectors;
	o->diskSize.bytesPerSector = 512;
	o->vscSupported = o->snapshotEnabled = 1;
	to_wch(d->drive, o->drives, PATH_LEN);
}

static void fill_mirror(DS_DISK *o, const Mirror *m, int used)
{
	char text[NAME_LEN];
	snprintf(text, sizeof text, "%s VID %d", m->server, m->vid);
	to_wch(text, o->diskName, NAME_LEN);
	snprintf(text, sizeof text, "%s:%d", m->server, m->vid);
	to_wch(text, o->diskKey.diskID, NAME_LEN);
	o->diskNo = m->vid;
	o->isIPStorDisk = 1;
	o->isPreviousMirror = used;
	o->diskSize.sectors = m->sectors;
	o->diskSize.bytesPerSector = 512;
	to_wch(m->server, o->serverName, NAME_LEN);
	snprintf(text, sizeof text, "mirror-%d@%d", m->vid, m->vid);
	to_wch(text, o->ipstorName, NAME_LEN);
	o->vscSupported = o->snapshotEnabled = 1;
}

static Mirror *find_mirror(const char *key)
{
	for (int i = 0; i < S.nmirrors; i++) {
		char k[NAME_LEN];
		snprintf(k, sizeof k, "%s:%d", S.mirrors[i].server, S.mirrors[i].vid);
		if (!strcmp(k, key)) return &S.mirrors[i];
	}
	return NULL;
}

static int mirror_in_use(const Mirror *m)
{
	char k[NAME_LEN];
	snprintf(k, sizeof k, "%s:%d", m->server, m->vid);
	for (int i = 0; i < S.npolicies; i++) {
		char mid[NAME_LEN];
		to_utf8(S.policies[i].cfg.mirrorKey.diskID, mid, sizeof mid);
		if (!strcmp(mid, k)) return 1;
	}
	return 0;
}

/* A policy covers its disk or partition, the partitions of a protected whole disk, and the
   whole disk of a protected partition. */
static int disk_covered(const Disk *d)
{
	for (int i = 0; i < S.npolicies; i++) {
		char pid[NAME_LEN];
		int part = S.policies[i].cfg.diskKey.nPartitionNo;
		policy_id(&S.policies[i], pid);
		if (!strcmp(pid, d->id) && (part == d->part || part == 0 || d->part == 0)) return 1;
	}
	return 0;
}

/* Filters: 0 the disk of the key, 1 the disks and partitions no policy covers, 2 the unused
   backup disks at least as large as the key's disk, 3 the restore targets of the key's kind
   (whole disks for a whole disk, partitions for a partition). */
int dsGetDiskInfo(void *h, int filter, const DSKEY_DISK *key, unsigned level, int force, DS_LIST *list)
{
	(void)level; (void)force;
	SERVICE(h);
	begin();
	DS_DISK *out = calloc(MAXN * 2, sizeof(DS_DISK));
	int n = 0;
	char id[NAME_LEN] = "";
	if (key) to_utf8(key->diskID, id, sizeof id);
	Disk *d = key ? find_disk(id, key->nPartitionNo) : NULL;
	if (filter == 0) {
		if (!key) { free(out); return end(2, 0); }
		Mirror *m = find_mirror(id);
		if (d) fill_local(&out[n++], d);
		else if (m) fill_mirror(&out[n++], m, 1);
	} else if (filter == 2) {
		for (int i = 0; i < S.nmirrors; i++)
			if (!mirror_in_use(&S.mirrors[i]) && (!d || S.mirrors[i].sectors >= d->sectors)) fill_mirror(&out[n++], &S.mirrors[i], 0);
	} else {
		for (int i = 0; i < S.ndisks; i++)
			if (filter == 1 ? !disk_covered(&S.disks[i]) : (S.disks[i].part == 0) == (!key || key->nPartitionNo == 0))
				fill_local(&out[n++], &S.disks[i]);
	}
	list->nCount = n;
	list->list = out;
	return end(n || filter != 0 ? OK : 1, 0);
}

int dsFreeDiskList(DS_LIST *list, unsigned flags) { (void)flags; free(list->list); list->list = NULL; return OK; }
int dsFreeMirConfigList(DS_LIST *list, unsigned flags) { (void)flags; free(list->list); list->list = NULL; return OK; }
int dsFreeSnapshotList(DS_LIST *list) { free(list->list); list->list = NULL; return OK; }

int dsGetMirConfigs(void *h, int filter, const DSKEY_DISK *key, DS_LIST *list)
{
	SERVICE(h);
	begin();
	int changed = advance(), n = 0;
	DS_MIRRORCONFIG *out = calloc(S.npolicies + 1, sizeof(DS_MIRRORCONFIG));
	for (int i = 0; i < S.npolicies; i++)
		if (filter == 0 || &S.policies[i] == find_policy(key)) out[n++] = S.policies[i].cfg;
	list->nCount = n;
	list->list = out;
	return end(OK, changed);
}

int dsGetMirrorStat(void *h, const DSKEY_DISK *key, DS_MIRRORSTAT *st)
{
	SERVICE(h);
	begin();
	int changed = advance();
	Policy *p = find_policy(key);
	if (!p) return end(E_DISK_NOT_FOUND, changed);
	long now = time(NULL), dur = activity_seconds();
	memset(st, 0, sizeof *st);
	st->state = p->state;
	st->err = policy_online(p) ? 0 : 1;
	if (st->err) st->state = ST_STOPPED;
	st->lastSync = p->lastSync;
	int syncing = p->state == ST_SNAPSHOTING && p->kind == 4 && now < p->start + dur;
	if (p->state == ST_SYNCING || p->state == ST_ROLLBACKING || p->state == ST_RESTORING || syncing) {
		/* Rollbacks and restores stay in their state, finished, until their result is read. */
		long done = p->total * (now - p->start) / dur;
		if (done > p->total) done = p->total;
		st->totalDone = st->progress.totalDone = done;
		st->dirtyData = st->progress.dirtyData = p->total - done;
		st->progress.state = syncing ? 0 : (done == p->total && p->state != ST_SYNCING ? 2 : 1);
	} else if (p->state == ST_SNAPSHOTING) {
		st->progress.state = 1;
		st->totalDone = p->total;
	}
	return end(OK, changed);
}

int dsRetRollbackResult(void *h, const DSKEY_DISK *key, DS_PROGRESS *r)
{
	SERVICE(h);
	begin();
	int changed = advance();
	Policy *p = find_policy(key);
	char id[NAME_LEN];
	if (!p) return end(E_DISK_NOT_FOUND, changed);
	policy_id(p, id);
	r->iReturn = p->result;
	r->state = p->result ? 3 : 2;
	if (p->state == ST_ROLLBACKING || p->state == ST_RESTORING) {
		if (time(NULL) < p->start + activity_seconds()) r->state = 1;
		else {
			notify(0, 4, p->state == ST_RESTORING ? "Restore of %s finished." : "Rollback of %s finished.", id);
			p->state = ST_WAITNEXT; p->lastRun = time(NULL); changed = 1;
		}
	}
	return end(OK, changed);
}

int dsRetRestoreResult(void *h, const DSKEY_DISK *key, DS_PROGRESS *r)
{
	return dsRetRollbackResult(h, key, r);
}

int dsGetSnapshots(void *h, int filter, const DSKEY_DISK *key, DS_LIST *list)
{
	(void)filter;
	SERVICE(h);
	begin();
	int changed = advance(), n = 0;
	char id[NAME_LEN];
	to_utf8(key->diskID, id, sizeof id);
	DS_SNAPSHOT *out = calloc(S.nsnaps + 1, sizeof(DS_SNAPSHOT));
	for (int i = 0; i < S.nsnaps; i++)
		if (!strcmp(S.snaps[i].id, id) && S.snaps[i].part == key->nPartitionNo) {
			out[n].snapshotKey.diskKey = *key;
			out[n].snapshotKey.snapshotTime = S.snaps[i].time;
			out[n].timeview = (void *)(intptr_t)(S.snaps[i].mounted ? 1 : 0);
			n++;
		}
	list->nCount = n;
	list->list = out;
	return end(OK, changed);
}

static Snap *find_snap(const DSKEY_SNAPSHOT *key)
{
	char id[NAME_LEN];
	to_utf8(key->diskKey.diskID, id, sizeof id);
	for (int i = 0; i < S.nsnaps; i++)
		if (!strcmp(S.snaps[i].id, id) && S.snaps[i].part == key->diskKey.nPartitionNo && S.snaps[i].time == key->snapshotTime)
			return &S.snaps[i];
	return NULL;
}

static void view_path(const Snap *s, char *out)
{
	snprintf(out, PATH_LEN, "%s/views/%s_%d_%ld", state_dir(), s->id, s->part, s->time);
}

int dsMountSnapshot(void *h, const DSKEY_SNAPSHOT *key)
{
	char path[PATH_LEN], manifest[PATH_LEN], line[PATH_LEN];
	SERVICE(h);
	begin();
	Snap *s = find_snap(key);
	if (!s) return end(E_DISK_NOT_FOUND, 0);
	if (s->mounted) return end(OK, 0);
	snprintf(path, sizeof path, "%s/views", state_dir());
	mkdir(path, 0755);
	view_path(s, path);
	mkdir(path, 0755);
	snprintf(manifest, sizeof manifest, "%s/snapshots/%s_%d_%ld.txt", state_dir(), s->id, s->part, s->time);
	FILE *in = fopen(manifest, "r");
	if (in && fgets(line, sizeof line, in)) {
		/* The first line describes the point; each further line is a name it recorded. */
		snprintf(manifest, sizeof manifest, "%s/restore-point.txt", path);
		FILE *out = fopen(manifest, "w");
		if (out) { fputs(line, out); fclose(out); }
		while (fgets(line, sizeof line, in)) {
			line[strcspn(line, "\n")] = 0;
			snprintf(manifest, sizeof manifest, "%s/%s", path, line);
			close(open(manifest, O_CREAT | O_WRONLY, 0644));
		}
	}
	if (in) fclose(in);
	s->mounted = time(NULL);
	return end(OK, 1);
}

static void remove_view(const char *path)
{
	char file[PATH_LEN];
	DIR *dir = opendir(path);
	struct dirent *e;
	while (dir && (e = readdir(dir)))
		if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) {
			snprintf(file, sizeof file, "%s/%s", path, e->d_name);
			unlink(file);
		}
	if (dir) closedir(dir);
	rmdir(path);
}

int dsUnmountSnapshot(void *h, const DSKEY_SNAPSHOT *key)
{
	char path[PATH_LEN];
	SERVICE(h);
	begin();
	Snap *s = find_snap(key);
	if (!s) return end(E_DISK_NOT_FOUND, 0);
	view_path(s, path);
	remove_view(path);
	s->mounted = 0;
	return end(OK, 1);
}

int dsGetTimeViewDisk(void *h, const DSKEY_SNAPSHOT *key, DS_LIST *list)
{
	char path[PATH_LEN];
	SERVICE(h);
	begin();
	Snap *s = find_snap(key);
	if (!s || !s->mounted) return end(E_DISK_NOT_FOUND, 0);
	if (time(NULL) < s->mounted + 1) return end(E_PARTITION_NOT_FOUND, 0);
	DS_DISK *d = calloc(1, sizeof(DS_DISK));
	view_path(s, path);
	to_wch(path, d->drives, PATH_LEN);
	to_wch(path, d->diskName, NAME_LEN);
	d->diskKey = key->diskKey;
	list->nCount = 1;
	list->list = d;
	return end(OK, 0);
}

/* 1 take snapshot, 2 resume, 3 cancel sync, 4 cancel rollback, 5 cancel snapshot, 6 cancel restore */
int dsPolicyAction(void *h, const DSKEY_DISK *key, int action)
{
	char id[NAME_LEN];
	SERVICE(h);
	begin();
	int changed = advance();
	Policy *p = find_policy(key);
	if (!p) return end(E_DISK_NOT_FOUND, changed);
	policy_id(p, id);
	long now = time(NULL);
	switch (action) {
	case 1:
		if (!policy_online(p)) return end(E_MIRROR_OFFLINE, changed);
		if (p->state != ST_WAITNEXT && p->state != ST_STOPPED && p->state != ST_WAITINIT) return end(E_OTHER_TASK, changed);
		p->state = ST_SNAPSHOTING; p->kind = 4; p->start = now; p->lastRun = now;
		return end(OK, 1);
	case 2:
		if (p->state == ST_STOPPED) p->state = ST_WAITNEXT;
		p->lastRun = now;
		return end(OK, 1);
	case 3: case 5:
		if (p->state != ST_SYNCING && p->state != ST_SNAPSHOTING) return end(E_NO_TASK, changed);
		p->state = ST_STOPPED;
		notify(5, 2, "Backup of %s was cancelled.", id);
		return end(OK, 1);
	case 4: case 6:
		if (p->state != ST_ROLLBACKING && p->state != ST_RESTORING) return end(E_NO_TASK, changed);
		p->state = ST_STOPPED; p->result = E_CANCELED;
		notify(5, 2, action == 4 ? "Rollback of %s was cancelled." : "Restore of %s was cancelled.", id);
		return end(OK, 1);
	}
	return end(I_INVALID_PARAM, changed);
}

int dsChangeMirrorConfig(void *h, const DS_MIRRORCONFIG *cfg)
{
	SERVICE(h);
	begin();
	Policy *p = find_policy(&cfg->diskKey);
	if (!p) return end(E_DISK_NOT_FOUND, 0);
	p->cfg = *cfg;
	p->lastRun = time(NULL);
	return end(OK, 1);
}

int dsEnableMirrorDisk(void *h, const DS_ENABLEMIRRORPARAM *param)
{
	char id[NAME_LEN], mid[NAME_LEN];
	SERVICE(h);
	begin();
	const DS_MIRRORCONFIG *cfg = &param->mirrorConfig;
	to_utf8(cfg->diskKey.diskID, id, sizeof id);
	to_utf8(cfg->mirrorKey.diskID, mid, sizeof mid);
	Disk *d = find_disk(id, cfg->diskKey.nPartitionNo);
	Mirror *m = find_mirror(mid);
	if (!d || !m) return end(E_DISK_NOT_FOUND, 0);
	if (find_policy(&cfg->diskKey) || mirror_in_use(m) || S.npolicies >= MAXN) return end(E_OTHER_TASK, 0);
	if (m->sectors < d->sectors) return end(I_NOT_ENOUGH_SPACE, 0);
	Policy *p = &S.policies[S.npolicies++];
	memset(p, 0, sizeof *p);
	p->cfg = *cfg;
	p->total = d->sectors / 2;
	p->state = ST_WAITINIT;
	p->start = p->lastRun = time(NULL);
	notify(0, 4, "Protection of %s was enabled.", id);
	return end(OK, 1);
}

int dsOriginalDiskSnapshots(void *h, const DSKEY_DISK *key, int clear)
{
	char id[NAME_LEN];
	SERVICE(h);
	begin();
	int found = 0;
	to_utf8(key->diskID, id, sizeof id);
	for (int i = S.nsnaps - 1; i >= 0; i--)
		if (!strcmp(S.snaps[i].id, id) && S.snaps[i].part == key->nPartitionNo) {
			found = 1;
			if (clear && !find_policy(key)) S.snaps[i] = S.snaps[--S.nsnaps];
		}
	return end(clear ? OK : found, clear);
}

int dsCheckConflictDisk(void *h, const DSKEY_DISK *key, DS_LIST *list)
{
	char id[NAME_LEN];
	SERVICE(h);
	begin();
	to_utf8(key->diskID, id, sizeof id);
	DS_CONFLICTPARTITION *out = calloc(MAXN, sizeof *out);
	int n = 0;
	/* A whole disk conflicts with each of its protected partitions, and a partition with a
	   protected whole disk. */
	for (int i = 0; i < S.npolicies; i++) {
		char pid[NAME_LEN];
		int part = S.policies[i].cfg.diskKey.nPartitionNo;
		policy_id(&S.policies[i], pid);
		if (!strcmp(pid, id) && part != key->nPartitionNo && (part == 0 || key->nPartitionNo == 0)) {
			Disk *d = find_disk(pid, part);
			out[n].diskNo = d ? d->no : 0;
			out[n].diskKey = S.policies[i].cfg.diskKey;
			n++;
		}
	}
	list->nCount = n;
	list->list = out;
	return end(OK, 0);
}

int dsRollback(void *h, const DSKEY_SNAPSHOT *key, int toSnapshot)
{
	char id[NAME_LEN];
	SERVICE(h);
	begin();
	int changed = advance();
	Policy *p = find_policy(&key->diskKey);
	if (!p || !find_snap(key)) return end(E_DISK_NOT_FOUND, changed);
	if (p->state != ST_WAITNEXT && p->state != ST_STOPPED) return end(E_OTHER_TASK, changed);
	policy_id(p, id);
	p->state = ST_ROLLBACKING; p->kind = toSnapshot ? 3 : 1; p->start = time(NULL); p->result = OK;
	snprintf(p->target, sizeof p->target, "%ld", (long)key->snapshotTime);
	return end(OK, 1);
}

int dsIsRollbackFinished(void *h, const DSKEY_DISK *key, int *finished)
{
	SERVICE(h);
	begin();
	int changed = advance();
	Policy *p = find_policy(key);
	if (!p) return end(E_DISK_NOT_FOUND, changed);
	*finished = p->state != ST_ROLLBACKING || time(NULL) >= p->start + activity_seconds();
	return end(OK, changed);
}

int dsRestorePrimary(void *h, const DSKEY_DISK *primary, int type, const DSKEY_DISK *target)
{
	SERVICE(h);
	begin();
	int changed = advance();
	Policy *p = find_policy(primary);
	if (!p) return end(E_DISK_NOT_FOUND, changed);
	/* A restore follows the finished rollback of the restore point to the library. */
	if (p->state == ST_ROLLBACKING ? time(NULL) < p->start + activity_seconds() : p->state != ST_WAITNEXT && p->state != ST_STOPPED)
		return end(E_OTHER_TASK, changed);
	p->state = ST_RESTORING; p->kind = 2; p->start = time(NULL); p->result = OK;
	to_utf8(type ? primary->diskID : target->diskID, p->target, sizeof p->target);
	return end(OK, 1);
}

/* The machine's restart, which needs no connection to the service. */
int dsRebootMachine(void)
{
	long now = time(NULL);
	begin();
	S.reboots++;
	/* The restart completes the restores and rollbacks that have finished copying. */
	for (int i = 0; i < S.npolicies; i++)
		if ((S.policies[i].state == ST_RESTORING || S.policies[i].state == ST_ROLLBACKING) && now >= S.policies[i].start + activity_seconds()) {
			S.policies[i].state = ST_WAITNEXT;
			S.policies[i].lastRun = now;
		}
	return end(OK, 1);
}

int dsGetSystemInfo(void *h, SAFESYSTEMINFO *info)
{
	SERVICE(h);
	begin();
	to_wch(S.sysId, info->systemDiskId, NAME_LEN);
	info->systemPartition = S.sysPart;
	to_wch(S.instId, info->installDiskId, NAME_LEN);
	info->installPartition = S.instPart;
	return end(OK, 0);
}

/* The policy that protects the system disk, whole or its system partition. */
static Policy *system_policy(void)
{
	DSKEY_DISK key;
	Policy *p;
	memset(&key, 0, sizeof key);
	to_wch(S.sysId, key.diskID, NAME_LEN);
	if (!(p = find_policy(&key))) { key.nPartitionNo = S.sysPart; p = find_policy(&key); }
	return p;
}

int dsGetBootProperties(void *h, BOOT_PROPERTIES *prop)
{
	SERVICE(h);
	begin();
	Policy *p = system_policy();
	/* Remote boot runs from the backup disk of the system disk's policy. */
	prop->isRemoteBoot = S.pxeClient && S.pxeServer && p;
	if (prop->isRemoteBoot) memcpy(prop->bootDiskId, p->cfg.mirrorKey.diskID, sizeof prop->bootDiskId);
	else to_wch("", prop->bootDiskId, NAME_LEN);
	return end(OK, 0);
}

/* 0: can remote boot be enabled (a policy protects the system disk), 1: is it enabled */
int dsPXEState(void *h, int query)
{
	if (!h || !service_running()) return 0;
	begin();
	return end(query ? S.pxeClient : system_policy() != NULL, 0);
}

int dsEnablePXEBoot(void *h, const uint8_t *mac, int reconfig)
{
	SERVICE(h);
	begin();
	if (reconfig && !S.pxeClient) return end(I_INVALID_PARAM, 0);
	memcpy(S.pxeMac, mac, 6);
	S.pxeClient = 1;
	return end(OK, 1);
}

int dsSetPXEBootOnServer(void *h, const REMOTEBOOT_PROPERTIES *prop, int enable)
{
	SERVICE(h);
	begin();
	if (!enable && !S.pxeServer) return end(I_INVALID_PARAM, 0);
	S.pxeServer = 1;
	S.pxeVid = prop->bootVid;
	return end(OK, 1);
}

int dsDisablePXEBoot(void *h, int onServer)
{
	SERVICE(h);
	begin();
	if (onServer) S.pxeServer = 0; else S.pxeClient = 0;
	return end(OK, 1);
}

int dsGetValidNICList(void *h, NIC_LIST *list)
{
	struct ifaddrs *all, *a;
	SERVICE(h);
	NIC_INFO *out = calloc(32, sizeof(NIC_INFO));
	int n = 0;
	if (getifaddrs(&all) == 0) {
		for (a = all; a && n < 32; a = a->ifa_next) {
			char path[PATH_LEN];
			unsigned m[6];
			if (!a->ifa_addr || a->ifa_addr->sa_family != AF_INET || (a->ifa_flags & IFF_LOOPBACK)) continue;
			snprintf(path, sizeof path, "/sys/class/net/%s/address", a->ifa_name);
			FILE *f = fopen(path, "r");
			if (f && fscanf(f, "%x:%x:%x:%x:%x:%x", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5]) == 6) {
				for (int k = 0; k < 6; k++) out[n].mac[k] = m[k];
				to_wch(a->ifa_name, out[n].description, 128);
				n++;
			}
			if (f) fclose(f);
		}
		freeifaddrs(all);
	}
	list->nics = out;
	list->count = n;
	return OK;
}

int dsFreeNICList(NIC_LIST *list) { free(list->nics); list->nics = NULL; list->count = 0; return OK; }

/* Repair brings every policy's offline backup disk back; refresh only rereads the disks. */
int dsRepairConnection(void *h, int refreshOnly)
{
	SERVICE(h);
	begin();
	int changed = 0;
	for (int i = 0; !refreshOnly && i < S.npolicies; i++)
		if (S.policies[i].offline) {
			S.policies[i].offline = 0;
			S.policies[i].lastRun = time(NULL);
			changed = 1;
		}
	return end(OK, changed);
}

int dsGetServiceLanguage(void *h, wch *buf, int size)
{
	SERVICE(h);
	begin();
	wcopy_out(S.lang, buf, size);
	return end(OK, 0);
}

int dsSetServiceLanguage(void *h, const wch *lang)
{
	SERVICE(h);
	begin();
	to_utf8(lang, S.lang, sizeof S.lang);
	return end(OK, 1);
}

int dsGetNotificationInfo(void *h, unsigned ts, unsigned sn, int max, DS_NOTIFICATIONS *out)
{
	char path[PATH_LEN], line[1024];
	SERVICE(h);
	begin();
	if (advance()) save();
	out->num = 0;
	out->list = calloc(max > 0 ? max : 1, sizeof(DS_NOTIFICATION));
	state_path(path, "notifications.txt");
	FILE *f = fopen(path, "r");
	while (f && (int)out->num < max && fgets(line, sizeof line, f)) {
		unsigned nsn, type;
		long stamp;
		int pos = 0;
		line[strcspn(line, "\r\n")] = 0;
		/* Only what came after the caller's last notification (timestamp, then serial number). */
		if (sscanf(line, "%u %u %ld %n", &nsn, &type, &stamp, &pos) < 3 || stamp < (long)ts || (stamp == (long)ts && nsn <= sn))
			continue;
		DS_NOTIFICATION *n = &out->list[out->num++];
		n->sn = nsn; n->type = type; n->timestamp = stamp; n->text = wdup(line + pos);
	}
	if (f) fclose(f);
	return end(OK, 0);
}

void dsFreeNotifications(DS_NOTIFICATIONS *n)
{
	for (unsigned i = 0; n && n->list && i < n->num; i++) free(n->list[i].text);
	if (n) { free(n->list); n->list = NULL; }
}

/* Writes a report of the service's state: policies, disks, servers, recent notifications. */
int dsTakeXray(void *h, const wch *file)
{
	char path[PATH_LEN], line[1024], id[NAME_LEN], mid[NAME_LEN];
	SERVICE(h);
	to_utf8(file, path, sizeof path);
	begin();
	int changed = advance();
	FILE *f = fopen(path, "w");
	if (!f) return end(I_INVALID_PARAM, changed);
	fprintf(f, "X-ray of the backup service, %ld\n\n[Disks]\n", (long)time(NULL));
	for (int i = 0; i < S.ndisks; i++)
		fprintf(f, "%s partition %d: %s, %lld sectors, %s\n", S.disks[i].id, S.disks[i].part, S.disks[i].name, S.disks[i].sectors, S.disks[i].drive);
	fprintf(f, "\n[Storage servers]\n");
	for (int i = 0; i < S.nservers; i++) fprintf(f, "%s (%s)\n", S.servers[i].name, S.servers[i].addr);
	for (int i = 0; i < S.nmirrors; i++) fprintf(f, "backup disk %s:%d, %lld sectors\n", S.mirrors[i].server, S.mirrors[i].vid, S.mirrors[i].sectors);
	fprintf(f, "\n[Policies]\n");
	for (int i = 0; i < S.npolicies; i++) {
		policy_id(&S.policies[i], id);
		to_utf8(S.policies[i].cfg.mirrorKey.diskID, mid, sizeof mid);
		fprintf(f, "%s partition %d -> %s: state %d, last backup %ld\n", id, S.policies[i].cfg.diskKey.nPartitionNo, mid,
			S.policies[i].state, S.policies[i].lastSync);
	}
	fprintf(f, "\n[Restore points]\n");
	for (int i = 0; i < S.nsnaps; i++) fprintf(f, "%s partition %d at %ld%s\n", S.snaps[i].id, S.snaps[i].part, S.snaps[i].time, S.snaps[i].mounted ? " (viewed)" : "");
	fprintf(f, "\n[Notifications]\n");
	state_path(path, "notifications.txt");
	FILE *n = fopen(path, "r");
	while (n && fgets(line, sizeof line, n)) fputs(line, f);
	if (n) fclose(n);
	fclose(f);
	return end(OK, changed);
}

/* ---------------------------------------------------------------- IMA: storage servers */
int imaBuildVersion(int *major, int *minor, int *beta)
{
	begin();
	*major = S.version[0]; *minor = S.version[1]; *beta = S.version[2];
	return end(OK, 0);
}

static ConfServer *conf_server(const char *host)
{
	for (int i = 0; i < S.nconfServers; i++)
		if (!strcasecmp(S.confServers[i].addr, host) || !strcasecmp(S.confServers[i].name, host)) return &S.confServers[i];
	return NULL;
}

static Server *known_server(const char *host)
{
	for (int i = 0; i < S.nservers; i++)
		if (!strcasecmp(S.servers[i].addr, host) || !strcasecmp(S.servers[i].name, host)) return &S.servers[i];
	return NULL;
}

int imaScanServerInfo(const wch *host, TDISCOVERYSERVERINFO *info)
{
	char h[NAME_LEN];
	struct in_addr a;
	to_utf8(host, h, sizeof h);
	if (!*h) return I_INVALID_PARAM;
	begin();
	ConfServer *c = conf_server(h);
	if (!c || inet_pton(AF_INET, c->addr, &a) != 1) return end(I_CONNECT_FAIL, 0);
	to_wch(c->name, info->name, NAME_LEN);
	memcpy(info->ip, &a, 4);
	return end(OK, 0);
}

static int check_account(const char *ip, const char *user, const char *password)
{
	if (!*ip) return I_INVALID_PARAM;
	if (!conf_server(ip)) return I_CONNECT_FAIL;
	return strcmp(user, S.user) || strcmp(password, S.password) ? I_AUTH_FAIL : OK;
}

int imaLoginServer(const wch *ip, int port, const wch *user, const wch *password, int flags, const wch *a, const wch *b)
{
	char i[NAME_LEN], u[NAME_LEN], p[NAME_LEN];
	(void)port; (void)flags; (void)a; (void)b;
	to_utf8(ip, i, sizeof i); to_utf8(user, u, sizeof u); to_utf8(password, p, sizeof p);
	begin();
	int r = check_account(i, u, p);
	if (r) return end(r, 0);
	ConfServer *c = conf_server(i);
	if (known_server(c->addr)) return end(OK, 0);
	if (S.nservers >= 16) return end(I_INVALID_PARAM, 0);
	Server *s = &S.servers[S.nservers++];
	memset(s, 0, sizeof *s);
	snprintf(s->addr, sizeof s->addr, "%s", c->addr);
	snprintf(s->name, sizeof s->name, "%s", c->name);
	return end(OK, 1);
}

int imaCheckLogin(const wch *ip, int port, const TAUTHINFO *auth)
{
	char i[NAME_LEN], u[NAME_LEN], p[NAME_LEN];
	(void)port;
	to_utf8(ip, i, sizeof i); to_utf8(auth->userName, u, sizeof u); to_utf8(auth->password, p, sizeof p);
	begin();
	return end(check_account(i, u, p), 0);
}

/* 0: enable the iSCSI protocol on a logged-in server, 1: test the connection */
int imaServerCall(const wch *ip, int port, int call)
{
	char i[NAME_LEN];
	(void)port;
	to_utf8(ip, i, sizeof i);
	begin();
	Server *s = known_server(i);
	if (!conf_server(i)) return end(I_CONNECT_FAIL, 0);
	if (!s) return end(I_SERVER_NOT_FOUND, 0);
	if (call == 0) s->protocol = 3;
	return end(OK, call == 0);
}

int imaAllocDisk(const wch *ip, int port, const wch *user, const wch *password, int sectors, int *vid)
{
	char i[NAME_LEN];
	long long used = 0;
	(void)port; (void)user; (void)password;
	to_utf8(ip, i, sizeof i);
	begin();
	Server *s = known_server(i);
	ConfServer *c = conf_server(i);
	if (!s || !c) return end(I_SERVER_NOT_FOUND, 0);
	int next = 100;
	for (int k = 0; k < S.nmirrors; k++) {
		if (!strcmp(S.mirrors[k].server, s->name)) used += S.mirrors[k].sectors;
		if (S.mirrors[k].vid >= next) next = S.mirrors[k].vid + 1;
	}
	if (sectors <= 0 || used + sectors > c->capacity || S.nmirrors >= MAXN) return end(I_NOT_ENOUGH_SPACE, 0);
	Mirror *m = &S.mirrors[S.nmirrors++];
	snprintf(m->server, sizeof m->server, "%s", s->name);
	m->vid = *vid = next;
	m->sectors = sectors;
	return end(OK, 1);
}

int imaSetRecoveryPwd(const wch *server, const wch *password)
{
	char n[NAME_LEN];
	to_utf8(server, n, sizeof n);
	begin();
	Server *s = known_server(n);
	if (!s) return end(I_SERVER_NOT_FOUND, 0);
	to_utf8(password, s->pwd, sizeof s->pwd);
	if (!*s->pwd) return end(I_INVALID_PARAM, 0);
	return end(OK, 1);
}

int imaISCSIExtendedSetting(const wch *ip, wch *portal, int set)
{
	char i[NAME_LEN];
	to_utf8(ip, i, sizeof i);
	begin();
	Server *s = known_server(i);
	if (!s) return end(I_SERVER_NOT_FOUND, 0);
	if (!set) to_wch(s->addr, portal, NAME_LEN);
	return end(OK, 0);
}

int imaGetServerlist(TSERVERLIST *list)
{
	begin();
	memset(list, 0, sizeof *list);
	for (int i = 0; i < S.nservers; i++) {
		to_wch(S.servers[i].name, list->entries[i].trueName, NAME_LEN);
		to_wch(S.servers[i].addr, list->entries[i].name, NAME_LEN);
		list->entries[i].enabledProtocol = S.servers[i].protocol;
	}
	list->count = S.nservers;
	return end(OK, 0);
}

int imaServerFlag(const wch *server, int *flag, int set)
{
	char n[NAME_LEN];
	to_utf8(server, n, sizeof n);
	begin();
	Server *s = known_server(n);
	if (!s) return end(I_SERVER_NOT_FOUND, 0);
	if (set) s->flag = *flag; else *flag = s->flag;
	return end(OK, set);
}

int imaRemoveServer(const wch *server)
{
	char n[NAME_LEN];
	to_utf8(server, n, sizeof n);
	begin();
	Server *s = known_server(n);
	if (!s) return end(I_SERVER_NOT_FOUND, 0);
	for (int i = 0; i < S.nmirrors; i++)
		if (!strcmp(S.mirrors[i].server, s->name) && mirror_in_use(&S.mirrors[i])) return end(834, 0);
	for (int i = S.nmirrors - 1; i >= 0; i--)
		if (!strcmp(S.mirrors[i].server, s->name)) S.mirrors[i] = S.mirrors[--S.nmirrors];
	*s = S.servers[--S.nservers];
	return end(OK, 1);
}

/* ---------------------------------------------------------------- IMA: licence (always refuses) */
int imaGetLicenseEx(TLICENSE_KEYCODES *k)
{
	k->count = 0;
	k->keycodes = calloc(1, sizeof(wch *));
	return L_NO_LICENSE;
}

int imaFreeLicenseStructure(TLICENSE_KEYCODES *k) { free(k->keycodes); k->keycodes = NULL; return OK; }
int imaExportRegistrat(const wch *key, const wch *path) { (void)key; (void)path; return L_NO_LICENSE; }
int imaImportSignatureEx(const wch *path, wch *key, int size) { (void)path; wcopy_out("", key, size); return L_INVALID_KEY; }
int imaRemoveLicense(const wch *key) { (void)key; return L_INVALID_KEY; }
int imaRegisterKeycode(const wch *key) { return key && *key ? L_INVALID_KEY : I_INVALID_PARAM; }
int imaCheckLicense(int qualifier, uint32_t *result) { (void)qualifier; *result = 0; return L_NO_LICENSE; }

/* ---------------------------------------------------------------- string table */
typedef struct { char key[128]; wch *value; } Entry;
typedef struct { char path[PATH_LEN], prefix[NAME_LEN], suffix[16]; Entry *entries; int count; wch *scratch; } StringTable;

static void table_file(const StringTable *t, const char *lang, char *out)
{
	snprintf(out, PATH_LEN, "%s/%s_%s.%s", t->path, t->prefix, lang, t->suffix);
}

void *AL_stInit(const wch *path, const wch *prefix, const wch *suffix)
{
	StringTable *t = calloc(1, sizeof *t);
	to_utf8(path, t->path, sizeof t->path);
	to_utf8(prefix, t->prefix, sizeof t->prefix);
	to_utf8(suffix, t->suffix, sizeof t->suffix);
	return t;
}

static void table_clear(StringTable *t)
{
	for (int i = 0; i < t->count; i++) free(t->entries[i].value);
	free(t->entries);
	t->entries = NULL;
	t->count = 0;
}

void AL_stFini(StringTable *t)
{
	if (!t) return;
	table_clear(t);
	free(t->scratch);
	free(t);
}

uint8_t AL_stIsLangSupported(StringTable *t, const wch *lang)
{
	char l[32], file[PATH_LEN];
	if (!t) return 0;
	to_utf8(lang, l, sizeof l);
	table_file(t, l, file);
	return *l && access(file, R_OK) == 0;
}

int AL_stSetLang(StringTable *t, const wch *lang)
{
	char l[32], file[PATH_LEN], line[2048];
	if (!t) return 0;
	to_utf8(lang, l, sizeof l);
	table_file(t, l, file);
	FILE *f = fopen(file, "r");
	if (!f) return 0;
	table_clear(t);
	while (fgets(line, sizeof line, f)) {
		char *eq = strchr(line, '=');
		line[strcspn(line, "\r\n")] = 0;
		if (line[0] == '#' || !eq) continue;
		*eq = 0;
		t->entries = realloc(t->entries, (t->count + 1) * sizeof(Entry));
		snprintf(t->entries[t->count].key, sizeof t->entries[0].key, "%s", line);
		t->entries[t->count].value = wdup(eq + 1);
		t->count++;
	}
	fclose(f);
	return t->count;
}

const wch *AL_stGetValue(StringTable *t, const wch *key, const wch *def)
{
	char k[128];
	size_t n = 0;
	to_utf8(key, k, sizeof k);
	for (int i = 0; i < t->count; i++)
		if (!strcmp(t->entries[i].key, k)) return t->entries[i].value;
	while (def && def[n]) n++;
	free(t->scratch);
	t->scratch = calloc(n + 1, sizeof(wch));
	if (n) memcpy(t->scratch, def, n * sizeof(wch));
	return t->scratch;
}

void AL_stGetSupportedLangs(StringTable *t, AL_STR_ARRAY *arr)
{
	char head[PATH_LEN], tail[32];
	DIR *dir = opendir(t->path);
	struct dirent *e;
	arr->items = NULL;
	arr->count = 0;
	snprintf(head, sizeof head, "%s_", t->prefix);
	snprintf(tail, sizeof tail, ".%s", t->suffix);
	while (dir && (e = readdir(dir))) {
		size_t len = strlen(e->d_name), hl = strlen(head), tl = strlen(tail);
		if (len <= hl + tl || strncmp(e->d_name, head, hl) || strcmp(e->d_name + len - tl, tail)) continue;
		e->d_name[len - tl] = 0;
		arr->items = realloc(arr->items, (arr->count + 1) * sizeof(wch *));
		arr->items[arr->count++] = wdup(e->d_name + hl);
	}
	if (dir) closedir(dir);
}

int AL_s_arr_count(const AL_STR_ARRAY *arr) { return arr->count; }
const wch *AL_s_arr_get_at_c_str(const AL_STR_ARRAY *arr, int i) { return i >= 0 && i < arr->count ? arr->items[i] : NULL; }

void AL_s_arr_destroy(AL_STR_ARRAY *arr)
{
	for (int i = 0; i < arr->count; i++) free(arr->items[i]);
	free(arr->items);
	arr->items = NULL;
	arr->count = 0;
}

/* ---------------------------------------------------------------- kernel32, shell32, msvcrt */
int GetVersionExW(OSVERSIONINFOEX *info)
{
	const char *env = getenv("DSSTUB_OS_MAJOR");
	if (!info || info->size < (int)sizeof(OSVERSIONINFOEX)) return 0;
	info->major = env ? atoi(env) : 5;
	info->minor = 1;
	info->build = 2600;
	info->platform = 2;
	to_wch("", info->csd, 128);
	return 1;
}

void GetLocalTime(SYSTEMTIME *st)
{
	struct timeval tv;
	struct tm tm;
	gettimeofday(&tv, NULL);
	localtime_r(&tv.tv_sec, &tm);
	st->year = tm.tm_year + 1900; st->month = tm.tm_mon + 1; st->dayOfWeek = tm.tm_wday; st->day = tm.tm_mday;
	st->hour = tm.tm_hour; st->minute = tm.tm_min; st->second = tm.tm_sec; st->ms = tv.tv_usec / 1000;
}

TM32 *_localtime32(const int32_t *t)
{
	static __thread TM32 out;
	struct tm tm;
	time_t v = *t;
	if (!localtime_r(&v, &tm)) return NULL;
	out.sec = tm.tm_sec; out.min = tm.tm_min; out.hour = tm.tm_hour; out.mday = tm.tm_mday; out.mon = tm.tm_mon;
	out.year = tm.tm_year; out.wday = tm.tm_wday; out.yday = tm.tm_yday; out.isdst = tm.tm_isdst;
	return &out;
}

int32_t _mktime32(TM32 *t)
{
	struct tm tm;
	memset(&tm, 0, sizeof tm);
	tm.tm_sec = t->sec; tm.tm_min = t->min; tm.tm_hour = t->hour; tm.tm_mday = t->mday; tm.tm_mon = t->mon;
	tm.tm_year = t->year; tm.tm_isdst = t->isdst;
	time_t v = mktime(&tm);
	t->sec = tm.tm_sec; t->min = tm.tm_min; t->hour = tm.tm_hour; t->mday = tm.tm_mday; t->mon = tm.tm_mon;
	t->year = tm.tm_year; t->wday = tm.tm_wday; t->yday = tm.tm_yday; t->isdst = tm.tm_isdst;
	return v > 0x7fffffff ? -1 : (int32_t)v;
}

/* Opens a file or folder with the desktop's opener where there is one. */
intptr_t ShellExecuteW(void *hwnd, const wch *verb, const wch *file, const wch *params, const wch *dir, int show)
{
	char f[PATH_LEN];
	(void)hwnd; (void)verb; (void)params; (void)dir; (void)show;
	to_utf8(file, f, sizeof f);
	if (access(f, F_OK) != 0) return 2;
	if (fork() == 0) {
		execlp("xdg-open", "xdg-open", f, (char *)NULL);
		_exit(127);
	}
	return 42;
}

/* Named events: a ManualResetEvent made through Mono's embedding API, so that managed code can
   wait on its handle. A lock file under the state folder holds the name; another process that
   holds it makes CreateEvent report ERROR_ALREADY_EXISTS (183). SetEvent from any process leaves
   a mark file that a watcher thread turns into a Set of the event. */
typedef struct { void *handle; uint32_t gch; int fd; char mark[PATH_LEN]; } NamedEvent;
static NamedEvent g_events[16];

static MonoMethod *event_method(const char *name)
{
	MonoClass *cls = mono_class_from_name(mono_get_corlib(), "System.Threading", "EventWaitHandle");
	return mono_class_get_method_from_name(cls, name, 0);
}

static void *event_watch(void *arg)
{
	NamedEvent *e = arg;
	while (e->handle) {
		if (access(e->mark, F_OK) == 0) {
			/* Attached only while it calls in, so that it never holds the runtime open. */
			MonoThread *thread = mono_thread_attach(mono_get_root_domain());
			mono_runtime_invoke(event_method("Set"), mono_gchandle_get_target(e->gch), NULL, NULL);
			mono_thread_detach(thread);
			unlink(e->mark);
		}
		usleep(200000);
	}
	return NULL;
}

void *CreateEvent(void *attr, int manual, int initial, const char *name)
{
	char path[PATH_LEN];
	NamedEvent *e = NULL;
	(void)attr; (void)manual;
	for (int i = 0; i < 16 && !e; i++) if (!g_events[i].handle) e = &g_events[i];
	if (!e) { errno = 8; return NULL; }
	MonoClass *cls = mono_class_from_name(mono_get_corlib(), "System.Threading", "ManualResetEvent");
	MonoObject *obj = mono_object_new(mono_domain_get(), cls);
	MonoMethod *ctor = mono_class_get_method_from_name(cls, ".ctor", 1);
	int32_t state = initial != 0;
	void *args[1] = { &state };
	mono_runtime_invoke(ctor, obj, args, NULL);
	MonoClass *wait = mono_class_from_name(mono_get_corlib(), "System.Threading", "WaitHandle");
	MonoObject *h = mono_runtime_invoke(mono_class_get_method_from_name(wait, "get_Handle", 0), obj, NULL, NULL);
	e->gch = mono_gchandle_new(obj, 0);
	e->handle = *(void **)mono_object_unbox(h);
	e->fd = -1;
	errno = 0;
	if (name && *name) {
		snprintf(path, sizeof path, "%s/event-%s.lock", state_dir(), name);
		e->fd = open(path, O_CREAT | O_RDWR, 0644);
		snprintf(e->mark, sizeof e->mark, "%s/event-%s.set", state_dir(), name);
		if (e->fd >= 0 && flock(e->fd, LOCK_EX | LOCK_NB) != 0) {
			close(e->fd);
			e->fd = -1;
			errno = 183;
		} else {
			pthread_t th;
			unlink(e->mark);
			pthread_create(&th, NULL, event_watch, e);
			pthread_detach(th);
		}
	}
	return e->handle;
}

static NamedEvent *find_event(void *handle)
{
	for (int i = 0; i < 16; i++) if (handle && g_events[i].handle == handle) return &g_events[i];
	return NULL;
}

int SetEvent(void *handle)
{
	NamedEvent *e = find_event(handle);
	if (!e) return 0;
	if (e->mark[0]) close(open(e->mark, O_CREAT | O_WRONLY, 0644));
	mono_runtime_invoke(event_method("Set"), mono_gchandle_get_target(e->gch), NULL, NULL);
	return 1;
}

int ResetEvent(void *handle)
{
	NamedEvent *e = find_event(handle);
	if (!e) return 0;
	mono_runtime_invoke(event_method("Reset"), mono_gchandle_get_target(e->gch), NULL, NULL);
	return 1;
}

int CloseHandle(void *handle)
{
	NamedEvent *e = find_event(handle);
	if (!e) { errno = 6; return 0; }
	if (e->fd >= 0) close(e->fd);
	e->handle = NULL;
	mono_gchandle_free(e->gch);
	return 1;
}
