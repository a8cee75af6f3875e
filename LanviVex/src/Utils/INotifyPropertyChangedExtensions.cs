/*
 * Watches one named property of an INotifyPropertyChanged source and calls its handlers with the
 * subscription, the property's new value and the value read at the previous change event. The
 * source is listened to only while at least one handler is attached. The first handler added
 * starts listening and removing the last one stops it. Listening goes either directly through the
 * source's PropertyChanged event or, in weak mode, through a WeakPropertyChangedListener given a
 * nested forwarding listener.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace LanviVex.Utils
{
    public static class INotifyPropertyChangedExtensions
    {
        public static Subscription<T> Subscribe<T>(this INotifyPropertyChanged source, Expression<Func<T>> propertyName,Boolean isWeak)
        {
            // The property name comes from the lambda's member, so () => vm.Title yields Title.
            // The lambda is never evaluated, and the watched object is source, not vm.
            return new Subscription<T>(LambdaExtensions.GetPropertyName<T>(propertyName), source, isWeak);
        }

        public static Subscription<T> Subscribe<T>(this INotifyPropertyChanged source, Expression<Func<T>> propertyName)
        {
            return source.Subscribe(propertyName, false);
        }
    }

    public class Subscription<T>
    {
        private readonly INotifyPropertyChanged _Source;
        private readonly String _PropertyName;
        private readonly Boolean _Weak;
        private T _LastValue;
        private SubscriptionEventHandler<T> _Handler;
        private WeakPropertyChangedListener _WeakListener;
        private Boolean _IsListening;
        private readonly WeakSubscriptionPropertyChangedListener _WeakSubscriptionListener;

        public Subscription(String propertyName, INotifyPropertyChanged source, Boolean weak)
        {
            this._PropertyName = propertyName;
            this._Source = source;
            this._Weak = weak;
            if (this._Weak)
            {
                // Created once at construction and kept in a field, so the same forwarding
                // listener serves every weak listening period of this subscription.
                this._WeakSubscriptionListener = new WeakSubscriptionPropertyChangedListener(this);
            }
        }

        public String PropertyName { get { return this._PropertyName; } }
        public INotifyPropertyChanged Source { get { return this._Source; } }

        public event SubscriptionEventHandler<T> PropertyChanged
        {
            add
            {
                // Adding a null handler leaves _Handler null, so listening does not start.
                this._Handler += value;
                if (!this._IsListening)
                {
                    if (!this._Weak && this._Handler != null)
                    {
                        this.Source.PropertyChanged += this.Source_PropertyChanged;
                        this._IsListening = true;
                    }
                    else if (this._Handler != null)
                    {
                        this._WeakListener = new WeakPropertyChangedListener(this.Source, this._WeakSubscriptionListener);
                        this._IsListening = true;
                    }
                }
            }
            remove
            {
                this._Handler -= value;
                if (this._IsListening)
                {
                    if (!this._Weak && this._Handler == null)
                    {
                        this.Source.PropertyChanged -= this.Source_PropertyChanged;
                        this._IsListening = false;
                    }
                    else if (this._Handler == null)
                    {
                        this._WeakListener.Disconnect();
                        this._WeakListener = null;
                        this._IsListening = false;
                    }
                }
            }
        }

        private void Source_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            this.OnSourcePropertyChanged(sender, e);
        }

        private T GetNewValue()
        {
            // Reads the property by reflection through its getter, public or not. A missing
            // property or getter throws NullReferenceException, and a value of another type throws
            // InvalidCastException.
            return (T)this.Source.GetType().GetProperty(this.PropertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetGetMethod(true).Invoke(this.Source, new Object[] { });
        }

        private void OnSourcePropertyChanged(Object sender, PropertyChangedEventArgs args)
        {
            // The value is read and stored on every change event, whatever property it names, so
            // _LastValue is the value at the latest event, not necessarily at the last change of
            // this property. It starts at default(T): subscribing to an int Count of 5 and
            // changing it to 6 calls the handlers with 6 and 0.
            T newValue = this.GetNewValue();
            if (this._Handler!=null && this._PropertyName.Equals(args.PropertyName))
            {
                this._Handler(this, newValue, this._LastValue);
            }
            this._LastValue = newValue;
        }

        private class WeakSubscriptionPropertyChangedListener : IPropertyChangedListener
        {
            private Subscription<T> _Subscription;
            public WeakSubscriptionPropertyChangedListener(Subscription<T> subscription)
            {
                if (subscription == null) { throw new ArgumentNullException("subscription"); }
                this._Subscription = subscription;
            }

            void IPropertyChangedListener.SourcePropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                this._Subscription.OnSourcePropertyChanged(sender, args);
            }
        }
    }
}
