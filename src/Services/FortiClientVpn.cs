/*
 * Talks to FortiClient, the separate VPN program, for VpnWaitWindow. IsTunnelUp looks for
 * FortiClient's virtual adapter among the machine's network interfaces, and FocusGui brings
 * FortiClient's own window forward so the MFA token is typed there.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace RdpManager.Services
{
    public static class FortiClientVpn
    {
        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// True when FortiClient's adapter, whose Description names Fortinet, is up. Under Mono on
        /// Linux the Description is the interface's name.
        /// </summary>
        public static bool IsTunnelUp()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up
                    && nic.Description != null
                    && nic.Description.IndexOf("Fortinet", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Restores FortiClient's main window if it is minimised and brings it to the foreground;
        /// does nothing when FortiClient is not running or has no main window.
        /// </summary>
        public static void FocusGui()
        {
            foreach (Process process in Process.GetProcessesByName("FortiClient"))
            {
                using (process)
                {
                    IntPtr window = process.MainWindowHandle;
                    if (window == IntPtr.Zero)
                    {
                        continue;
                    }
                    if (IsIconic(window))
                    {
                        // 9 is SW_RESTORE.
                        ShowWindow(window, 9);
                    }
                    SetForegroundWindow(window);
                    return;
                }
            }
        }
    }
}
