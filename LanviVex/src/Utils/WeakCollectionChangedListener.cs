using System;
using System.Collections.Specialized;

namespace LanviVex.Utils
{
    public class WeakCollectionChangedListener
    {
        private INotifyCollectionChanged _source;
        private WeakReference _weakListener;

        ///<summary>
        /// The collection to listen for changes with. 
        ///</summary>
        /// <remarks>
        /// This property is safe to call after Disconnect returns.
        /// It will return null.
        /// </remarks>
        public INotifyCollectionChanged Source
        {
            get { return _source; }
        }

        ///<summary>
        /// Register as a listener for changes using a weak reference.
        /// 
        /// The collection will not be locked in memory by this usage
        /// and if listener is garbage collected it will be removed
        /// from the CollectionChanged list.
        /// 
        ///</summary>
        /// <param name="source">The collection to listen with.</param>
        /// <param name="listener">The callee which will be notified of the collection change.</param>
        public WeakCollectionChangedListener(INotifyCollectionChanged source, ICollectionChangedListener listener)
        {
            _source = source;
            _source.CollectionChanged += SourceCollectionChanged;
            _weakListener = new WeakReference(listener);
        }

        ///<summary>
        /// Manually disconnects the source and listener.
        ///</summary>
        public void Disconnect()
        {
            if (_source != null)
            {
                _source.CollectionChanged -= SourceCollectionChanged;
                _source = null;
                _weakListener = null;
            }
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(_weakListener != null)
            {
                var normalListener = _weakListener.Target as ICollectionChangedListener;

                if(normalListener != null)
                {
                    normalListener.OnCollectionChanged(sender, e);
                }
                else
                {
                    Disconnect();
                }
            }
        }
    }
}
