using Microsoft.Win32.SafeHandles;

namespace HttpSysManager.Native
{
    /// <summary>
    /// Owns a native CTL context and frees it with CertFreeCTLContext
    /// </summary>
    public unsafe class SafeCTLHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeCTLHandle(_CTL_CONTEXT* context)
            : base(true)
        {
            SetHandle((System.IntPtr)context);
        }

        public _CTL_CONTEXT* Handle
        {
            get { return (_CTL_CONTEXT*)handle; }
        }

        protected override bool ReleaseHandle()
        {
            return CTLContext.NativeMethods.CertFreeCTLContext(Handle) != 0;
        }
    }
}
