/*
 * Stand-in for the Windows system libraries (kernel32, user32, shell32) that the programs
 * P/Invoke, mapped with Mono's dllmap in LandeRen.exe.config and ElleTor.exe.config.
 * GetDriveTypeA does the real work: it classifies the root it is given from the file system
 * mounted there. The window and tray calls stand in for the Windows shell: there are no
 * native windows here, so they find none and show no balloon.
 */
#include <string.h>
#include <sys/vfs.h>

#define DRIVE_NO_ROOT_DIR 1
#define DRIVE_FIXED 3
#define DRIVE_REMOTE 4
#define DRIVE_CDROM 5
#define DRIVE_RAMDISK 6

int GetDriveTypeA(const char *root)
{
	struct statfs fs;
	if (root == NULL || statfs(root, &fs) != 0)
		return DRIVE_NO_ROOT_DIR;
	switch ((unsigned long)fs.f_type) {
	case 0x6969:      /* nfs */
	case 0xFF534D42:  /* cifs */
	case 0xFE534D42:  /* smb2 */
	case 0x517B:      /* smb */
		return DRIVE_REMOTE;
	case 0x9660:      /* iso9660 */
	case 0x15013346:  /* udf */
		return DRIVE_CDROM;
	case 0x01021994:  /* tmpfs */
	case 0x858458F6:  /* ramfs */
		return DRIVE_RAMDISK;
	default:
		return DRIVE_FIXED;
	}
}

unsigned int GetCurrentThreadId(void)
{
	return 0;
}

typedef int (*EnumThreadWndProc)(void *hWnd, unsigned int lParam);

int EnumThreadWindows(unsigned int threadId, EnumThreadWndProc callback, unsigned int param)
{
	return 0;
}

int GetClassName(void *hWnd, char *text, int maxCount)
{
	return 0;
}

int GetWindowText(void *hWnd, char *text, int maxCount)
{
	return 0;
}

int GetWindowModuleFileName(void *hWnd, char *text, int maxCount)
{
	return 0;
}

int Shell_NotifyIcon(int cmd, void *data)
{
	return 0;
}
