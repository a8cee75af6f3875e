using System.IO;
using System.Net.Security;

namespace LanviVex.Tests
{
	/// <summary>
	/// Where a proxy recorder connects to and how it wraps the streams of a connection
	/// </summary>
	public class Protocol
	{
		public int Port { get; set; }
		public string TargetServer { get; set; }
		public bool IsSSL { get; set; }

		public static Protocol CreateDefault()
		{
			return new Protocol();
		}

		public void CopySettingsFrom(Protocol protocol)
		{
			Port = protocol.Port;
			TargetServer = protocol.TargetServer;
			IsSSL = protocol.IsSSL;
		}

		/// <summary>
		/// Wraps the stream to the target in SSL when IsSSL is set; every other stream stays as it is
		/// </summary>
		public virtual Stream CreateWrapperStream(Stream stream, bool isTarget)
		{
			if (IsSSL && isTarget)
			{
				var sslStream = new SslStream(stream, false);
				sslStream.AuthenticateAsClient(TargetServer);
				return sslStream;
			}
			return stream;
		}
	}
}
