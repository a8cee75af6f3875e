/*
 * Reads a stream into an exact-size byte array, optionally starting from position 0. Afterwards,
 * as EndBehavior selects, it restores the original position, leaves it at the end, or closes the
 * stream; the finally block applies that choice even when reading fails.
 */
using System;
using System.IO;

namespace LanviVex
{
    public enum EndBehavior
    {
        Nothing = 1,
        Rewind = 0,
        Close = 2
    }

    public static class StreamExtensions
    {
        public static byte[] ToBytes(this Stream stream, EndBehavior endBehavior = EndBehavior.Rewind,
            bool fromStart = true)
        {
            // Setting Position here and in the finally block requires a seekable stream whenever
            // fromStart or Rewind is used.
            long currentPosition = 0;
            if (endBehavior == EndBehavior.Rewind)
            {
                currentPosition = stream.Position;
            }
            if (fromStart)
            {
                stream.Position = 0;
            }
            try
            {
                byte[] buffer = new byte[4096];

                int totalBytesReaded = 0;
                int bytesRead;
                while ((bytesRead = stream.Read(buffer, totalBytesReaded, buffer.Length - totalBytesReaded)) > 0)
                {
                    totalBytesReaded += bytesRead;
                    // When the buffer fills, one extra byte is read to tell the end from more
                    // data, and only then is the buffer doubled. For 5000 bytes: 4096 are read,
                    // the extra byte lands at index 4096 of an 8192-byte buffer, the next read
                    // adds 903, and the result is trimmed to 5000.
                    if (totalBytesReaded == buffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[buffer.Length * 2];
                            Buffer.BlockCopy(buffer, 0, temp, 0, buffer.Length);
                            Buffer.SetByte(temp, totalBytesReaded, (byte)nextByte);
                            buffer = temp;
                            totalBytesReaded++;
                        }
                    }
                }

                byte[] result = buffer;
                if (buffer.Length != totalBytesReaded)
                {
                    result = new byte[totalBytesReaded];
                    Buffer.BlockCopy(buffer, 0, result, 0, totalBytesReaded);
                }
                return result;
            }
            finally
            {
                if (endBehavior == EndBehavior.Rewind)
                {
                    stream.Position = currentPosition;
                }
                if (endBehavior == EndBehavior.Close)
                {
                    stream.Close();
                }
            }
        }
    }
}
