/*
 * Checks that a scope initializes the HTTP Server API once and that a second Dispose or version 3
 * raises Win32Exception.
 */
using System.ComponentModel;
using Xunit;

namespace HttpSysManager.Native.Tests
{
    public class HttpInitializeScopeTests
    {
        const uint HTTP_INITIALIZE_SERVER = 1;

        [Fact]
        public unsafe void ScopeInitializesAndTerminatesOnce()
        {
            var version = new _HTTPAPI_VERSION { HttpApiMajorVersion = 1, HttpApiMinorVersion = 0 };
            var scope = new HttpInitializeScope(&version, HTTP_INITIALIZE_SERVER);
            scope.Dispose();
            Assert.Throws<Win32Exception>(() => scope.Dispose());

            version.HttpApiMajorVersion = 3;
            // The pointer is taken outside the lambda, since using &version inside it would
            // capture version, and C# allows no address of a captured local.
            var versionPointer = &version;
            Assert.Throws<Win32Exception>(() => scope.Init(versionPointer, HTTP_INITIALIZE_SERVER));
        }
    }
}
