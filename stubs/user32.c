/* Stand-in for user32.dll on a host without Windows: the two calls that MainWindow.Main makes
 * through the Win32 class. Built as libuser32.so beside BogMail.NET.exe. */
#include <stdint.h>

/* The same name gives the same number in every process, within the range of registered
 * messages (0xC000 to 0xFFFF). */
unsigned int RegisterWindowMessage(const char *name)
{
	uint32_t hash = 2166136261u;
	for (; *name; name++)
		hash = (hash ^ (unsigned char)*name) * 16777619u;
	return 0xC000u + hash % 0x4000u;
}

/* There is no Windows message queue to post to here: FALSE, as a failed post gives. */
int PostMessage(int hWnd, unsigned int msg, int wParam, int lParam)
{
	return 0;
}
