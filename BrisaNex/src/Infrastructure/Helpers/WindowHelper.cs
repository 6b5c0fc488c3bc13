using System;
using System.Runtime.InteropServices;

namespace BrisaNex.Infrastructure.Helpers
{
    /// <summary>
    /// Bringing a window to the front (user32).
    /// </summary>
    public static class WindowHelper
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

        /// <summary>
        /// Runs the action with this thread's input attached to that of the foreground window's
        /// thread, which Windows requires before another program's window may take the front.
        /// </summary>
        public static void AttachedThreadInputAction(Action action)
        {
            var foregroundThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            var thisThread = GetCurrentThreadId();
            var attached = foregroundThread != thisThread && AttachThreadInput(foregroundThread, thisThread, true);
            try
            {
                action();
            }
            finally
            {
                if (attached)
                    AttachThreadInput(foregroundThread, thisThread, false);
            }
        }
    }
}
