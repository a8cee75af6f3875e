/*
 * Passes every Stream member straight to a wrapped inner stream, so a subclass can override just
 * the calls it wants to intercept and forward the rest. ReadByte, WriteByte and CopyTo are left to
 * the Stream base, whose versions call Read and Write here, so they reach the inner stream too.
 * Close and Dispose are not overridden, so disposing the proxy leaves the inner stream open and
 * its owner must dispose it.
 */
using System.IO;

namespace LanviVex.Utils
{
    /// <summary>
    /// A proxy stream for an inner stream
    /// </summary>
    public class ProxyStream : Stream
    {
        /// <summary>
        /// The underlying inner stream
        /// </summary>
        protected Stream Inner { get; set; }

        /// <summary>
        /// Creates a proxy stream
        /// </summary>
        /// <param name="inner">The inner stream</param>
        public ProxyStream(Stream inner)
        {
            // Inner is not checked for null; with a null inner every member throws
            // NullReferenceException on first use. Subclasses may reassign Inner later, and every
            // member reads it at call time.
            this.Inner = inner;
        }

        /// <summary>
        /// <see cref="System.IO.Stream.CanRead" />
        /// </summary>
        public override bool CanRead
        {
            get { return Inner.CanRead; }
        }

        /// <summary>
        /// <see cref="System.IO.Stream.CanSeek" />
        /// </summary>
        public override bool CanSeek
        {
            get { return Inner.CanSeek; }
        }

        /// <summary>
        /// <see cref="System.IO.Stream.CanWrite" />
        /// </summary>
        public override bool CanWrite
        {
            get { return Inner.CanWrite; }
        }

        /// <summary>
        /// <see cref="System.IO.Stream.Flush" />
        /// </summary>
        public override void Flush()
        {
            Inner.Flush();
        }

        /// <summary>
        /// <see cref="System.IO.Stream.Length" />
        /// </summary>
        public override long Length
        {
            get { return Inner.Length; }
        }

        /// <summary>
        /// <see cref="System.IO.Stream.Position" />
        /// </summary>
        public override long Position
        {
            get
            {
                return Inner.Position;
            }
            set
            {
                Inner.Position = value;
            }
        }

        /// <summary>
        /// <see cref="System.IO.Stream.Write" />
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            Inner.Write(buffer, offset, count);
        }

        /// <summary>
        /// <see cref="System.IO.Stream.Seek" />
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return Inner.Seek(offset, origin);
        }

        /// <summary>
        /// <see cref="System.IO.Stream.SetLength" />
        /// </summary>
        public override void SetLength(long value)
        {
            Inner.SetLength(value);
        }

        /// <summary>
        /// <see cref="System.IO.Stream.Read" />
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Returns the inner count unchanged, which may be less than count and is 0 at the end
            // of the stream.
            return Inner.Read(buffer, offset, count);
        }
    }
}
