/*
 * Stand-in for the local web server, built as QmakeHttpd.exe beside the program that starts it.
 * It opens the window QmakeHttpdGui/QmakeHttpdGui (a Unix socket that user32.c finds), answers 1
 * to the four command codes of a WM_COPYDATA and 0 to others, prints each command's name and
 * exits after SHUTDOWN. It serves no web pages.
 */
#include <stdint.h>
#include <stdio.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define QMAKEHTTPD_SHUTDOWN	333

static const char *commandNames[] = { "SHUTDOWN", "STOP", "START", "SHOW_QUIZ_RESULTS" };

int main(void)
{
	struct sockaddr_un addr = { AF_UNIX, "/tmp/user32-QmakeHttpdGui-QmakeHttpdGui" };
	int window = socket(AF_UNIX, SOCK_STREAM, 0);
	int client, cbData;
	intptr_t dwData, answer;
	char byte;

	unlink(addr.sun_path);
	if (window < 0 || bind(window, (struct sockaddr *)&addr, sizeof(addr)) != 0 ||
			listen(window, 8) != 0)
	{
		perror("QmakeHttpd");
		return (1);
	}

	for (;;)
	{
		if ((client = accept(window, NULL, NULL)) < 0)
			continue;
		// FindWindow connects and sends nothing: only a whole message is answered
		if (recv(client, &dwData, sizeof(dwData), MSG_WAITALL) == sizeof(dwData) &&
				recv(client, &cbData, sizeof(cbData), MSG_WAITALL) == sizeof(cbData))
		{
			// no command has a payload: its bytes are read and left alone
			for (; cbData > 0 && recv(client, &byte, 1, 0) == 1; cbData--)
				;
			answer = (dwData >= QMAKEHTTPD_SHUTDOWN && dwData < QMAKEHTTPD_SHUTDOWN + 4);
			if (answer)
			{
				printf("%s\n", commandNames[dwData - QMAKEHTTPD_SHUTDOWN]);
				fflush(stdout);
			}
			send(client, &answer, sizeof(answer), MSG_NOSIGNAL);
			if (dwData == QMAKEHTTPD_SHUTDOWN)
			{
				close(client);
				unlink(addr.sun_path);
				return (0);
			}
		}
		close(client);
	}
}
