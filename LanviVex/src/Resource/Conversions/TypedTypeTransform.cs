/*
 * Typed base for transformations. Transform and InvertTransform check the runtime type of the
 * untyped argument and throw UnableToTransformException on a mismatch. Otherwise they cast the
 * argument and call the subclass's DoTransform or DoInvertTransform.
 */
using System;

namespace LanviVex.Resource.Conversions
{
    public abstract class TypedTypeTransform<FromType, ToType> : TypeTransformation
    {
        protected abstract ToType DoTransform(FromType obj);
        protected abstract FromType DoInvertTransform(ToType obj);
        public abstract bool CanInvertTransform { get; }
        public Type From
        {
            get { return typeof(FromType); }
        }

        public Type To
        {
            get { return typeof(ToType); }
        }

        public object Transform(object obj)
        {
            // A null argument also fails this check, so DoTransform never receives null.
            if (!(obj is FromType))
                throw new UnableToTransformException(this.From, this.To, null);
            return this.DoTransform((FromType)obj);
        }

        public object InvertTransform(object obj)
        {
            if (!(obj is ToType))
                throw new UnableToTransformException(this.To, this.From, null);
            return this.DoInvertTransform((ToType)obj);
        }
    }
}
