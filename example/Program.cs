/*
 * Shows the lock screen, as the app does at start, and once it is unlocked a success message.
 * Runs on Windows only.
 */
using System;
using System.Windows;
using RdpManager.Ui;

namespace RdpManager.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            UnlockWindow unlock = new UnlockWindow();
            if (unlock.ShowDialog() == true)
            {
                Dialog.Show(null, "Unlocked", AppInfo.Name + " is unlocked.", DialogKind.Success);
            }
        }
    }
}
