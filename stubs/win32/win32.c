/*
 * Stand-in for the Windows DLLs Spider.exe calls (kernel32, winmm, shell32, user32, gdi32) under
 * Mono on Linux. Spider.exe.config's <dllmap> entries send those DLLs' P/Invoke calls to this
 * library (libwin32stub.so, built by Spider.csproj with gcc beside Spider.exe). Where Linux can do
 * the work a function does it with the Linux call that matches it; where the call belongs to the
 * Windows host itself (a sound device, native windows and device contexts) it is a plain stand-in
 * that returns what the Windows call returns when it cannot do its work.
 */
#include <sys/statvfs.h>
#include <stdint.h>
#include <string.h>
#include <ctype.h>
#include <stdio.h>
#include <dlfcn.h>
#include <unistd.h>

/*
 * kernel32 GetDiskFreeSpace as FreeSpace.DiskFreeSpace declares it: a path and four `ref long`
 * (64-bit) outputs; returns a Win32 BOOL. One "cluster" is one statvfs fragment of f_frsize
 * bytes; free clusters are those the caller may use (f_bavail), as on Windows.
 */
int GetDiskFreeSpace(const char *rootPathName, int64_t *sectorsPerCluster, int64_t *bytesPerSector,
	int64_t *numberOfFreeClusters, int64_t *totalNumberOfClusters)
{
	struct statvfs st;

	if (rootPathName == 0 || statvfs(rootPathName, &st) != 0)
		return 0;
	*sectorsPerCluster = 1;
	*bytesPerSector = (int64_t)st.f_frsize;
	*numberOfFreeClusters = (int64_t)st.f_bavail;
	*totalNumberOfClusters = (int64_t)st.f_blocks;
	return 1;
}

/*
 * winmm PlaySound (SoundHandler): there is no sound device here, so nothing is heard. It returns
 * as the real call does: TRUE for a stop request (no name), for a sound file that can be read and,
 * without SND_NODEFAULT, for the default sound; FALSE when the file is missing and SND_NODEFAULT
 * asks for silence.
 */
#define SND_NODEFAULT 0x0002
#define SND_FILENAME 0x00020000

int PlaySound(const char *name, int module, int flags)
{
	if (name == 0)
		return 1;
	if ((flags & SND_FILENAME) && access(name, R_OK) != 0)
		return (flags & SND_NODEFAULT) ? 0 : 1;
	return 1;
}

/*
 * shell32 SHGetFileInfo (APIFunctions) with the SHFILEINFO layout of its declaration: ANSI strings
 * of 260 and 80 bytes. The type name is made from the extension as Windows names a type no program
 * has registered ("AVI File", "File" without an extension, "File Folder" for a folder); the
 * display name is the last part of the path. The icon is a blank page (white, black edge) of 32
 * or 16 pixels made by libgdiplus, whose HICON is what Mono's Icon.FromHandle reads.
 */
typedef struct {
	void *hIcon;
	int iIcon;
	unsigned int dwAttributes;
	char szDisplayName[260];
	char szTypeName[80];
} SHFILEINFO;

#define SHGFI_SMALLICON 0x1
#define SHGFI_ICON 0x100
#define SHGFI_DISPLAYNAME 0x200
#define SHGFI_TYPENAME 0x400
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define PixelFormat32bppARGB 0x26200A
#define GdiplusNotInitialized 18

typedef struct {
	unsigned int GdiplusVersion;
	void *DebugEventCallback;
	int SuppressBackgroundThread;
	int SuppressExternalCodecs;
} GdiplusStartupInput;

static void *BlankIcon(int size)
{
	typedef int (*CreateBitmapFn)(int, int, int, int, void *, void **);
	typedef int (*CreateHiconFn)(void *, void **);
	typedef int (*DisposeImageFn)(void *);
	typedef int (*StartupFn)(uintptr_t *, const GdiplusStartupInput *, void *);
	static uint32_t pixels[32 * 32];
	void *gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
	CreateBitmapFn createBitmap;
	CreateHiconFn createHicon;
	DisposeImageFn disposeImage;
	StartupFn startup;
	GdiplusStartupInput input = { 1, 0, 0, 0 };
	uintptr_t token;
	int status;
	void *bitmap = 0, *icon = 0;
	int x, y;

	if (gdiplus == 0)
		return 0;
	createBitmap = (CreateBitmapFn)dlsym(gdiplus, "GdipCreateBitmapFromScan0");
	createHicon = (CreateHiconFn)dlsym(gdiplus, "GdipCreateHICONFromBitmap");
	disposeImage = (DisposeImageFn)dlsym(gdiplus, "GdipDisposeImage");
	startup = (StartupFn)dlsym(gdiplus, "GdiplusStartup");
	if (createBitmap == 0 || createHicon == 0 || disposeImage == 0 || startup == 0)
		return 0;
	for (y = 0; y < size; y++)
		for (x = 0; x < size; x++)
			pixels[y * size + x] = (x == 0 || y == 0 || x == size - 1 || y == size - 1) ? 0xFF000000 : 0xFFFFFFFF;
	/* Before the program's first System.Drawing call GDI+ is not started yet: start it. */
	status = createBitmap(size, size, size * 4, PixelFormat32bppARGB, pixels, &bitmap);
	if (status == GdiplusNotInitialized && startup(&token, &input, 0) == 0)
		status = createBitmap(size, size, size * 4, PixelFormat32bppARGB, pixels, &bitmap);
	if (status != 0)
		return 0;
	if (createHicon(bitmap, &icon) != 0)
		icon = 0;
	disposeImage(bitmap);
	return icon;
}

uintptr_t SHGetFileInfo(const char *path, unsigned int fileAttributes, SHFILEINFO *info, unsigned int size, unsigned int flags)
{
	const char *name, *ext;
	int i;

	if (path == 0 || info == 0)
		return 0;
	memset(info, 0, sizeof(SHFILEINFO));
	name = strrchr(path, '\\');
	if (name == 0)
		name = strrchr(path, '/');
	name = name ? name + 1 : path;
	if (flags & SHGFI_DISPLAYNAME)
		snprintf(info->szDisplayName, sizeof(info->szDisplayName), "%s", name);
	if (flags & SHGFI_TYPENAME) {
		ext = strrchr(name, '.');
		if (fileAttributes & FILE_ATTRIBUTE_DIRECTORY)
			snprintf(info->szTypeName, sizeof(info->szTypeName), "File Folder");
		else if (ext == 0 || ext[1] == 0)
			snprintf(info->szTypeName, sizeof(info->szTypeName), "File");
		else {
			snprintf(info->szTypeName, sizeof(info->szTypeName), "%s File", ext + 1);
			for (i = 0; info->szTypeName[i] != ' '; i++)
				info->szTypeName[i] = toupper((unsigned char)info->szTypeName[i]);
		}
	}
	if (flags & SHGFI_ICON) {
		info->hIcon = BlankIcon((flags & SHGFI_SMALLICON) ? 16 : 32);
		if (info->hIcon == 0)
			return 0;
	}
	return 1;
}

/*
 * user32 window calls of ToolTipEx. The windows are Mono's, not native ones: GetParent and
 * SetParent answer NULL (no native parent), ShowWindow 0 (it was not visible), as the Windows
 * calls do for a window they do not know.
 */
void *GetParent(void *hWnd)
{
	return 0;
}

void *SetParent(void *hWndChild, void *hWndNewParent)
{
	return 0;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
	return 0;
}

/*
 * user32/gdi32 calls of ListViewAPI. Mono's list view is no native common control and its device
 * contexts are no GDI ones, so each answers as the call does on failure: a message returns the
 * failure value the message has (-1 for the hot item, group view, group insert and view
 * messages, 0 otherwise), GetDlgItem NULL (no such child: ListViewEx then leaves painting to the
 * base control), SelectObject NULL, SetBkMode, DeleteObject and DrawText 0.
 */
#define LVM_GETHOTITEM 0x103D
#define LVM_SETVIEW 0x108E
#define LVM_INSERTGROUP 0x1091
#define LVM_ENABLEGROUPVIEW 0x109D

intptr_t SendMessageW(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
	switch (msg) {
	case LVM_GETHOTITEM:
	case LVM_SETVIEW:
	case LVM_INSERTGROUP:
	case LVM_ENABLEGROUPVIEW:
		return -1;
	}
	return 0;
}

intptr_t SendMessageA(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
	return SendMessageW(hWnd, msg, wParam, lParam);
}

void *GetDlgItem(void *hDlg, int nIDDlgItem)
{
	return 0;
}

int DrawText(void *hdc, const char *text, int count, void *rect, unsigned int format)
{
	return 0;
}

void *SelectObject(void *hdc, void *obj)
{
	return 0;
}

int SetBkMode(void *hdc, int mode)
{
	return 0;
}

int DeleteObject(void *obj)
{
	return 0;
}

/*
 * user32 DestroyIcon (APIFunctions): the icons SHGetFileInfo hands out are libgdiplus images,
 * so destroying one disposes that image. Nonzero on success, 0 for a NULL handle, as Windows.
 */
int DestroyIcon(void *hIcon)
{
	typedef int (*DisposeImageFn)(void *);
	void *gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
	DisposeImageFn disposeImage = gdiplus ? (DisposeImageFn)dlsym(gdiplus, "GdipDisposeImage") : 0;

	if (hIcon == 0 || disposeImage == 0)
		return 0;
	return disposeImage(hIcon) == 0;
}
