/*
 * The native blocks that a CTLInfo copies its trust list into, so that it stays readable once the
 * context that made it is freed: the CTL_INFO itself, its subject usages, its entries and the
 * entries' subject identifiers.
 */
using System;
using ProcessHacker.Native;

namespace HttpSysManager.Native
{
    /// <summary>
    /// A copy of a native CTL_INFO
    /// </summary>
    public unsafe class NativeCtlInfo : LocalMemoryAlloc
    {
        public NativeCtlInfo(_CTL_INFO* info)
            : base(sizeof(_CTL_INFO))
        {
            *Native = *info;
        }

        public _CTL_INFO* Native
        {
            get { return (_CTL_INFO*)Memory; }
        }
    }

    /// <summary>
    /// A copy of the subject usage identifiers of a CTL_INFO: the pointers, then the strings
    /// </summary>
    public unsafe class NativeUsageBlock : LocalMemoryAlloc
    {
        public NativeUsageBlock(uint count, sbyte** identifiers)
            : base(SizeOf(count, identifiers))
        {
            var text = (sbyte*)(Identifiers + count);
            for (uint i = 0; i < count; i++)
            {
                Identifiers[i] = text;
                var length = new string(identifiers[i]).Length + 1;
                Buffer.MemoryCopy(identifiers[i], text, length, length);
                text += length;
            }
        }

        private static int SizeOf(uint count, sbyte** identifiers)
        {
            var size = (int)count * IntPtr.Size;
            for (uint i = 0; i < count; i++)
            {
                size += new string(identifiers[i]).Length + 1;
            }
            return size;
        }

        public sbyte** Identifiers
        {
            get { return (sbyte**)Memory; }
        }
    }

    /// <summary>
    /// A copy of the CTL_ENTRY array of a CTL_INFO
    /// </summary>
    public unsafe class NativeEntryBlock : LocalMemoryAlloc
    {
        public NativeEntryBlock(uint count, _CTL_ENTRY* entries)
            : base((int)count * sizeof(_CTL_ENTRY))
        {
            Buffer.MemoryCopy(entries, Entries, Size, Size);
        }

        public _CTL_ENTRY* Entries
        {
            get { return (_CTL_ENTRY*)Memory; }
        }
    }

    /// <summary>
    /// The subject identifiers of copied entries, which it points the entries at; their attributes
    /// are not kept
    /// </summary>
    public unsafe class NativeEntryList : LocalMemoryAlloc
    {
        public NativeEntryList(NativeEntryBlock entries, uint count)
            : base(SizeOf(entries.Entries, count))
        {
            var identifier = (byte*)Memory;
            for (uint i = 0; i < count; i++)
            {
                var entry = entries.Entries + i;
                Buffer.MemoryCopy(entry->SubjectIdentifier, identifier, entry->SubjectIdentifierSize, entry->SubjectIdentifierSize);
                entry->SubjectIdentifier = identifier;
                entry->AttributeCount = 0;
                entry->Attributes = null;
                identifier += entry->SubjectIdentifierSize;
            }
        }

        private static int SizeOf(_CTL_ENTRY* entries, uint count)
        {
            var size = 0;
            for (uint i = 0; i < count; i++)
            {
                size += (int)entries[i].SubjectIdentifierSize;
            }
            return size;
        }
    }
}
