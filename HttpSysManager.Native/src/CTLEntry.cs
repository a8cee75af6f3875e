using System.Runtime.InteropServices;

namespace HttpSysManager.Native
{
    /// <summary>
    /// One trusted subject of a trust list
    /// </summary>
    public class CTLEntry
    {
        /// <summary>
        /// Copies the subject identifier of the native CTL_ENTRY at the given address
        /// </summary>
        public unsafe CTLEntry(long entry)
        {
            var native = (_CTL_ENTRY*)entry;
            SubjectIdentifier = new byte[native->SubjectIdentifierSize];
            Marshal.Copy((System.IntPtr)native->SubjectIdentifier, SubjectIdentifier, 0, SubjectIdentifier.Length);
        }

        public byte[] SubjectIdentifier { get; private set; }
    }
}
