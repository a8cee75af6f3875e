/*
 * Wraps a native CTL context handle, decodes trust lists from encoded bytes and deletes them from
 * a certificate store. Load calls CertCreateCTLContext, checks for a null result and hands the
 * handle to the constructor. The constructor builds a CTLInfo and, when the list has an
 * identifier, copies that identifier into the friendly name property. Removal finds the list by
 * identifier through Get and deletes a duplicate of the found context. Each instance owns its
 * SafeCTLHandle and releases it on Dispose.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using HttpSysManager.Core;
using ProcessHacker.Native.Api;
using ProcessHacker.Native;

namespace HttpSysManager.Native
{
    public partial class CTLContext : IDisposable
    {
        const uint X509_ASN_ENCODING = 0x00000001;
        const uint PKCS_7_ASN_ENCODING = 0x00010000;
        const uint CERT_FRIENDLY_NAME_PROP_ID = 11;

        internal SafeCTLHandle handle;

        private CTLInfo _CTLInfo;

        /// <summary>
        /// Takes ownership of handle, which Dispose later releases; whenever the identifier is
        /// nonempty, the friendly name is overwritten with it each time a context is wrapped.
        /// </summary>
        public unsafe CTLContext(SafeCTLHandle handle)
        {
            this.handle = handle;
            _CTLInfo = new CTLInfo(handle.Handle->CTLInfo);
            if (!string.IsNullOrEmpty(_CTLInfo.ListIdentifier))
            {
                SetContextProperty(CERT_FRIENDLY_NAME_PROP_ID, _CTLInfo.ListIdentifier);
            }
        }

        public string FriendlyName
        {
            get { return GetContextProperty(CERT_FRIENDLY_NAME_PROP_ID); }
            set { SetContextProperty(CERT_FRIENDLY_NAME_PROP_ID, value); }
        }

        public unsafe static CTLContext Load(byte[] bytes)
        {
            // Copies the managed bytes into native memory so CertCreateCTLContext gets a pointer
            // that the garbage collector cannot move; the context keeps its own copy, so the
            // native bytes are freed once it is made.
            var ptr = (byte*)InteropHelper.ToCArray(bytes);

            var safeCTLHandle = new SafeCTLHandle(Crypt32.CertCreateCTLContext(X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, ptr, (uint)bytes.Length));
            Marshal.FreeHGlobal((IntPtr)ptr);
            // A null context means decoding failed, and Win32.Throw then raises an exception
            // instead of returning an empty wrapper.
            if (safeCTLHandle.Handle == null)
            {
                Win32.Throw();
            }
            return new CTLContext(safeCTLHandle);
        }

        /// <summary>
        /// The caller's buffer must hold size bytes and stay valid for the duration of the call.
        /// </summary>
        public static unsafe CTLContext Load(byte* bytes, uint size)
        {
            var safeCTLHandle = new SafeCTLHandle(Crypt32.CertCreateCTLContext(X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, bytes, size));
            if (safeCTLHandle.Handle == null)
            {
                Win32.Throw();
            }
            return new CTLContext(safeCTLHandle);
        }

        public unsafe static void RemoveFromStore(StoreLocation location, StoreName storeName, string listIdentifier)
        {
            using (var ctlContext = new CtlContextHolder(Get(location, storeName, listIdentifier)))
            {
                // When no list with that identifier is found, the method returns without error.
                if (ctlContext.get() != null)
                {
                    // CertDeleteCTLFromStore frees the context passed to it, so a duplicate is
                    // deleted and the holder's own handle stays valid for its disposal at the end
                    // of the using block.
                    var duplicate = Crypt32.CertDuplicateCTLContext(ctlContext.get().handle.Handle);
                    if (duplicate == null)
                    {
                        Win32.Throw();
                    }
                    else
                    {
                        if (Crypt32.CertDeleteCTLFromStore(duplicate) == 0)
                        {
                            Win32.Throw();
                        }
                    }
                }
            }
        }

        public void RemoveFromStore(StoreLocation storeLocation, StoreName storeName)
        {
            RemoveFromStore(storeLocation, storeName, _CTLInfo.ListIdentifier);
        }

        public CTLInfo CTLInfo
        {
            get { return _CTLInfo; }
        }

        private void ReleaseHandle()
        {
            if (handle != null)
            {
                handle.Dispose();
            }
        }

        /// <summary>
        /// Both branches release the same handle, so the native context is freed whether or not
        /// disposing is true.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources
                if (handle != null)
                {
                    handle.Dispose();
                }
            }
            else
            {
                // free native resources
                ReleaseHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// SetLastError lets Win32.Throw read the error code after a null or zero result.
        /// </summary>
        private static unsafe class Crypt32
        {
            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern _CTL_CONTEXT* CertCreateCTLContext(uint dwMsgAndCertEncodingType, byte* pbCtlEncoded, uint cbCtlEncoded);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern _CTL_CONTEXT* CertDuplicateCTLContext(_CTL_CONTEXT* pCtlContext);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern int CertDeleteCTLFromStore(_CTL_CONTEXT* pCtlContext);
        }
    }
}
