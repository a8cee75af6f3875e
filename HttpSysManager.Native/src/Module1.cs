using System;
using System.Runtime.InteropServices;

namespace HttpSysManager.Native
{
    /// <summary>
    /// The HTTP Server API functions, in the form that HttpInitializeScope calls them
    /// </summary>
    public static class Module1
    {
        public static uint HttpInitialize(_HTTPAPI_VERSION version, uint flags, uint reserved)
        {
            return HttpApi.HttpInitialize(version, flags, new IntPtr(reserved));
        }

        public static uint HttpTerminate(uint flags, uint reserved)
        {
            return HttpApi.HttpTerminate(flags, new IntPtr(reserved));
        }

        private static class HttpApi
        {
            [DllImport("httpapi.dll")]
            public static extern uint HttpInitialize(_HTTPAPI_VERSION version, uint flags, IntPtr reserved);

            [DllImport("httpapi.dll")]
            public static extern uint HttpTerminate(uint flags, IntPtr reserved);
        }
    }
}
