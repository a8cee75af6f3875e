/*
 * Two-way conversion between Uri and text: forward yields the absolute URI string, the inverse
 * parses it back, so CanInvertTransform reports true.
 */
using System;
using LanviVex.Resource.Conversions;

namespace LanviVex.Resource.Conversions.Common
{
    public class UriToString: TypedTypeTransform<Uri, string>
    {
        protected override string DoTransform(Uri obj)
        {
            return obj.AbsoluteUri;
        }

        protected override Uri DoInvertTransform(string obj)
        {
            return new Uri(obj);
        }

        public override bool CanInvertTransform
        {
            get { return true; }
        }
    }
}
