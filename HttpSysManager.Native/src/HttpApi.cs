/*
 * Forwards HTTP Server API initialization and termination to httpapi.dll and returns the native
 * status codes unchanged; each wrapper turns the uint reserved argument into the pointer-sized
 * value the native function takes.
 */
using System;
using System.Runtime.InteropServices;

namespace HttpSysManager.Native
{
    /// <summary>
    /// The HTTP Server API functions, in the form that HttpInitializeScope calls them
    /// </summary>
    public static class HttpApi
    {
        public static uint HttpInitialize(_HTTPAPI_VERSION version, uint flags, uint reserved)
        {
            // new IntPtr(reserved) widens the value to pointer size, so a caller passing 0 hands
            // the native call a null pointer.
            return NativeMethods.HttpInitialize(version, flags, new IntPtr(reserved));
        }

        public static uint HttpTerminate(uint flags, uint reserved)
        {
            return NativeMethods.HttpTerminate(flags, new IntPtr(reserved));
        }

        private static class NativeMethods
        {
            [DllImport("httpapi.dll")]
            public static extern uint HttpInitialize(_HTTPAPI_VERSION version, uint flags, IntPtr reserved);

            [DllImport("httpapi.dll")]
            public static extern uint HttpTerminate(uint flags, IntPtr reserved);
        }
    }
}
