/*
 * Converts a path string to a DirectoryInfo and back; the way back returns FullName, so a relative
 * path comes back absolute.
 */
using System.IO;

namespace LanviVex.Resource.Conversions.Common
{
	public class StringToDirectory : TypedTypeTransform<string, DirectoryInfo>
	{
		protected override DirectoryInfo DoTransform(string obj)
		{
			return new DirectoryInfo(obj);
		}

		public override bool CanInvertTransform
		{
			get { return true; }
		}

		protected override string DoInvertTransform(DirectoryInfo obj)
		{
			return obj.FullName;
		}
	}
}
