using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using AbLog.Commons.Interfaces;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// Finds the program behind a window the user brings to the foreground.
    /// </summary>
    public static class FindProcessHelper
    {
        private const uint EVENT_SYSTEM_FOREGROUND = 0x0003;
        private const uint WINEVENT_OUTOFCONTEXT = 0x0000;

        private delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// Waits for the next foreground window change and returns the executable path of the process
        /// owning that window, or null when it cannot be read.
        /// </summary>
        public static Task<string> GetNextForegroundWindowProcessPathAsync(IAbLog log)
        {
            var completion = new TaskCompletionSource<string>();
            var hook = IntPtr.Zero;
            GCHandle callbackHandle = default;

            WinEventDelegate callback = (_, _, hwnd, _, _, _, _) =>
            {
                // Only the first event counts; the handle kept the delegate alive for the native hook.
                UnhookWinEvent(hook);
                callbackHandle.Free();
                completion.SetResult(GetProcessPath(hwnd, log));
            };
            callbackHandle = GCHandle.Alloc(callback);

            // Out-of-context events are delivered through the message loop of the hooking thread, so
            // the hook is set on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
                hook = SetWinEventHook(EVENT_SYSTEM_FOREGROUND, EVENT_SYSTEM_FOREGROUND, IntPtr.Zero, callback, 0, 0, WINEVENT_OUTOFCONTEXT));

            if (hook == IntPtr.Zero)
            {
                log?.Error("Could not hook foreground window changes.", new InvalidOperationException(nameof(SetWinEventHook)));
                callbackHandle.Free();
                completion.SetResult(null);
            }
            return completion.Task;
        }

        private static string GetProcessPath(IntPtr hwnd, IAbLog log)
        {
            GetWindowThreadProcessId(hwnd, out var processId);
            try
            {
                using var process = Process.GetProcessById((int)processId);
                var path = process.MainModule.FileName;
                log?.Info($"Foreground window belongs to '{path}'.");
                return path;
            }
            catch (Exception e)
            {
                log?.Error($"Could not read the path of process {processId}.", e);
                return null;
            }
        }
    }
}
