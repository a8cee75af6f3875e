/*
 * The context properties of a trust list, and finding a trust list in a system store by its
 * identifier.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using ProcessHacker.Native.Api;

namespace HttpSysManager.Native
{
    public partial class CTLContext
    {
        const uint CERT_STORE_PROV_SYSTEM_W = 10;
        const uint CERT_SYSTEM_STORE_CURRENT_USER = 1 << 16;
        const uint CERT_SYSTEM_STORE_LOCAL_MACHINE = 2 << 16;

        /// <summary>
        /// Reads a context property as a UTF-16 string, or null when the context does not have it
        /// </summary>
        public unsafe string GetContextProperty(uint propertyId)
        {
            uint size = 0;
            if (NativeMethods.CertGetCTLContextProperty(handle.Handle, propertyId, null, &size) == 0)
            {
                return null;
            }
            var bytes = new byte[size];
            fixed (byte* data = bytes)
            {
                if (NativeMethods.CertGetCTLContextProperty(handle.Handle, propertyId, data, &size) == 0)
                {
                    Win32.Throw();
                }
                return new string((char*)data, 0, (int)size / 2).TrimEnd('\0');
            }
        }

        /// <summary>
        /// Sets a context property to a UTF-16 string with its terminating null
        /// </summary>
        public unsafe void SetContextProperty(uint propertyId, string value)
        {
            fixed (char* data = value + "\0")
            {
                var blob = new CRYPT_DATA_BLOB { Size = (uint)(value.Length + 1) * 2, Data = (byte*)data };
                if (NativeMethods.CertSetCTLContextProperty(handle.Handle, propertyId, 0, &blob) == 0)
                {
                    Win32.Throw();
                }
            }
        }

        /// <summary>
        /// Finds the trust list with the given identifier in a system store, or null when it has none
        /// </summary>
        public static unsafe CTLContext Get(StoreLocation location, StoreName storeName, string listIdentifier)
        {
            var store = NativeMethods.CertOpenStore(new IntPtr(CERT_STORE_PROV_SYSTEM_W), 0, IntPtr.Zero,
                location == StoreLocation.LocalMachine ? CERT_SYSTEM_STORE_LOCAL_MACHINE : CERT_SYSTEM_STORE_CURRENT_USER,
                storeName == StoreName.CertificateAuthority ? "CA" : storeName.ToString());
            if (store == IntPtr.Zero)
            {
                Win32.Throw();
            }
            try
            {
                _CTL_CONTEXT* found = null;
                while ((found = NativeMethods.CertEnumCTLsInStore(store, found)) != null)
                {
                    // Only the found list is wrapped, so the lists passed over keep their friendly
                    // names; the enumeration hands over the found context, which the handle frees.
                    using (var info = new CTLInfo(found->CTLInfo))
                    {
                        if (info.ListIdentifier == listIdentifier)
                        {
                            return new CTLContext(new SafeCTLHandle(found));
                        }
                    }
                }
                return null;
            }
            finally
            {
                NativeMethods.CertCloseStore(store, 0);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct CRYPT_DATA_BLOB
        {
            public uint Size;
            public byte* Data;
        }

        internal static unsafe class NativeMethods
        {
            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern int CertFreeCTLContext(_CTL_CONTEXT* pCtlContext);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern int CertGetCTLContextProperty(_CTL_CONTEXT* pCtlContext, uint dwPropId, byte* pvData, uint* pcbData);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern int CertSetCTLContextProperty(_CTL_CONTEXT* pCtlContext, uint dwPropId, uint dwFlags, void* pvData);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern IntPtr CertOpenStore(IntPtr lpszStoreProvider, uint dwEncodingType, IntPtr hCryptProv, uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pvPara);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern _CTL_CONTEXT* CertEnumCTLsInStore(IntPtr hCertStore, _CTL_CONTEXT* pPrevCtlContext);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern int CertCloseStore(IntPtr hCertStore, uint dwFlags);
        }
    }
}
