/*
 * Gives typed access to a collection passed in as an object: it adds, inserts and removes through
 * the collection's IList and raises its change events again with this wrapper as sender. The
 * handler attached in the constructor keeps the wrapper reachable from the collection until
 * Dispose detaches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LanviVex.Utils
{
    /// <summary>
    /// Wraps a collection, adding to and removing from it, and follows its changes until disposed
    /// </summary>
    public class StrongObservableCollection<T> : IEnumerable<T>, INotifyCollectionChanged, IDisposable
    {
        private readonly IList _Collection;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public StrongObservableCollection(object collection)
        {
            // The cast throws InvalidCastException when the object is not an IList. A list without
            // change events is still wrapped, but CollectionChanged never fires.
            _Collection = (IList)collection;
            var notify = collection as INotifyCollectionChanged;
            if (notify != null)
            {
                notify.CollectionChanged += Collection_CollectionChanged;
            }
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        public void Add(T item)
        {
            _Collection.Add(item);
        }

        public void Insert(int index, T item)
        {
            _Collection.Insert(index, item);
        }

        public void Remove(T item)
        {
            _Collection.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Each item is cast to T as it is read, so an item of another type throws partway
            // through the enumeration.
            foreach (T item in _Collection)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            var notify = _Collection as INotifyCollectionChanged;
            if (notify != null)
            {
                notify.CollectionChanged -= Collection_CollectionChanged;
            }
        }
    }
}
