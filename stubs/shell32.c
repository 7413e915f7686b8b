/*
 * Stand-in for the Windows shell (shell32.dll) on machines that have none, built into
 * libshell32.so beside the program, where Mono looks for shell32.dll. A COM object is a struct
 * whose first member points to its method table; only the slots the project calls are filled,
 * in the Windows order, the others are 0.
 */
#include <stdlib.h>

typedef struct Object
{
	void **vtbl;
	char *path;
} Object;

static unsigned Release(Object *pObject)
{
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

static void *MallocMethods[] = { 0, 0, Release, 0, 0, Free };
static void *FolderMethods[] = { 0, 0, Release };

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
