/*
 * Wraps one HTTP Server API session: the constructor or Init calls HttpInitialize with a version
 * and flags, and disposal calls HttpTerminate with the same stored flags. Any nonzero status from
 * either call is raised through Win32.Throw.
 */
using System;
using System.Runtime.ExceptionServices;
using ProcessHacker.Native.Api;

namespace HttpSysManager.Native
{
    public class HttpInitializeScope : IDisposable
    {
        /// <summary>
        /// Kept so that HttpTerminate receives exactly the flags the successful HttpInitialize
        /// used.
        /// </summary>
        private UInt32 flags;

        public unsafe HttpInitializeScope(_HTTPAPI_VERSION* version, UInt32 flags)
        {
            uint s = HttpApi.HttpInitialize(*version, flags, 0);
            if (s != 0) Win32.Throw((int)s);

            this.flags = flags;
        }

        public unsafe void Init(_HTTPAPI_VERSION* version, UInt32 flags)
        {
            uint s = HttpApi.HttpInitialize(*version, flags, 0);
            if (s != 0) Win32.Throw((int)s);

            // Set only after success, so a failed Init leaves the earlier flags in place.
            this.flags = flags;
        }

        unsafe void ReleaseScope()
        {
            uint t = HttpApi.HttpTerminate(flags, 0);
            if (t != 0) Win32.Throw((int)t);
        }

        unsafe void FinalizeScope()
        {
            ReleaseScope();
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                uint s = HttpApi.HttpTerminate(flags, 0);
                if (s != 0) Win32.Throw((int)s);
            }
            else
            {
                FinalizeScope();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Skipped if HttpTerminate throws, since the exception leaves Dispose before this
            // line.
            GC.SuppressFinalize(this);
        }
    }
}
