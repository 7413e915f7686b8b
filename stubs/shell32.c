/*
 * Stand-in for the Windows shell (shell32.dll), built into libshell32.so. A COM object points
 * to its method table, where only the slots the project calls are filled; SENDTO names the
 * Send To folder.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define E_FAIL ((int)0x80004005)

typedef struct Object
{
	void **vtbl;
	char *path;
	struct dirent **entries;
	int count, next;
} Object;

static unsigned Release(Object *pObject)
{
	for (int i = 0; i < pObject->count; i++)
		free(pObject->entries[i]);
	free(pObject->entries);
	free(pObject->path);
	free(pObject);
	return 0;
}

static void Free(Object *pMalloc, void *pv)
{
	free(pv);
}

static void *Make(void **vtbl, char *path)
{
	Object *pObject = calloc(1, sizeof(Object));
	pObject->vtbl = vtbl;
	pObject->path = path;
	return pObject;
}

/* An item ID is a ushort size and one path part with its NUL; a zero size ends the list. */
static void *NewId(const char *part)
{
	unsigned short size = 2 + strlen(part) + 1;
	char *pidl = calloc(1, size + 2);
	memcpy(pidl, &size, 2);
	strcpy(pidl + 2, part);
	return pidl;
}

/* A list's path is its parts joined with "/"; an absolute list's first part is absolute. */
static char *PathOf(const char *pidl)
{
	char *path = calloc(1, 4096);
	for (unsigned short size; memcpy(&size, pidl, 2), size; pidl += size)
		strcat(strcat(path, *path ? "/" : ""), pidl + 2);
	return path;
}

static int Next(Object *pEnum, unsigned count, void **ppidl, unsigned *pFetched)
{
	int found = pEnum->next < pEnum->count;
	if (found)
		*ppidl = NewId(pEnum->entries[pEnum->next++]->d_name);
	if (pFetched)
		*pFetched = found;
	return !found;
}

static void *EnumMethods[] = { 0, 0, Release, Next };

static int NotHidden(const struct dirent *entry)
{
	return entry->d_name[0] != '.';
}

static int EnumObjects(Object *pFolder, void *hwnd, unsigned flags, void **ppEnum)
{
	struct dirent **entries;
	int count = scandir(pFolder->path, &entries, NotHidden, alphasort);
	if (count < 0)
		return E_FAIL;
	Object *pEnum = *ppEnum = Make(EnumMethods, 0);
	pEnum->entries = entries;
	pEnum->count = count;
	return 0;
}

static int DragEnter(Object *pTarget, Object *pData, unsigned keys, int64_t point, unsigned *pEffect)
{
	*pEffect = 1;
	return 0;
}

/* Copies the file into a target that is a folder, under the file's own name. */
static int Drop(Object *pTarget, Object *pData)
{
	char path[4096], buffer[4096];
	snprintf(path, sizeof(path), "%s/%s", pTarget->path, basename(pData->path));
	FILE *in = fopen(pData->path, "rb"), *out = in ? fopen(path, "wb") : 0;
	int ok = out != 0;
	for (size_t n; ok && (n = fread(buffer, 1, sizeof(buffer), in)) > 0;)
		ok = fwrite(buffer, 1, n, out) == n;
	if (in)
		fclose(in);
	if (out && fclose(out))
		ok = 0;
	return ok ? 0 : E_FAIL;
}

static void *DataMethods[] = { 0, 0, Release };
static void *DropMethods[] = { 0, 0, Release, DragEnter, 0, 0, Drop };

/* The UTF-16 path as one ID holding the path. */
static int ParseDisplayName(Object *pDesktop, void *hwnd, void *pbc, uint16_t *name, unsigned *pEaten, void **ppidl)
{
	char path[4096], *in = (char *)name, *out = path;
	size_t inLeft = 0, outLeft = sizeof(path) - 1;
	while (name[inLeft / 2])
		inLeft += 2;
	iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
	iconv(cd, &in, &inLeft, &out, &outLeft);
	iconv_close(cd);
	*out = 0;
	*ppidl = NewId(path);
	return 0;
}

/* On the desktop, a data object for the file; on a folder, a drop target for its entry. */
static int GetUIObjectOf(Object *pFolder, void *hwnd, unsigned count, const char **apidl, void *riid, unsigned *reserved, void **ppv)
{
	char *path = PathOf(apidl[0]), *full = path;
	if (pFolder->path && asprintf(&full, "%s/%s", pFolder->path, path) >= 0)
		free(path);
	*ppv = Make(pFolder->path ? DropMethods : DataMethods, full);
	return 0;
}

static int BindToObject(Object *pFolder, const char *pidl, void *pbc, void *riid, void **ppv);

static void *MallocMethods[] = { 0, 0, Release, 0, 0, Free };
static void *FolderMethods[] = { 0, 0, Release, ParseDisplayName, EnumObjects, BindToObject, 0, 0, 0, 0, GetUIObjectOf };

static int BindToObject(Object *pFolder, const char *pidl, void *pbc, void *riid, void **ppv)
{
	*ppv = Make(FolderMethods, PathOf(pidl));
	return 0;
}

int SHGetMalloc(void **ppMalloc)
{
	*ppMalloc = Make(MallocMethods, 0);
	return 0;
}

int SHGetDesktopFolder(void **ppshf)
{
	*ppshf = Make(FolderMethods, 0);
	return 0;
}

int SHGetSpecialFolderLocation(void *hwnd, int folder, void **ppidl)
{
	const char *path = getenv("SENDTO");
	if (folder != 9 || !path)
		return E_FAIL;
	*ppidl = NewId(path);
	return 0;
}

int GdiplusStartup(uintptr_t *token, const uint32_t *input, void *output);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipCreateHICONFromBitmap(void *bitmap, void **hicon);
int GdipDisposeImage(void *image);

/* The display name is the last part without its extension; the icon a plain 16x16 square. */
unsigned SHGetFileInfoA(const char *pidl, unsigned attributes, void *info)
{
	static uintptr_t token;
	static uint32_t pixels[16 * 16], input[8] = { 1 };
	if (!token)
	{
		GdiplusStartup(&token, input, 0);
		for (int i = 0; i < 16 * 16; i++)
			pixels[i] = 0xff4080c0;
	}
	char *path = PathOf(pidl), *name = basename(path);
	char *dot = strrchr(name, '.');
	if (dot && dot != name)
		*dot = 0;
	/* SHFILEINFOA: hIcon, iIcon, dwAttributes, then szDisplayName[260]. */
	strncpy((char *)info + 16, name, 259);
	free(path);
	void *bitmap;
	GdipCreateBitmapFromScan0(16, 16, 16 * 4, 0x26200a, pixels, &bitmap);
	GdipCreateHICONFromBitmap(bitmap, (void **)info);
	GdipDisposeImage(bitmap);
	return 1;
}
