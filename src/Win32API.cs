/*
 * Declares user32 calls that enumerate a window's child windows and copy a window's class name or
 * title into a StringBuilder whose capacity the caller passes as nMaxCount.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GarlaRen
{
    public static class Win32API
    {
        /// <summary>
        /// Returning false from this callback stops the enumeration.
        /// </summary>
        public delegate bool Win32Callback(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, Win32Callback lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
    }
}
