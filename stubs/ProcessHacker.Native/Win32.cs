/*
 * Stands in for ProcessHacker.Native's Win32 class, outside code that no package registry serves:
 * only the two Throw methods that HttpSysManager.Native calls.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ProcessHacker.Native.Api
{
    public static class Win32
    {
        /// <summary>
        /// Throws the last Win32 error of the calling thread
        /// </summary>
        public static void Throw()
        {
            Throw(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Throws the given Win32 error code
        /// </summary>
        public static void Throw(int code)
        {
            throw new Win32Exception(code);
        }
    }
}
