/*
 * Records messages as sequential entries of one zip file and plays them back in the same order.
 * Writing opens the zip lazily and starts one entry per message, named by a running counter plus t
 * or c depending on fromTarget, such as 1c or 2t. Reading walks the entries, taking IsTarget from
 * the name suffix and the content from the entry's bytes.
 */
namespace LanviVex.Tests
{
    using System;
    using System.IO;
    using LanviVex.Utils;
    using Ionic.Zip;
    public class ZipMessageStream : IMessageStream
    {
        private string _File;
        public ZipMessageStream(string zipFile)
        {
            EnsureExists(zipFile);
            _File = zipFile;
        }

        private void EnsureExists(string zipFile)
        {
            if (!File.Exists(zipFile))
            {
                File.Create(zipFile).Close();
            }
        }

        ZipInputStream _Reader;
        public Stream CreateNextMessage(bool fromTarget)
        {
            if (_Writer == null)
            {
                _Writer = new ZipOutputStream(_File);
            }
            counter++;
            _Writer.PutNextEntry(counter.ToString() + (fromTarget ? "t" : "c"));
            // The wrapper swallows Dispose and Close, so a caller that disposes one message stream
            // does not close the shared zip writer needed for the next entry.
            return new IgnoreDispose(_Writer);
        }

        private class IgnoreDispose : ProxyStream
        {
            public IgnoreDispose(Stream inner)
                : base(inner)
            {
            }

            protected override void Dispose(bool disposing)
            {
            }


            public override void Close()
            {
            }
        }


        

        public ProxyMessage GetNextMessage()
        {
            if (_Reader == null)
            {
                _Reader = new ZipInputStream(_File);
            }
            // Null signals that every entry has been read.
            ZipEntry nextEntry = _Reader.GetNextEntry();
            if (nextEntry == null)
            {
                return null;
            }

            // The entry is read from its current position without seeking or closing, where
            // ToBytes's defaults would rewind.
            ProxyMessage message = new ProxyMessage()
            {
                IsTarget = nextEntry.FileName.EndsWith("t"),
                Content = _Reader.ToBytes(EndBehavior.Nothing, false)
            };

            return message;
        }

        ZipOutputStream _Writer;
        int counter = 0;
        public void Dispose()
        {
            if (_Reader != null)
            {
                _Reader.Dispose();
            }

            if (_Writer != null)
            {
                _Writer.Dispose();
            }
        }
    }
}
