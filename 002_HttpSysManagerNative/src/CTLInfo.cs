/*
 * Wraps a native certificate trust list info structure so managed code can read its entries and
 * identifier. Init walks the native entry array and builds one CTLEntry per entry. The identifier
 * is read straight from native memory each time it is accessed. Disposal releases four native
 * blocks in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ProcessHacker.Native;

namespace HttpSysManager.Native
{
    public class CTLInfo : IDisposable
    {
        internal readonly NativeCtlInfo nativeCtlInfo;
        readonly NativeEntryBlock allocatedEntries;
        private readonly NativeEntryList nativeCtlInfoEntries;
        private readonly NativeUsageBlock allocatedUsages;

        private List<CTLEntry> _Entries;
        const uint encoding = 0x00000001 | 0x00010000;

        private LocalMemoryAlloc listIdentifier;


        /// <summary>
        /// Assigns a fresh list, so calling this again replaces earlier CTLEntry objects instead of
        /// appending to them.
        /// </summary>
        private unsafe void Init()
        {
            _Entries = new List<CTLEntry>();

            // This is the stride between entries in the native array; for example, entry i=2
            // starts 32 bytes past the Entries pointer.
            const uint sizeofCTL = 16;

            for (uint i = 0; i < nativeCtlInfo.Native->EntryCount; i++)
            {
                var ctlEntry = new CTLEntry((int)nativeCtlInfo.Native->Entries + ((int)(i * sizeofCTL)));
                _Entries.Add(ctlEntry);
            }

        }

        public IList<CTLEntry> Entries
        {
            get { return _Entries; }
        }

        public unsafe string ListIdentifier
        {
            get
            {
                var pctlInfo = nativeCtlInfo.Native;
                // The pointer and the stored size must both be nonzero; otherwise the property
                // returns null, which CTLContext treats as having no identifier.
                if ((int)pctlInfo->ListIdentifier != 0 && pctlInfo->ListIdentifierSize != 0)
                {
                    var ptr = new IntPtr((int)pctlInfo->ListIdentifier);

                    // Reads UTF-16 characters up to the first null character.
                    return Marshal.PtrToStringUni(ptr);
                }
                return null;
            }
        }


        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The nested try/finally blocks make each later Dispose run even if an earlier one
                // throws, and nativeCtlInfo is always released last.
                try
                {
                    // free managed resources
                    {
                        allocatedUsages.Dispose();
                    }
                }
                finally
                {
                    try
                    {
                        nativeCtlInfoEntries.Dispose();
                    }
                    finally
                    {
                        try
                        {
                            allocatedEntries.Dispose();
                        }
                        finally
                        {
                            nativeCtlInfo.Dispose();
                        }
                    }
                }

            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
