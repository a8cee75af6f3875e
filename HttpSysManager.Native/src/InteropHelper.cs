using System;
using System.Runtime.InteropServices;

namespace HttpSysManager.Core
{
    public static class InteropHelper
    {
        /// <summary>
        /// Copies the bytes into native memory, which the caller owns from then on
        /// </summary>
        public static IntPtr ToCArray(byte[] bytes)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1));
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            return ptr;
        }
    }
}
