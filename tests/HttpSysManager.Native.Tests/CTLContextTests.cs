/*
 * Tests CTLContext on trust-list files read from a data folder beside the test assembly. The first
 * test loads lists from a managed array and from a pinned pointer, checks the decoded identifier
 * and entries, and expects bad input to raise Win32Exception; the second points the store at a
 * temporary folder through an environment variable and expects each removal to delete only the
 * matching file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace HttpSysManager.Native.Tests
{
    public class CTLContextTests
    {
        static byte[] TrustList(string name)
        {
            return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name));
        }

        [Fact]
        public unsafe void LoadDecodesTheListAndNamesItAfterItsIdentifier()
        {
            CTLInfo info;
            using (var context = CTLContext.Load(TrustList("first.stl")))
            {
                // The info is read inside the using block and checked after disposal, so the test
                // expects it to stay usable once the context is gone; the friendly name starts as
                // the list identifier and can be set.
                info = context.CTLInfo;
                Assert.Equal("FirstList", context.FriendlyName);
                context.FriendlyName = "Renamed";
                Assert.Equal("Renamed", context.FriendlyName);
            }
            Assert.Equal("FirstList", info.ListIdentifier);
            Assert.Equal(2, info.Entries.Count);
            Assert.Equal(new byte[] { 20, 21, 22 }, new ArraySegment<byte>(info.Entries[1].SubjectIdentifier, 0, 3));

            var bytes = TrustList("second.stl");
            fixed (byte* data = bytes)
            {
                using (var context = CTLContext.Load(data, (uint)bytes.Length))
                {
                    Assert.Equal("SecondList", context.CTLInfo.ListIdentifier);
                }
            }

            Assert.Throws<Win32Exception>(() => CTLContext.Load(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 }));
        }

        [Fact]
        public void RemoveFromStoreDeletesJustTheNamedList()
        {
            var root = Path.Combine(Path.GetTempPath(), "crypt32-" + Guid.NewGuid());
            var store = Directory.CreateDirectory(Path.Combine(root, "CurrentUser", "Root")).FullName;
            Environment.SetEnvironmentVariable("CRYPT32_STANDIN_ROOT", root);
            File.WriteAllBytes(Path.Combine(store, "a.stl"), TrustList("first.stl"));
            File.WriteAllBytes(Path.Combine(store, "b.stl"), TrustList("second.stl"));

            CTLContext.RemoveFromStore(StoreLocation.CurrentUser, StoreName.Root, "FirstList");
            Assert.Equal(new[] { Path.Combine(store, "b.stl") }, Directory.GetFiles(store));
            // An identifier that no file holds is expected to pass without an exception.
            CTLContext.RemoveFromStore(StoreLocation.CurrentUser, StoreName.Root, "Unknown");

            using (var context = CTLContext.Load(TrustList("second.stl")))
            {
                context.RemoveFromStore(StoreLocation.CurrentUser, StoreName.Root);
            }
            Assert.Empty(Directory.GetFiles(store));
        }
    }
}
