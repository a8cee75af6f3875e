/*
 * Tests ProxyRecorder, which listens on its own port and relays to a target port. A loopback
 * target answers each request with "reply:" plus the request. A client sends two requests through
 * the recorder while it records, then the target is stopped, and the same replies must come back
 * in replay, from a zip file or from a folder. Other tests check two further things. A connection
 * whose client has reached end of stream is read only up to that end. The HTTP proxy the recorder
 * builds carries the recorder's port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LanviVex.Tests
{
    public class ProxyRecorderTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS choose a free port. Stopping the listener releases that
        /// port for the recorder to use.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Loops because one Read may return fewer bytes than asked for. A zero count means the
        /// peer closed; the shorter text is then returned so the assertion shows what did arrive.
        /// </summary>
        static string Exchange(Stream stream, string request, int replyLength)
        {
            var bytes = Encoding.ASCII.GetBytes(request);
            stream.Write(bytes, 0, bytes.Length);
            var reply = new byte[replyLength];
            var read = 0;
            while (read < replyLength)
            {
                var count = stream.Read(reply, read, replyLength - read);
                if (count == 0)
                {
                    break;
                }
                read += count;
            }
            return Encoding.ASCII.GetString(reply, 0, read);
        }

        static string Converse(int port)
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                // A 5-second receive timeout stops a silent proxy from hanging the test.
                client.ReceiveTimeout = 5000;
                var stream = client.GetStream();
                // The lengths are exact: "reply:ping" is 10 bytes and "reply:again" is 11, so each
                // Exchange stops at the end of its own reply.
                return Exchange(stream, "ping", 10) + Exchange(stream, "again", 11);
            }
        }

        /// <summary>
        /// A loopback server that answers each request of one client with "reply:" and the request
        /// </summary>
        static TcpListener StartTarget()
        {
            // Port 0 picks a free port; callers read it back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepts a single connection; a zero-byte read ends the loop and closes it.
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var buffer = new byte[100];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        var reply = Encoding.ASCII.GetBytes("reply:" + Encoding.ASCII.GetString(buffer, 0, read));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            });
            return listener;
        }

        static void RecordThenReplay(Func<ProxyRecorder, IDisposable> record, Func<ProxyRecorder, IDisposable> replay)
        {
            var target = StartTarget();
            var recorder = new ProxyRecorder(FreePort(), "127.0.0.1", ((IPEndPoint)target.LocalEndpoint).Port);
            using (record(recorder))
            {
                Assert.Equal("reply:pingreply:again", Converse(recorder.Port));
            }
            // Stopping the target before replay shows that the replayed replies come from the
            // recording, not from the target.
            target.Stop();

            using (replay(recorder))
            {
                Assert.Equal("reply:pingreply:again", Converse(recorder.Port));
            }
        }

        [Fact]
        public void RecordsToZipAndReplaysWithoutTarget()
        {
            // A fresh GUID name keeps separate runs from sharing a recording.
            var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            RecordThenReplay(r => r.Record(zip), r => r.Replay(zip));
        }

        [Fact]
        public void RecordsToFolderAndReplaysWithoutTarget()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            RecordThenReplay(r => r.Record(new FolderMessageStream(folder)), r => r.Replay(new FolderMessageStream(folder)));
        }

        /// <summary>
        /// Stands for a client that sent "ping" and closed: counts its reads and drops what it is sent
        /// </summary>
        class ClosedClient : MemoryStream
        {
            /// <summary>
            /// A public field so Interlocked can increment it by ref; the test reads it from its
            /// own thread.
            /// </summary>
            public int Reads;

            public ClosedClient()
                : base(Encoding.ASCII.GetBytes("ping"))
            {
            }

            /// <summary>
            /// The underlying MemoryStream holds "ping", so the first read returns 4 bytes and the
            /// second returns 0, end of stream.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                Interlocked.Increment(ref Reads);
                return base.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
            }
        }

        class ClosedClientProtocol : Protocol
        {
            public readonly ClosedClient Client = new ClosedClient();

            public override Stream CreateWrapperStream(Stream stream, bool isTarget)
            {
                // Only the client side is replaced; the target side keeps the real network stream.
                return isTarget ? stream : Client;
            }
        }

        [Fact]
        public void RecorderStopsReadingAClosedConnection()
        {
            var target = StartTarget();
            var recorder = new ProxyRecorder(FreePort(), "127.0.0.1", ((IPEndPoint)target.LocalEndpoint).Port);
            var protocol = new ClosedClientProtocol();
            recorder.Protocol = protocol;
            using (recorder.Record(new FolderMessageStream(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()))))
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, recorder.Port);
                // Waits up to 5 seconds for two reads, then 300 ms more so that any further read
                // would show. Exactly 2 means the recorder stopped at end of stream.
                SpinWait.SpinUntil(() => protocol.Client.Reads >= 2, 5000);
                Thread.Sleep(300);
                Assert.Equal(2, protocol.Client.Reads);
            }
            target.Stop();
        }

        [Fact]
        public void HttpWebProxyPointsAtTheRecorder()
        {
            var recorder = new ProxyRecorder(8123, "127.0.0.1", 80);
            // The proxy address is the local host on the recorder's listening port, 8123 here; the
            // target port 80 plays no part.
            Assert.Equal(new Uri("http://localhost:8123/"), ((WebProxy)recorder.CreateHttpWebProxy()).Address);
        }
    }
}
