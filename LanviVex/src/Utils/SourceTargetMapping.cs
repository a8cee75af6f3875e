/*
 * Keeps a one-to-one mapping in two dictionaries, source to target and target to source, so
 * lookups work in both directions; only code in the same assembly can add or remove pairs.
 */
using System;
using System.Collections.Generic;

namespace LanviVex.Utils
{
    public class SourceTargetMapping<TSource, TTarget>
    {
        Dictionary<TSource, TTarget> _SourceTargets = new Dictionary<TSource, TTarget>();
        Dictionary<TTarget, TSource> _TargetSources = new Dictionary<TTarget, TSource>();

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the source or the target is already mapped.
        /// </summary>
        internal void AddMapping(TSource source, TTarget target)
        {
            _SourceTargets.Add(source, target);
            _TargetSources.Add(target, source);
        }

        internal void RemoveMapping(TSource source)
        {
            // Throws KeyNotFoundException if the source is unmapped; the stored target is needed
            // to remove the reverse entry.
            TTarget target = _SourceTargets[source];
            _SourceTargets.Remove(source);
            _TargetSources.Remove(target);
        }

        public TSource GetSource(TTarget target)
        {
            return _TargetSources[target];
        }

        public TTarget GetTarget(TSource source)
        {
            return _SourceTargets[source];
        }

        public TSource GetSourceOrDefault(TTarget target)
        {
            // A null key is checked first because Dictionary.ContainsKey throws on null.
            if (Object.ReferenceEquals(null, target))
            {
                return default(TSource);
            }

            if (!_TargetSources.ContainsKey(target))
            {
                return default(TSource);
            }

            return GetSource(target);
        }

        public TTarget GetTargetOrDefault(TSource source)
        {
            if(Object.ReferenceEquals(null, source))
            {
                return default(TTarget);
            }

            if(!_SourceTargets.ContainsKey(source))
            {
                return default(TTarget);
            }

            return GetTarget(source);
        }
    }
}
