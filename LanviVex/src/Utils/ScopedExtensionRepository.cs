/*
 * Type-keyed store of extension objects arranged in nested scopes. Lookups search the local scope
 * and then each parent in turn. Registrations are stored locally and copied up to each ancestor
 * that has no local entry for that type. Attaching a parent later copies the existing local
 * extensions up in the same way, so an outer scope sees what its children registered unless it
 * already had its own.
 */
using System;
using System.Collections.Generic;

namespace LanviVex.Utils
{
    public class ScopedExtensionRepository
    {
        private ScopedExtensionRepository _ParentScope;
        public ScopedExtensionRepository ParentScope
        {
            get { return _ParentScope; }
            set
            {
                // Skipping an unchanged parent avoids copying extensions into the same scope
                // twice.
                if (_ParentScope != value)
                {
                    _ParentScope = value;
                    if (_ParentScope != null)
                    {
                        foreach (var item in _Extensions)
                        {
                            if (!_ParentScope.HasLocalExtension(item.Key))
                            {
                                _ParentScope.SetExtension(item.Key, item.Value);
                            }
                        }
                    }
                }
            }
        }

        private Dictionary<Type, object> _Extensions = new Dictionary<Type, object>();

        public ScopedExtensionRepository(ScopedExtensionRepository parentScope = null)
        {
            _ParentScope = parentScope;
        }

        public bool TryGetExtension<T>(out T result)
        {
            object resultObj;
            var returnValue = TryGetExtension(typeof(T), out resultObj);
            // The cast runs only on success; a miss yields default(T), such as null or 0.
            result = returnValue ? (T)resultObj : default(T);
            return returnValue;
        }

        public bool TryGetExtension(Type type, out object result)
        {
            if (_Extensions.TryGetValue(type, out result))
            {
                return true;
            }

            if (_ParentScope == null)
            {
                return false;
            }

            return _ParentScope.TryGetExtension(type, out result);
        }

        public T GetExtension<T>()
        {
            return (T)GetExtension(typeof(T));
        }

        public object GetExtension(Type type)
        {
            if (_Extensions.ContainsKey(type))
            {
                return _Extensions[type];
            }
            else if (_ParentScope != null)
            {
                return _ParentScope.GetExtension(type);
            }
            else
            {
                // Reached only when no scope has the type, so the dictionary indexer throws
                // KeyNotFoundException.
                return _Extensions[type];
            }
        }

        public void SetExtension<T>(T extension) //Extensions are immutable, we cannot remove extension
        {
            SetExtension(typeof(T), extension);
        }

        private bool HasLocalExtension(Type type)
        {
            object result;
            return _Extensions.TryGetValue(type, out result);
        }

        /// <summary>
        /// With a chain child, parent, root where parent already holds T, setting T on child stores
        /// it in child only, because the upward copy stops at parent.
        /// </summary>
        private void SetExtension(Type type, object extension)
        {
            SetExtensionLocal(type, extension);
            if (_ParentScope != null)
            {
                if (!_ParentScope.HasLocalExtension(type))
                {
                    _ParentScope.SetExtension(type, extension);
                }
            }
        }

        private void SetExtensionLocal(Type type, object extension)
        {
            // Dictionary.Add throws ArgumentException when the type is already registered in this
            // scope, so an extension cannot be replaced.
            _Extensions.Add(type, extension);
        }
    }
}
