/*
 * Reports that no chain of transformations joins two types, with a message naming both; the
 * protected constructor lets the exception be deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace LanviVex.Resource.Conversions
{
    [Serializable]
    public class UnableToTransformException : Exception
    {
        public UnableToTransformException(Type from, Type to, Exception inner)
            : base("Unable to transform " + from + " to " + to, inner)
        {
        }

        protected UnableToTransformException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
