/*
 * Sends Ctrl+C to another console process, whose id is the first command-line argument. Main
 * leaves its own console, attaches to the target's console, and sets itself to ignore Ctrl+C. It
 * then raises the event for every process on that console and detaches. SendConsoleCtrlC follows
 * the same steps for a Process object and returns a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.SendCtrlC
{
    class Program
    {
        delegate Boolean ConsoleCtrlDelegate(UInt32 CtrlType);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool AttachConsole(UInt32 dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);

        [DllImport("kernel32.dll")]
        internal static extern bool GenerateConsoleCtrlEvent(UInt32 dwCtrlEvent, UInt32 dwProcessGroupId);

        internal static bool SendConsoleCtrlC(System.Diagnostics.Process p)
        {
            UInt32 processId = (UInt32)p.Id;

            if (AttachConsole(processId))
            {
                SetConsoleCtrlHandler(null, true);
                try
                {
                    // Event 0 is CTRL_C_EVENT, and process group 0 means every process attached to
                    // the current console.
                    if (!GenerateConsoleCtrlEvent(0, 0))
                        return false;
                    else
                        return true;
                }
                finally
                {
                    FreeConsole();
                    SetConsoleCtrlHandler(null, false);
                }
            }
            else
                return false;
        }

        static int Main(string[] args)
        {
            // Exit codes are -1 for a missing argument or a failed attach, 1 when the event fails,
            // and 0 on success.
            if (args.Length == 0)
            {
                return -1;
            }

            UInt32 processId = UInt32.Parse(args[0]);

            // A process can hold only one console, so this one is released before attaching.
            FreeConsole();
            if (AttachConsole(processId))
            {
                // Passing null with true makes this process ignore Ctrl+C, so the event it raises
                // does not end it too.
                SetConsoleCtrlHandler(null, true);
                try
                {
                    if (!GenerateConsoleCtrlEvent(0, 0))
                        return 1;
                    return 0;
                }
                finally
                {
                    FreeConsole();
                }
            }

            return -1;
        }
    }
}
