/* Stand-in for Windows COM activation (ole32's CoCreateInstance) and for the native duplicate-file
   engine, for running FileDuplicate under Mono on Linux, where Mono loads it as libole32.so from
   LD_LIBRARY_PATH. Build: gcc -shared -fPIC -o stubs/libole32.so stubs/ole32.c
   The engine scans the current directory for files whose bytes equal an earlier file's, and cleans
   the copies it found by deleting them or moving them into $HOME/.local/share/Trash/files. Each call
   does its work synchronously and fires its events on the caller's thread. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef int32_t HRESULT;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)

static const GUID CLSID_Engine = {0xC0C897A9, 0x81E4, 0x4A3F, {0xB9, 0x53, 0xA6, 0xE7, 0xFC, 0x99, 0xC6, 0xD5}};
static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IDispatch = {0x00020400, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IFileDuplicate = {0xCA72EFB7, 0xD2DF, 0x4ECF, {0xA9, 0xFB, 0x89, 0x66, 0x8C, 0x40, 0xBB, 0x1E}};
static const GUID IID_Events = {0xC05D1F8A, 0x26EF, 0x42BD, {0x94, 0xFC, 0xE2, 0x07, 0x61, 0x6B, 0x8D, 0x28}};
static const GUID IID_IConnectionPointContainer = {0xB196B284, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};
static const GUID IID_IConnectionPoint = {0xB196B286, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};

/* Slots of the sink's vtable (IDispatch's 7, then _IFileDuplicateEvents in declaration order). */
enum { ON_ERROR = 7, ON_SCAN_START, ON_SCAN_ITEM_CHANGED, ON_SCAN_FINISH, ON_CLEAN_START, ON_CLEAN_FINISH, ON_PROGRESS };
#define VARIANT_BOOL(b) ((b) ? -1 : 0)

typedef struct Engine Engine;
/* One interface of the engine. The connection point has an identity of its own, so that the
   provider's Marshal.ReleaseComObject on it leaves the engine's wrapper alone. */
typedef struct { void **vtbl; Engine *engine; } Iface;
typedef struct { uint32_t cookie; void *sink; } Sink;
typedef struct { char *path; off_t size; } File;
struct Engine {
	Iface main, container, point;
	long refs;
	Sink *sinks;
	size_t sink_count;
	uint32_t last_cookie;
	char **copies;
	size_t copy_count;
	File *originals; /* files seen by the running scan that are not copies */
	size_t original_count;
	int scan_abort, clean_abort;
};

typedef HRESULT (*Method)(void *, intptr_t);
static int same_guid(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof *a) == 0; }
static HRESULT NotImplemented(void) { return E_NOTIMPL; }

static uint32_t AddRef(Iface *self) { return ++self->engine->refs; }

/* Releases a sink through IUnknown::Release, its vtable's third slot. */
static void release_sink(void *sink) { ((uint32_t (*)(void *))(*(void ***)sink)[2])(sink); }

static void clear_copies(Engine *e)
{
	for (size_t i = 0; i < e->copy_count; i++)
		free(e->copies[i]);
	e->copy_count = 0;
}

static uint32_t Release(Iface *self)
{
	Engine *e = self->engine;
	if (--e->refs)
		return e->refs;
	for (size_t i = 0; i < e->sink_count; i++)
		release_sink(e->sinks[i].sink);
	clear_copies(e);
	free(e->copies);
	free(e->sinks);
	free(e);
	return 0;
}

static HRESULT QueryInterface(Iface *self, const GUID *iid, void **out)
{
	Engine *e = self->engine;
	Iface *found = NULL;
	if (self == &e->point)
		found = same_guid(iid, &IID_IUnknown) || same_guid(iid, &IID_IConnectionPoint) ? self : NULL;
	else if (same_guid(iid, &IID_IUnknown) || same_guid(iid, &IID_IDispatch) || same_guid(iid, &IID_IFileDuplicate))
		found = &e->main;
	else if (same_guid(iid, &IID_IConnectionPointContainer))
		found = &e->container;
	*out = found;
	if (!found)
		return E_NOINTERFACE;
	AddRef(found);
	return S_OK;
}

/* Calls one event on every advised sink. The argument goes in the first integer register, where the
   sink's method reads its int, unsigned int, VARIANT_BOOL or BSTR (and an event without one ignores it). */
static void fire(Engine *e, int slot, intptr_t arg)
{
	for (size_t i = 0; i < e->sink_count; i++)
		((Method)(*(void ***)e->sinks[i].sink)[slot])(e->sinks[i].sink, arg);
}

/* Fires an event whose argument is a BSTR: UTF-16 text ending in a 0 character, preceded by its
   length in bytes. */
static void fire_text(Engine *e, int slot, const char *text)
{
	size_t in = strlen(text), left = in * 2;
	char *bstr = calloc(1, 4 + left + 2), *src = (char *)text, *dst = bstr + 4;
	iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
	iconv(cd, &src, &in, &dst, &left);
	iconv_close(cd);
	*(uint32_t *)bstr = (uint32_t)(dst - bstr - 4);
	fire(e, slot, (intptr_t)(bstr + 4));
	free(bstr);
}

static int same_content(const char *a, FILE *fb)
{
	FILE *fa = fopen(a, "rb");
	int ca, cb = 0;
	if (!fa)
		return 0;
	rewind(fb);
	while ((ca = getc(fa)) == (cb = getc(fb)) && ca != EOF)
		;
	fclose(fa);
	return ca == cb;
}

static void scan_file(Engine *e, char *path, off_t size)
{
	FILE *f;
	fire_text(e, ON_PROGRESS, path);
	if (!(f = fopen(path, "rb"))) {
		fire(e, ON_ERROR, errno);
		free(path);
		return;
	}
	for (size_t i = 0; i < e->original_count; i++)
		if (e->originals[i].size == size && same_content(e->originals[i].path, f)) {
			fclose(f);
			e->copies = realloc(e->copies, (e->copy_count + 1) * sizeof *e->copies);
			e->copies[e->copy_count++] = path;
			fire(e, ON_SCAN_ITEM_CHANGED, (intptr_t)(e->copy_count - 1));
			return;
		}
	fclose(f);
	e->originals = realloc(e->originals, (e->original_count + 1) * sizeof *e->originals);
	e->originals[e->original_count++] = (File){path, size};
}

static int by_name(const struct dirent **a, const struct dirent **b) { return strcmp((*a)->d_name, (*b)->d_name); }

/* Walks dir ("" for the current directory) and its subfolders in name order. */
static void scan_dir(Engine *e, const char *dir)
{
	struct dirent **names;
	int count = scandir(*dir ? dir : ".", &names, NULL, by_name);
	if (count < 0) {
		fire(e, ON_ERROR, errno);
		return;
	}
	for (int i = 0; i < count; i++) {
		char *path;
		struct stat st;
		if (!e->scan_abort && strcmp(names[i]->d_name, ".") && strcmp(names[i]->d_name, "..")) {
			asprintf(&path, "%s%s%s", dir, *dir ? "/" : "", names[i]->d_name);
			if (lstat(path, &st))
				fire(e, ON_ERROR, errno);
			else if (S_ISREG(st.st_mode)) {
				scan_file(e, path, st.st_size);
				path = NULL;
			} else if (S_ISDIR(st.st_mode))
				scan_dir(e, path);
			free(path);
		}
		free(names[i]);
	}
	free(names);
}

static HRESULT SearchCopyStart(Iface *self)
{
	Engine *e = self->engine;
	e->scan_abort = 0;
	clear_copies(e);
	fire(e, ON_SCAN_START, 0);
	scan_dir(e, "");
	for (size_t i = 0; i < e->original_count; i++)
		free(e->originals[i].path);
	free(e->originals);
	e->originals = NULL;
	e->original_count = 0;
	fire(e, ON_SCAN_FINISH, VARIANT_BOOL(e->scan_abort));
	return S_OK;
}

static HRESULT SearchCopyAbort(Iface *self) { self->engine->scan_abort = 1; return S_OK; }

/* Moves path into the recycle bin, under a name not yet taken there. */
static int recycle(const char *path)
{
	const char *slash = strrchr(path, '/'), *base = slash ? slash + 1 : path;
	char *bin, *target;
	struct stat st;
	int result;
	asprintf(&bin, "%s/.local/share/Trash/files", getenv("HOME"));
	for (char *part = bin + 1; (part = strchr(part, '/')); *part++ = '/') {
		*part = 0;
		mkdir(bin, 0700);
	}
	mkdir(bin, 0700);
	asprintf(&target, "%s/%s", bin, base);
	for (int n = 2; lstat(target, &st) == 0; n++) {
		free(target);
		asprintf(&target, "%s/%s.%d", bin, base, n);
	}
	result = rename(path, target);
	free(target);
	free(bin);
	return result;
}

static HRESULT CleaningStart(Iface *self, short isInRecycle)
{
	Engine *e = self->engine;
	size_t done = 0;
	e->clean_abort = 0;
	fire(e, ON_CLEAN_START, 0);
	for (; done < e->copy_count && !e->clean_abort; done++) {
		char *path = e->copies[done];
		fire_text(e, ON_PROGRESS, path);
		if ((isInRecycle ? recycle(path) : remove(path)) != 0)
			fire(e, ON_ERROR, errno);
		free(path);
	}
	e->copy_count -= done;
	memmove(e->copies, e->copies + done, e->copy_count * sizeof *e->copies);
	fire(e, ON_CLEAN_FINISH, VARIANT_BOOL(e->clean_abort));
	return S_OK;
}

static HRESULT CleaningAbort(Iface *self) { self->engine->clean_abort = 1; return S_OK; }

static HRESULT ClearParams(Iface *self) { clear_copies(self->engine); return S_OK; }

static HRESULT FindConnectionPoint(Iface *self, const GUID *iid, void **out)
{
	*out = NULL;
	if (!same_guid(iid, &IID_Events))
		return CONNECT_E_NOCONNECTION;
	*out = &self->engine->point;
	AddRef(*out);
	return S_OK;
}

static HRESULT GetConnectionInterface(Iface *self, GUID *iid) { *iid = IID_Events; return S_OK; }

static HRESULT GetConnectionPointContainer(Iface *self, void **out)
{
	*out = &self->engine->container;
	AddRef(*out);
	return S_OK;
}

static HRESULT Advise(Iface *self, void *unknown, uint32_t *cookie)
{
	Engine *e = self->engine;
	void *sink;
	HRESULT hr = ((HRESULT (*)(void *, const GUID *, void **))(*(void ***)unknown)[0])(unknown, &IID_Events, &sink);
	if (hr != S_OK)
		return hr;
	e->sinks = realloc(e->sinks, (e->sink_count + 1) * sizeof *e->sinks);
	e->sinks[e->sink_count++] = (Sink){*cookie = ++e->last_cookie, sink};
	return S_OK;
}

static HRESULT Unadvise(Iface *self, uint32_t cookie)
{
	Engine *e = self->engine;
	for (size_t i = 0; i < e->sink_count; i++)
		if (e->sinks[i].cookie == cookie) {
			void *sink = e->sinks[i].sink;
			memmove(e->sinks + i, e->sinks + i + 1, (--e->sink_count - i) * sizeof *e->sinks);
			release_sink(sink);
			return S_OK;
		}
	return CONNECT_E_NOCONNECTION;
}

static void *main_vtbl[] = {QueryInterface, AddRef, Release, NotImplemented, NotImplemented, NotImplemented,
	NotImplemented, SearchCopyStart, SearchCopyAbort, CleaningStart, CleaningAbort, ClearParams};
static void *container_vtbl[] = {QueryInterface, AddRef, Release, NotImplemented, FindConnectionPoint};
static void *point_vtbl[] = {QueryInterface, AddRef, Release, GetConnectionInterface, GetConnectionPointContainer,
	Advise, Unadvise, NotImplemented};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
	Engine *e;
	HRESULT hr;
	*out = NULL;
	if (!same_guid(clsid, &CLSID_Engine))
		return REGDB_E_CLASSNOTREG;
	e = calloc(1, sizeof *e);
	e->main = (Iface){main_vtbl, e};
	e->container = (Iface){container_vtbl, e};
	e->point = (Iface){point_vtbl, e};
	e->refs = 1;
	hr = QueryInterface(&e->main, iid, out);
	Release(&e->main);
	return hr;
}
