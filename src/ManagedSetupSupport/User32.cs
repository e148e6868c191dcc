/*
 * Declares four user32.dll calls for controlling the foreground window and reading window class
 * names. LSFW_LOCK and LSFW_UNLOCK are the codes LockSetForegroundWindow takes. GetClassName fills
 * a caller-sized StringBuilder with at most nMaxCount characters.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ManagedSetupSupport.Unmanaged
{
    public static class User32
    {
        public const uint LSFW_LOCK = 1;
        public const uint LSFW_UNLOCK = 2;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool LockSetForegroundWindow(uint uLockCode);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
    }
}
