using System;
using System.IO;

namespace LanviVex.Tests
{
	/// <summary>
	/// The messages of a recorded conversation, written one after another and read back in order
	/// </summary>
	public interface IMessageStream : IDisposable
	{
		/// <summary>
		/// Starts the next message and returns the stream to write it to
		/// </summary>
		Stream CreateNextMessage(bool fromTarget);

		/// <summary>
		/// Reads the next message, or null when there is none left
		/// </summary>
		ProxyMessage GetNextMessage();
	}
}
