/*
 * The native structures that the wrappers read, laid out as Windows lays out CTL_CONTEXT, CTL_INFO,
 * CTL_USAGE, CTL_ENTRY and HTTPAPI_VERSION; pointers are pointer sized, so one layout serves 32 and
 * 64 bits. The other nested structures of CTL_INFO are flattened, which keeps their offsets.
 */
using System.Runtime.InteropServices;

namespace HttpSysManager.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _CTL_CONTEXT
    {
        public uint MsgAndCertEncodingType;
        public byte* CtlEncoded;
        public uint CtlEncodedSize;
        public _CTL_INFO* CTLInfo;
        public void* CertStore;
        public void* CryptMsg;
        public byte* CtlContent;
        public uint CtlContentSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _CTL_INFO
    {
        public uint Version;
        public _CTL_USAGE SubjectUsage;
        public uint ListIdentifierSize;
        public byte* ListIdentifier;
        public uint SequenceNumberSize;
        public byte* SequenceNumber;
        public System.Runtime.InteropServices.ComTypes.FILETIME ThisUpdate;
        public System.Runtime.InteropServices.ComTypes.FILETIME NextUpdate;
        public sbyte* SubjectAlgorithmObjId;
        public uint SubjectAlgorithmParametersSize;
        public byte* SubjectAlgorithmParameters;
        public uint EntryCount;
        public _CTL_ENTRY* Entries;
        public uint ExtensionCount;
        public void* Extensions;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _CTL_USAGE
    {
        public uint Count;
        public sbyte** Identifiers;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _CTL_ENTRY
    {
        public uint SubjectIdentifierSize;
        public byte* SubjectIdentifier;
        public uint AttributeCount;
        public void* Attributes;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _HTTPAPI_VERSION
    {
        public ushort HttpApiMajorVersion;
        public ushort HttpApiMinorVersion;
    }
}
