using System;
using System.Runtime.InteropServices;

namespace Ray.Aproject.UtilityModule.Structure
{
    /// <summary>
    /// The user32 calls used to find the running RIOView window and hand it a message.
    /// </summary>
    public static class API
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
    }
}
