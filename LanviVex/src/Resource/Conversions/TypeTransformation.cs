using System;

namespace LanviVex.Resource.Conversions
{
    /// <summary>
    /// Transforms an object of the type From to the type To, and back when it can
    /// </summary>
    public interface TypeTransformation
    {
        Type From { get; }

        Type To { get; }

        bool CanInvertTransform { get; }

        object Transform(object obj);

        object InvertTransform(object obj);
    }
}
