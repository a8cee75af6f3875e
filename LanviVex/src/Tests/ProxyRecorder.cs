/*
 * Runs a TCP proxy on the loopback address at Port that records or replays a conversation with a
 * target server. Recording accepts one client, connects to the target, relays bytes both ways and
 * stores each read as one message. Replaying accepts one client without contacting the target.
 * Recorded target messages are written to the client, and recorded client messages are consumed by
 * reading as many bytes. Protocol wraps every socket stream, and disposing the returned object
 * closes the listener, the message store and all open streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace LanviVex.Tests
{
	public class ProxyRecorder
	{
		readonly int port;
		private Protocol _Protocol;

		public int Port 
		{ 
			get { return port; } 
		}
		public int TargetPort 
		{ 
			get { return Protocol.Port; } 
			set { Protocol.Port = value; }
		}
		public string TargetServer 
		{
			get { return Protocol.TargetServer; }
			set	{ Protocol.TargetServer = value; }
		}
		public bool UseSSL
		{
			get { return Protocol.IsSSL; }
			set { Protocol.IsSSL = value; }
		}
		public ProxyRecorder(int port, string targetServer, int targetPort)
		{
			// Protocol must exist before the target setters below run, because they store into it.
			Protocol = Protocol.CreateDefault();
			this.port = port;
			this.TargetServer = targetServer;
			this.TargetPort = targetPort;
		}

		public IDisposable Record(string recordFile)
		{
			return Record(new ZipMessageStream(recordFile));
		}
		public IDisposable Replay(string recordFile)
		{
			return Replay(new ZipMessageStream(recordFile));
		}

		public IDisposable Record(IMessageStream Stream)
		{
			return new Recorder(this, Stream);
		}

		public IDisposable Replay(IMessageStream Stream)
		{
			return new Replayer(this, Stream);
		}

		public Protocol Protocol
		{
			get { return _Protocol; }
			set 
			{
				// A replacement protocol takes over the settings of the one it replaces. No copy
				// happens when either is null.
				Protocol oldProtocol = _Protocol;
				_Protocol = value; 
				if (oldProtocol != null && _Protocol != null)
				{
					_Protocol.CopySettingsFrom(oldProtocol);
				}
			}
		}
		private Socket CreateSocket()
		{
			return new Socket(AddressFamily.InterNetwork,
				   SocketType.Stream, ProtocolType.Tcp);
		}

		private Socket ConnectToTarget()
		{
			Socket targetSocket = CreateSocket();
			targetSocket.Connect(TargetServer, TargetPort);
			return targetSocket;
		}

		public IWebProxy CreateHttpWebProxy()
		{
			return new WebProxy("http://localhost:" + Port);
		}


		private class Recorder: IDisposable
		{
			private Socket socket;
			private ProxyRecorder parent;
			private volatile Stream _Stream;
			private IMessageStream _MessageStream;
			private volatile bool _Disposed = false;
			private Connections connections = new Connections();
			private object _lock = new object();

			public Recorder(ProxyRecorder parent, IMessageStream messageStream)
			{
				this._MessageStream = messageStream;
				this.parent = parent;

				this.socket = parent.CreateSocket();
				this.socket.Bind(new IPEndPoint(IPAddress.Loopback,parent.Port));
				// Only one accept is started and it is never re-armed, so only the first client
				// connection is served.
				this.socket.Listen(1);
				this.socket.BeginAccept(ClientAccepted, null);
			}

			private void ClientAccepted(IAsyncResult ar)
			{
				ReThrowIfNotDisposed(delegate
				{
					// The flag is false for the client-facing stream and true for the
					// target-facing one.
					Stream clientStream = parent.Protocol.CreateWrapperStream(new NetworkStream(socket.EndAccept(ar), true),false);
					Stream targetStream = parent.Protocol.CreateWrapperStream(new NetworkStream(parent.ConnectToTarget(), true),true);

					connections.Add(clientStream);
					connections.Add(targetStream);

					// Starts two independent read loops, one per direction, which share only the
					// lock and the current message stream.
					Route(clientStream, targetStream, false);
					Route(targetStream, clientStream, true);
				});
			}

			private void Route(Stream source, Stream target, bool sourceIsTarget)
			{
				// Each direction reuses one 10000-byte buffer and each read becomes one message. A
				// 25000-byte reply may therefore be stored as several messages, such as 10000,
				// 10000 and 5000.
				byte[] buffer = new byte[10000];
				Route(source,target,buffer,sourceIsTarget);
			}

			private void Route(Stream source, Stream target, byte[] buffer, bool fromTarget)
			{
				ReThrowIfNotDisposed(delegate()
				{
					source.BeginRead(buffer, 0, buffer.Length, delegate(IAsyncResult ar)
					{
						ReThrowIfNotDisposed(delegate()
						{
							int read = source.EndRead(ar);
							// A read of 0 means the peer closed: the loop ends without re-arming
							// and no message is written.
							if (read > 0)
							{
								// The lock keeps the two directions from interleaving, so each
								// chunk is stored in its own message before it is forwarded.
								lock (_lock)
								{
									if (_Stream != null)
									{
										_Stream.Dispose();
									}
									_Stream = _MessageStream.CreateNextMessage(fromTarget);
									_Stream.Write(buffer, 0, read);
									target.Write(buffer, 0, read);
								}
								Route(source, target, buffer, fromTarget);
							}
						});
					}, null);
				});
			}

			/// <summary>
			/// Exceptions are swallowed once Dispose has set the flag, so pending callbacks on
			/// closed sockets end quietly. Before that, exceptions propagate.
			/// </summary>
			private void ReThrowIfNotDisposed(Action action)
			{
				try
				{
					action();
				}
				catch
				{
					if (!_Disposed) throw;
				}
			}

			public void Dispose()
			{
				if (_Disposed) return;
				// The flag is set before anything is closed, so failures in callbacks that race
				// this method are swallowed.
				_Disposed = true;
				if (_Stream != null)
				{
					_Stream.Dispose();
				}
				_MessageStream.Dispose();
				socket.Dispose();
				connections.Dispose();
			}
		}
		private class Replayer:IDisposable
		{
			private ProxyRecorder parent;
			private IMessageStream _MessageStream;
			private Socket socket;
			private volatile bool _Disposed = false;
			private Connections connections = new Connections();

			public Replayer(ProxyRecorder parent, IMessageStream messageStream)
			{				
				this.parent = parent;
				this._MessageStream = messageStream;
				this.socket = parent.CreateSocket();
				this.socket.Bind(new IPEndPoint(IPAddress.Loopback, parent.Port));
				this.socket.Listen(1);
				this.socket.BeginAccept(ClientReplayAccepted, null);
			}

			private void ClientReplayAccepted(IAsyncResult ar)
			{
				if (_Disposed)
				{
					return;
				}
				Stream clientStream = parent.Protocol.CreateWrapperStream(new NetworkStream(socket.EndAccept(ar), true),false);
				connections.Add(clientStream);
				Listen(clientStream);
			}
			private void Listen(Stream clientStream)
			{
				byte[] buffer = new byte[10000];
				Listen(clientStream, buffer);				
			}

			/// <summary>
			/// Runs synchronously on the accept callback thread and follows the recorded order.
			/// Client chunks are only counted, not compared, and chunks recorded by Recorder are at
			/// most 10000 bytes, which fits this buffer.
			/// </summary>
			private void Listen(Stream clientStream, byte[] buffer)
			{
				ReThrowIfNotDisposed(delegate()
				{
					ProxyMessage currentMsg;
					while ((currentMsg = _MessageStream.GetNextMessage()) != null)
					{
						if (currentMsg.IsTarget)
						{
							clientStream.Write(currentMsg.Content, 0, currentMsg.Content.Length);
						}
						else
						{
							// The recorded message may arrive in several reads
							int read = 0;
							while (read < currentMsg.Content.Length)
							{
								int count = clientStream.Read(buffer, read, currentMsg.Content.Length - read);
								if (count == 0)
								{
									// The client closed before sending the expected bytes, so
									// replay stops.
									return;
								}
								read += count;
							}
						}
					}
				});
			}
			private void ReThrowIfNotDisposed(Action action)
			{
				try
				{
					action();
				}
				catch
				{
					if (!_Disposed) throw;
				}
			}
			public void Dispose()
			{
				if (_Disposed) return;
				_Disposed = true;
				this._MessageStream.Dispose(); 
				socket.Close();
				connections.Dispose();
			}
		}
		private class Connections: IDisposable
		{
			private volatile bool _Disposed;
			private List<Stream> _Streams = new List<Stream>();
			/// <summary>
			/// A stream added after Dispose is disposed at once instead of waiting for a later
			/// Dispose.
			/// </summary>
			public void Add(Stream stream)
			{
				if (_Disposed)
				{
					stream.Dispose();
				}
				lock (_Streams)
				{
					_Streams.Add(stream);
				}
			}
			public void Dispose()
			{
				_Disposed = true;
				lock (_Streams)
				{
					foreach (Stream stream in _Streams)
					{
						stream.Dispose();
					}
				}
			}
		}
	}
}
