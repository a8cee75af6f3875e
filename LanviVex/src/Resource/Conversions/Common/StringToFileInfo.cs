/*
 * Converts a path string to a FileInfo and back. The inverse returns FullName, so a relative path
 * comes back absolute.
 */
using System.IO;

namespace LanviVex.Resource.Conversions.Common
{
	public class StringToFileInfo : TypedTypeTransform<string, FileInfo>
	{
		protected override FileInfo DoTransform(string obj)
		{
			return new FileInfo(obj);
		}

		public override bool CanInvertTransform
		{
			get { return true; }
		}

		protected override string DoInvertTransform(FileInfo obj)
		{
			return obj.FullName;
		}
	}
}
