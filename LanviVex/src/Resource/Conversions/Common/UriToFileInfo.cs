/*
 * Converts a file URI to a FileInfo through its local path, and back by building a Uri from the
 * file's full path.
 */
using System;
using System.IO;

namespace LanviVex.Resource.Conversions.Common
{
	public class UriToFileInfo: TypedTypeTransform<Uri, FileInfo>
	{
		protected override FileInfo DoTransform(Uri obj)
		{
			return new FileInfo(obj.LocalPath);
		}

		protected override Uri DoInvertTransform(FileInfo obj)
		{
			return new Uri(obj.FullName);
		}

		public override bool CanInvertTransform
		{
			get { return true; }
		}
	}
}
