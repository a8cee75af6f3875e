/*
 * Lazily creates and caches one extension object per requested type for a single extended object.
 * GetExtension looks in the cache first. On a miss it tries a constructor that takes the extended
 * object, then a parameterless one, and caches whichever succeeds, so later calls for the same
 * type return the same instance.
 */
using System;
using System.Collections.Generic;

namespace LanviVex
{
    public class ExtensionRepository
    {
        private readonly object extendedObject;
        /// <summary>
        /// Keyed by the requested type T, not by the runtime type of the created object.
        /// </summary>
        private readonly Dictionary<Type, object> extensions = new Dictionary<Type, object>();

        public ExtensionRepository(object extendedObject)
        {
            if (extendedObject == null)
                throw new ArgumentNullException("extendedObject");

            this.extendedObject = extendedObject;
        }

        public T GetExtension<T>()
        {
            object obj;
            if (this.extensions.TryGetValue(typeof(T), out obj))
                return (T)obj;

            // Holds the latest creation failure, so the final exception can carry it as its inner
            // exception.
            Exception lastEx = null;

            try
            {
                obj = Activator.CreateInstance(typeof(T), this.extendedObject);
            }
            catch (Exception ex)
            {
                lastEx = ex;
            }

            if (obj != null)
            {
                this.extensions.Add(typeof(T), obj);
                return (T)obj;
            }


            // Only reached when the constructor taking the extended object threw or produced null.
            try
            {
                obj = Activator.CreateInstance<T>();
            }
            catch (Exception ex)
            {
                lastEx = ex;
            }

            if (obj != null)
            {
                this.extensions.Add(typeof(T), obj);
                return (T)obj;
            }

            throw new ExtensionCreationException(typeof(T).FullName + " impossible to create with a parameterless constructor or with this extended object's type as parameter", lastEx);
        }
    }
}
