/*
 * Keeps a target collection in step with a source collection. Each source item is mapped to a
 * target by a creation function, inserted at the source item's index, and recorded in a dictionary
 * so it can be found and removed later. Both collections are held through weak references and
 * wrapped for change notification only while bound. Configure the binding with OnAdd and OnRemove,
 * then call Bind once. UnBind, or a change arriving after either collection has been collected,
 * removes the targets of the current source items and detaches the binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace LanviVex.Utils
{
    
    public static class INotifyCollectionChangedExtensions
    {
        /// <summary>
        /// SourceOf and TargetOf build the same binding and differ only in which collection is the
        /// receiver.
        /// </summary>
        public static CollectionBinding<Source, Target> SourceOf<Source,Target>(this IEnumerable<Source> source, IEnumerable<Target> target)
        {
            return new CollectionBinding<Source, Target>(source, target);
        }

        public static CollectionBinding<Source, Target> TargetOf<Source,Target>(this IEnumerable<Target> target, IEnumerable<Source> source)
        {
            return new CollectionBinding<Source, Target>(source, target);
        }
    }

    public class CollectionBinding<Source,Target>
    {
        private StrongObservableCollection<Object> _SourceCollection;
        private StrongObservableCollection<Object> _TargetCollection ;
        private WeakReference _Source;
        private WeakReference _Target;
        private Func<Source,Target> _CreateTarget;
        private Action<Source, Target> _RemoveTarget;
        /// <summary>
        /// Keyed by source item, so two equal source items cannot both be tracked: the second add
        /// throws ArgumentException.
        /// </summary>
        private Dictionary<Source, Target> _Targets = new Dictionary<Source, Target>();
        private Boolean _Bound;

        public CollectionBinding(Object source, Object target)
        {
            this._Target = new WeakReference(target);
            this._Source = new WeakReference(source);
            // Without OnAdd, each source item is used as its own target through a cast via object,
            // which throws InvalidCastException when the types are unrelated.
            this._CreateTarget = s => (Target)(Object)s;
        }

        public CollectionBinding<Source, Target> OnAdd(Func<Source, Target> createTarget)
        {
            this._CreateTarget = createTarget;
            return this;
        }

        public CollectionBinding<Source, Target> OnRemove(Action<Source, Target> removeTarget)
        {
            this._RemoveTarget = removeTarget;
            return this;
        }

        public CollectionBinding<Source, Target> Bind()
        {
            // _Bound is never reset, so a binding that has been unbound cannot be bound again.
            if (this._Bound) { throw new InvalidOperationException("Already bound"); }

            this._Bound = true;
            this._SourceCollection = new StrongObservableCollection<Object>(this._Source.Target);
            this._TargetCollection = new StrongObservableCollection<Object>(this._Target.Target);

            Int32 index = 0;
            foreach (var item in this._SourceCollection)
            {
                this.AddTarget((Source)item, index);
                ++index;
            }

            this._SourceCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(_SourceCollection_CollectionChanged);

            return this;
        }


        public void UnBind()
        {
            // Requires a prior Bind. The handler is detached first so no change events arrive
            // while targets are removed. A new delegate instance still matches here because
            // delegates compare by target and method.
            this._SourceCollection.CollectionChanged -= new NotifyCollectionChangedEventHandler(_SourceCollection_CollectionChanged);

            foreach (var item in this._SourceCollection)
            {
                this.RemoveTarget((Source)item);
            }

            this._TargetCollection.Dispose();
            this._SourceCollection.Dispose();

            this._SourceCollection = null;
            this._TargetCollection = null;
        }

        private void _SourceCollection_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this._Target.Target == null || this._Source.Target == null)
            {
                this.UnBind();
                return;
            }

            // Old items are removed before new ones are added. A Replace of X by Y at index 1
            // drops X's target and then inserts a new target for Y at 1, and a Move recreates the
            // target at its new index. A Reset carries no item lists, so Clean removes every
            // tracked target instead.
            if (e.OldItems != null)
            {
                foreach (Source item in e.OldItems)
                {
                    this.RemoveTarget(item);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Source item in e.NewItems)
                {
                    this.AddTarget(item, e.NewStartingIndex);
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.Clean();
            }
        }

        private void Clean()
        {
            // The keys are copied first because RemoveTarget changes the dictionary during the
            // loop.
            foreach (var disp in this._Targets.Keys.ToList())
            {
                this.RemoveTarget(disp);
            }
        }

        private void RemoveTarget(Source item)
        {
            // An item that is not tracked throws KeyNotFoundException here.
            var target = this._Targets[item];
            this._Targets.Remove(item);

            this._TargetCollection.Remove(target);

            // The callback runs after the target has left the target collection and receives both
            // the source item and its target.
            if (_RemoveTarget != null)
            {
                this._RemoveTarget(item, target);
            }
        }

        private void AddTarget(Source item, Int32 index)
        {
            var target = this._CreateTarget(item);
            this._Targets.Add(item, target);
            this._TargetCollection.Insert(index, target);
        }
    }
}
