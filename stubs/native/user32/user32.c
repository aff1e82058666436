/*
 * Stand-in for the two user32 calls (Windows) with which FocusSharer tells other programs of a new
 * scripture reference through a window message, which this desktop does not have.
 * RegisterWindowMessage gives one number for one name (names compared without regard to letter
 * case), from the range Windows uses for registered messages, 0xC000 to 0xFFFF: the same number
 * on every call with that name. PostMessageA succeeds and delivers nothing.
 */
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define FIRST_MESSAGE 0xC000
#define MESSAGE_COUNT 0x4000

static char *names[MESSAGE_COUNT];
static unsigned count;

unsigned RegisterWindowMessage(const char *name)
{
	for (unsigned i = 0; i < count; i++)
		if (strcasecmp(names[i], name) == 0)
			return FIRST_MESSAGE + i;
	if (count == MESSAGE_COUNT)
		return 0;
	names[count] = strdup(name);
	return FIRST_MESSAGE + count++;
}

unsigned PostMessageA(int hWnd, unsigned msg, int wParam, int lParam)
{
	return 1;
}
