/*
 * Stand-in for kernel32.dll on Linux and macOS: the four Windows console calls that
 * SendCtrlC makes (AttachConsole, SetConsoleCtrlHandler, GenerateConsoleCtrlEvent,
 * FreeConsole), done with POSIX signals. Attaching remembers a process id; a Ctrl+C
 * event is SIGINT sent to that process. SendCtrlC.csproj builds this file as
 * kernel32.dll.so next to SendCtrlC.dll, the name .NET probes for "kernel32.dll".
 */
#include <errno.h>
#include <signal.h>
#include <stddef.h>
#include <sys/types.h>

#define CTRL_C_EVENT 0

static pid_t attached_process;

/* Attaches to the console of the given process: succeeds when that process exists. */
int AttachConsole(unsigned int process_id)
{
	if (process_id == 0 || (kill((pid_t)process_id, 0) != 0 && errno != EPERM))
		return 0;
	attached_process = (pid_t)process_id;
	return 1;
}

/* With no handler, makes the calling process ignore Ctrl+C (add) or take it again (remove). */
int SetConsoleCtrlHandler(void *handler_routine, int add)
{
	if (handler_routine != NULL)
		return 0;
	return signal(SIGINT, add ? SIG_IGN : SIG_DFL) != SIG_ERR;
}

/* Sends Ctrl+C (SIGINT) to the attached process; reports whether it was sent. */
int GenerateConsoleCtrlEvent(unsigned int ctrl_event, unsigned int process_group_id)
{
	(void)process_group_id;
	if (ctrl_event != CTRL_C_EVENT || attached_process == 0)
		return 0;
	return kill(attached_process, SIGINT) == 0;
}

/* Detaches from the console attached before. */
int FreeConsole(void)
{
	attached_process = 0;
	return 1;
}
