/*
 * Declares two user32 calls. FindWindow returns a top-level window's handle by class or title, or
 * zero if none matches. GetWindowRect fills RECT with that window's screen bounds, and its BOOL
 * result is marshalled to bool.
 */
using System;
using System.Runtime.InteropServices;

namespace TaskbarPet
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
