/*
 * Stores each message as its own file in a folder, named by a running counter plus t for target
 * data or c for client data. Writing and reading share the counter and both advance it first, so
 * three writes produce 1c, 2t and 3c. GetNextMessage returns null once neither file exists for the
 * next number, which ends a replay.
 */
using System.IO;
using System.Net.Sockets;

namespace LanviVex.Tests
{
	public class FolderMessageStream : IMessageStream
	{
		private volatile int _File = 0;
		private string folder;
		private Stream _LastStream;

		public FolderMessageStream(string folder)
		{
			this.folder = folder;
			EnsureExist(folder);
		}
		private void EnsureExist(string folder)
		{
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
		}
		public Stream CreateNextMessage(bool fromTarget)
		{
			_File++;
			// Only one message file stays open; the previous one is disposed before the next is
			// created.
			if (_LastStream != null)
			{
				_LastStream.Dispose();
				_LastStream = null;
			}
			_LastStream = File.Create(GetFile(fromTarget));
			return _LastStream;
		}

		private string GetFile(bool fromTarget)
		{
			if (fromTarget)
			{
				return Path.Combine(folder, _File + "t");
			}
			else
			{
				return Path.Combine(folder, _File + "c");
			}

		}

		public ProxyMessage GetNextMessage()
		{
			_File++;
			if (File.Exists(GetFile(true)))
			{
				return new ProxyMessage() { IsTarget = true, Content = File.ReadAllBytes(GetFile(true)) };
			}
			else if (File.Exists(GetFile(false)))
			{
				return new ProxyMessage() { IsTarget = false, Content = File.ReadAllBytes(GetFile(false)) };
			}
			return null;
		}


		public void Dispose()
		{
			if (_LastStream != null)
			{
				_LastStream.Close();
			}
		}
	}
}
