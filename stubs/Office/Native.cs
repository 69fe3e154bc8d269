// Stand-in plumbing for the Office stand-in: the user32 and ole32 calls it makes (stubs/win32 answers them),
// and the base class that makes its objects COM objects under Mono, as Office's are (PLATFORM.md, COM release).
using System;
using System.Runtime.InteropServices;

namespace OfficeStandIn
{
    [ComImport, Guid("6D3C2A10-4B7E-4F0A-9C55-0A1E2B3C4D5E")]
    public class ComObject
    {
    }

    static class Native
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SetWindowText(IntPtr hwnd, string text);

        [DllImport("user32.dll")]
        public static extern bool DestroyWindow(IntPtr hwnd);

        [DllImport("ole32.dll")]
        public static extern int CoInitialize(IntPtr reserved);

        public static IntPtr createWindow(string className, string title, IntPtr parent)
        {
            return CreateWindowEx(0, className, title, 0, 0, 0, 0, 0, parent, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
