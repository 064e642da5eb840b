/*
 * Stand-in for SHGetFileInfo of the Windows shell (Shell32.dll), as ElriBex.Common.File.FileInfo calls it.
 * Mono loads it as libShell32.so for [DllImport("Shell32.dll", CharSet=CharSet.Auto)]; CharSet.Auto marshals as
 * UTF-8 on Mono, so the path and the SHFILEINFO strings are UTF-8 here.
 * Type name (SHGFI_TYPENAME): GIO's description of the file's content type (g_content_type_guess on its name and
 * first bytes, g_content_type_get_description).
 * Icon (SHGFI_ICON): a blank 16x16 (SHGFI_SMALLICON) or 32x32 bitmap made with libgdiplus; on Mono an HICON is a
 * GDI+ bitmap pointer, so Icon.FromHandle takes it.
 * As on Windows, a path that does not exist gives 0 unless SHGFI_USEFILEATTRIBUTES is set.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <gio/gio.h>

#define SHGFI_ICON              0x100
#define SHGFI_TYPENAME          0x400
#define SHGFI_SMALLICON         0x1
#define SHGFI_USEFILEATTRIBUTES 0x10
#define FILE_ATTRIBUTE_DIRECTORY 0x10

typedef struct {
	void *hIcon;
	int iIcon;
	int dwAttributes;
	char szDisplayName[260];
	char szTypeName[80];
} SHFILEINFO;

/* libgdiplus (no header is shipped: declared as GDI+ declares them) */
typedef struct {
	uint32_t GdiplusVersion;
	void *DebugEventCallback;
	int SuppressBackgroundThread;
	int SuppressExternalCodecs;
} GdiplusStartupInput;
extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0,
                                     void **bitmap);
#define PixelFormat32bppARGB 0x26200A

/* Copies src into dst of size n, cut at a whole UTF-8 character. */
static void copy_utf8(char *dst, size_t n, const char *src)
{
	size_t len = strlen(src);
	if (len >= n) {
		len = n - 1;
		while (len > 0 && ((unsigned char) src[len] & 0xC0) == 0x80)
			len--;
	}
	memcpy(dst, src, len);
	dst[len] = 0;
}

static void type_name(const char *path, int is_dir, char *out, size_t n)
{
	gchar *type;
	gchar *desc;
	guchar data[4096];
	size_t got = 0;

	if (is_dir) {
		type = g_strdup("inode/directory");
	} else {
		FILE *f = fopen(path, "rb");
		if (f) {
			got = fread(data, 1, sizeof data, f);
			fclose(f);
		}
		type = g_content_type_guess(path, got > 0 ? data : NULL, got, NULL);
	}
	desc = g_content_type_get_description(type);
	copy_utf8(out, n, desc);
	g_free(desc);
	g_free(type);
}

static void *blank_icon(int size)
{
	static uintptr_t token;
	void *bitmap = NULL;

	if (!token) {
		GdiplusStartupInput input = { 1, NULL, 0, 0 };
		GdiplusStartup(&token, &input, NULL);
	}
	if (GdipCreateBitmapFromScan0(size, size, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return NULL;
	return bitmap;
}

intptr_t SHGetFileInfo(const char *path, int attributes, SHFILEINFO *info, int size, unsigned int flags)
{
	struct stat st;
	int is_dir;

	if (info == NULL || path == NULL || size < (int) sizeof(SHFILEINFO))
		return 0;
	memset(info, 0, sizeof(SHFILEINFO));
	if (flags & SHGFI_USEFILEATTRIBUTES)
		is_dir = (attributes & FILE_ATTRIBUTE_DIRECTORY) != 0;
	else if (stat(path, &st) == 0)
		is_dir = S_ISDIR(st.st_mode);
	else
		return 0;

	if (flags & SHGFI_TYPENAME)
		type_name(path, is_dir, info->szTypeName, sizeof info->szTypeName);
	if (flags & SHGFI_ICON) {
		info->hIcon = blank_icon((flags & SHGFI_SMALLICON) ? 16 : 32);
		if (info->hIcon == NULL)
			return 0;
	}
	return 1;
}
