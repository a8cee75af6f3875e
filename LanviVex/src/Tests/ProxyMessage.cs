/*
 * Holds one recorded chunk of bytes and whether the target sent it.
 */
namespace LanviVex.Tests
{
	public class ProxyMessage
	{
		public bool IsTarget { get; set; }
		public byte[] Content { get; set; }
	}
}
