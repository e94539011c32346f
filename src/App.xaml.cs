/*
 * Allows only one running copy of the program. When the App object is built, it looks for other
 * processes with the same name. If it finds one, it restores that process's main window if
 * minimized, shows a notice, brings that window to the front and exits. OnStartup only defers to
 * the base class.
 */
using System;

using System.Runtime.InteropServices;
using System.Windows;
using FlickrUploader;
namespace FlickrUploader
{
    public partial class App : System.Windows.Application
    {
        private System.Windows.Forms.NotifyIcon notify;
        /// <summary>
        /// Show command passed to ShowWindowAsync to restore a minimized window.
        /// </summary>
        private const int SW_RESTORE = 9;
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        public App()
            : base()
        {
            // Any exception from the process lookup or the Win32 calls is caught, so startup goes
            // on as a normal first copy.
            try
            {

                System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);
                if (processes.Length > 1)
                {
                    int processIndex = 0;
                    // The list may start with this process itself, so the other entry is taken.
                    // For example, [current, other] gives index 1. With three or more copies, only
                    // one of the others is chosen.
                    if (processes[0].Id == current.Id)
                    {
                        processIndex = 1;
                    }

                    IntPtr instance = processes[processIndex].MainWindowHandle;
                    // A window is restored only when it is minimized, so a window that is already
                    // shown keeps its size and position.
                    if (IsIconic(instance))
                    {
                        ShowWindowAsync(instance, SW_RESTORE);
                    }
                    System.Windows.MessageBox.Show("Zilla is already running! ", "Zilla already running", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    SetForegroundWindow(instance);
                    // This copy ends here, so only the first copy's main window stays open.
                    Environment.Exit(0);

                }
            }
            catch (Exception ex)
            {
            }
        }
 

    }
}
