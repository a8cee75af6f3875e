/*
 * Forwards PropertyChanged events from a source to a listener held only through a weak reference,
 * so the subscription does not keep the listener alive. The source is held strongly. Once the
 * listener has been collected, the next event disconnects the handler and drops both references.
 */
using System;
using System.ComponentModel;

namespace LanviVex.Utils
{
    public class WeakPropertyChangedListener
    {
        private INotifyPropertyChanged _notifyPropertyChanged;
        private WeakReference _weakclrPropertyListener;

        public WeakPropertyChangedListener(INotifyPropertyChanged notify, IPropertyChangedListener clrPropertyListener)
        {
            this._notifyPropertyChanged = notify;
            // The source's event now refers to this object; calling Disconnect releases it.
            notify.PropertyChanged += PropertyChangedCallback;
            this._weakclrPropertyListener = new WeakReference(clrPropertyListener);
        }

        public void Disconnect()
        {
            // Guarded so that repeated calls, including the one made from the callback, do nothing
            // after the first.
            if (this._notifyPropertyChanged != null)
            {
                this._notifyPropertyChanged.PropertyChanged -= this.PropertyChangedCallback;
                _notifyPropertyChanged = null;
                _weakclrPropertyListener = null;
            }
        }

        void PropertyChangedCallback(object sender, PropertyChangedEventArgs args)
        {
            if (this._weakclrPropertyListener != null)
            {
                IPropertyChangedListener listener = this._weakclrPropertyListener.Target as IPropertyChangedListener;
                if (listener != null)
                {
                    listener.SourcePropertyChanged(sender, args);
                }
                else
                {
                    this.Disconnect();
                }
            }
        }

        public object Source
        {
            get { return this._notifyPropertyChanged; }
        }
    }
}
