/*
 * Stand-in for user32.dll, built as libuser32.so: Mono loads it for DllImport("user32.dll").
 * Only FindWindow and SendMessage. A window is a Unix socket named from its class and title
 * (see QmakeHttpd.c); SendMessage hands a WM_COPYDATA's dwData, cbData and its bytes to the
 * process that listens on it and returns the value it answers.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define WM_COPYDATA	0x4A
#define MAX_WINDOWS	64

typedef struct
{
	intptr_t dwData;
	int cbData;
	void *lpData;
} COPYDATASTRUCT;

// the handle of a window is its place in this table, plus 1
static struct sockaddr_un windows[MAX_WINDOWS];
static int windowCount;

static int ConnectWindow(struct sockaddr_un *addr)
{
	int fd = socket(AF_UNIX, SOCK_STREAM, 0);

	if (fd >= 0 && connect(fd, (struct sockaddr *)addr, sizeof(*addr)) != 0)
	{
		close(fd);
		fd = -1;
	}
	return (fd);
}

intptr_t FindWindow(const char *lpClassName, const char *lpWindowName)
{
	struct sockaddr_un addr = { AF_UNIX };
	int i, fd;

	snprintf(addr.sun_path, sizeof(addr.sun_path), "/tmp/user32-%s-%s",
			lpClassName, lpWindowName);
	// the window is open while its owner accepts a connection
	if ((fd = ConnectWindow(&addr)) < 0)
		return (0);
	close(fd);

	for (i = 0; i < windowCount; i++)
	{
		if (strcmp(windows[i].sun_path, addr.sun_path) == 0)
			return (i + 1);
	}
	if (windowCount == MAX_WINDOWS)
		return (0);
	windows[windowCount++] = addr;
	return (windowCount);
}

intptr_t SendMessage(intptr_t hwnd, unsigned int Msg, intptr_t wParam, intptr_t lParam)
{
	COPYDATASTRUCT *data = (COPYDATASTRUCT *)lParam;
	intptr_t answer = 0;
	int fd;

	if (Msg != WM_COPYDATA || hwnd < 1 || hwnd > windowCount ||
			(fd = ConnectWindow(&windows[hwnd - 1])) < 0)
		return (0);

	if (send(fd, &data->dwData, sizeof(data->dwData), MSG_NOSIGNAL) < 0 ||
			send(fd, &data->cbData, sizeof(data->cbData), MSG_NOSIGNAL) < 0 ||
			(data->cbData > 0 && send(fd, data->lpData, data->cbData, MSG_NOSIGNAL) < 0) ||
			recv(fd, &answer, sizeof(answer), MSG_WAITALL) != sizeof(answer))
		answer = 0;
	close(fd);
	return (answer);
}
