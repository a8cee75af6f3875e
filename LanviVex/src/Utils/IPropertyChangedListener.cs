using System.Collections.Specialized;
using System.ComponentModel;

namespace LanviVex.Utils
{
    /// <summary>
    /// Told of the property changes of a source it listens to weakly
    /// </summary>
    public interface IPropertyChangedListener
    {
        void SourcePropertyChanged(object sender, PropertyChangedEventArgs args);
    }

    /// <summary>
    /// Told of the changes of a collection it listens to weakly
    /// </summary>
    public interface ICollectionChangedListener
    {
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e);
    }

    /// <summary>
    /// Handles the change of a subscribed property
    /// </summary>
    public delegate void SubscriptionEventHandler<T>(Subscription<T> subscription, T newValue, T oldValue);
}
