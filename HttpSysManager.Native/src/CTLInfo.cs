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

        private LocalMemoryAlloc listIdentifier;

        /// <summary>
        /// Copies the trust list info into blocks of its own, so that it stays readable after the
        /// context that made it is freed; the sequence number, subject algorithm and extensions are
        /// not kept.
        /// </summary>
        public unsafe CTLInfo(_CTL_INFO* info)
        {
            nativeCtlInfo = new NativeCtlInfo(info);
            allocatedUsages = new NativeUsageBlock(info->SubjectUsage.Count, info->SubjectUsage.Identifiers);
            allocatedEntries = new NativeEntryBlock(info->EntryCount, info->Entries);
            nativeCtlInfoEntries = new NativeEntryList(allocatedEntries, info->EntryCount);
            listIdentifier = new LocalMemoryAlloc((int)info->ListIdentifierSize);
            Buffer.MemoryCopy(info->ListIdentifier, (void*)listIdentifier.Memory, info->ListIdentifierSize, info->ListIdentifierSize);

            var copy = nativeCtlInfo.Native;
            copy->SubjectUsage.Identifiers = allocatedUsages.Identifiers;
            copy->Entries = allocatedEntries.Entries;
            copy->ListIdentifier = info->ListIdentifier == null ? null : (byte*)listIdentifier.Memory;
            copy->SequenceNumberSize = 0;
            copy->SequenceNumber = null;
            copy->SubjectAlgorithmObjId = null;
            copy->SubjectAlgorithmParametersSize = 0;
            copy->SubjectAlgorithmParameters = null;
            copy->ExtensionCount = 0;
            copy->Extensions = null;
            Init();
        }


        /// <summary>
        /// Assigns a fresh list, so calling this again replaces earlier CTLEntry objects instead of
        /// appending to them.
        /// </summary>
        private unsafe void Init()
        {
            _Entries = new List<CTLEntry>();

            // This is the stride between entries in the native array; for example, entry i=2
            // starts two CTL_ENTRY sizes past the Entries pointer.
            uint sizeofCTL = (uint)sizeof(_CTL_ENTRY);

            for (uint i = 0; i < nativeCtlInfo.Native->EntryCount; i++)
            {
                var ctlEntry = new CTLEntry((long)nativeCtlInfo.Native->Entries + i * sizeofCTL);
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
                if (pctlInfo->ListIdentifier != null && pctlInfo->ListIdentifierSize != 0)
                {
                    var ptr = new IntPtr(pctlInfo->ListIdentifier);

                    // Reads UTF-16 characters up to the first null character or the end of the blob.
                    return Marshal.PtrToStringUni(ptr, (int)pctlInfo->ListIdentifierSize / 2).Split('\0')[0];
                }
                return null;
            }
        }


        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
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
