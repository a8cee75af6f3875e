/*
 * Two-way conversion between a Uri and a DirectoryInfo. The forward direction uses the Uri's
 * LocalPath, and the inverse builds a Uri from the directory's full path.
 */
using System;
using System.IO;

namespace LanviVex.Resource.Conversions.Common
{
    public class UriToDirectory : TypedTypeTransform<Uri, DirectoryInfo>
    {
        protected override DirectoryInfo DoTransform(Uri obj)
        {
            return new DirectoryInfo(obj.LocalPath);
        }

        protected override Uri DoInvertTransform(DirectoryInfo obj)
        {
            return new Uri(obj.FullName);
        }

        public override bool CanInvertTransform
        {
            get { return true; }
        }
    }
}
