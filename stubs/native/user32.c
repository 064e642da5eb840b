/*
 * Stand-in for DestroyIcon of the Windows user interface (user32.dll), as ElriBex.Common.File.FileInfo calls it for
 * the icons that the shell stand-in (shell32.c) hands over. On Mono an HICON is a GDI+ bitmap pointer, so destroying
 * the icon disposes that bitmap with libgdiplus. Gives nonzero (TRUE) on success, as on Windows.
 */
extern int GdipDisposeImage(void *image);

int DestroyIcon(void *icon)
{
	return icon && GdipDisposeImage(icon) == 0;
}
