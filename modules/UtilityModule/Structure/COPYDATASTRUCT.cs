using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ray.Aproject.UtilityModule.Structure
{
    /// <summary>
    /// The WM_COPYDATA payload: a user value, the size of the data in bytes and the data itself
    /// as a null-terminated string in the system ANSI code page.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;

        /// <summary>
        /// Lays the struct out in one block of unmanaged memory for SendMessage, its string right
        /// after it, so the caller frees all of it with one Marshal.FreeHGlobal after the call.
        /// </summary>
        public IntPtr GetStructBuffer()
        {
            int structSize = Marshal.SizeOf(typeof(COPYDATASTRUCT));
            byte[] text = (this.lpData == null) ? null : Encoding.Default.GetBytes(this.lpData);
            int textSize = (text == null) ? 0 : text.Length + 1;

            IntPtr buffer = Marshal.AllocHGlobal(structSize + textSize);
            IntPtr textPointer = IntPtr.Zero;

            if (text != null)
            {
                textPointer = new IntPtr(buffer.ToInt64() + structSize);
                Marshal.Copy(text, 0, textPointer, text.Length);
                Marshal.WriteByte(textPointer, text.Length, 0);
            }

            Marshal.WriteIntPtr(buffer, (int)Marshal.OffsetOf(typeof(COPYDATASTRUCT), "dwData"), this.dwData);
            Marshal.WriteInt32(buffer, (int)Marshal.OffsetOf(typeof(COPYDATASTRUCT), "cbData"), this.cbData);
            Marshal.WriteIntPtr(buffer, (int)Marshal.OffsetOf(typeof(COPYDATASTRUCT), "lpData"), textPointer);

            return buffer;
        }
    }
}
