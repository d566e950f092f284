using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ASTComAPI
{
    /// <summary>
    /// Common Win32 queries.
    /// </summary>
    public static class CommFunction
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hwnd, StringBuilder className, int maxCount);

        /// <summary>
        /// The Win32 window class name of the window, as FindWindow takes it; empty if the call fails.
        /// </summary>
        public static string Get_Window_ClassName(IntPtr hwnd)
        {
            // A class name is at most 256 characters.
            StringBuilder className = new StringBuilder(257);
            int length = GetClassName(hwnd, className, className.Capacity);
            return className.ToString(0, length);
        }
    }
}
