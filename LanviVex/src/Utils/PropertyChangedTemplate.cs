/*
 * Builds reusable listeners for one named property: a template holds the property name and a list
 * of actions shared by all its subscriptions, and each subscription pairs the template with one
 * source object. Once subscribed, a subscription runs the actions at once, again whenever the
 * source raises PropertyChanged for that name, and again whenever an action is added to the
 * template. Each run passes the property's current value, read by reflection, and the value the
 * subscription last recorded. The three-parameter variant adds a target object to each
 * subscription and narrows the argument, binder and action types so actions see the pair.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.Reflection;

namespace LanviVex.Utils
{
    /// <summary>
    /// A template that can be used to create listeners/subscribers that listen for a single property changing
    /// </summary>
    /// <typeparam name="TSource">The object we listen to, this can be any class, even though sometimes only a class implementing INotifyPropertyChanged can be used.</typeparam>
    /// <typeparam name="TProperty">The property type of the property we listen to</typeparam>
    public class PropertyChangedTemplate<TSource, TProperty> : IListenerTemplate
    {
        /// <summary>
        /// Compared with each incoming event name and used to find the property by reflection, so
        /// it must be the property's exact, case-sensitive name.
        /// </summary>
        private readonly string _PropertyName;

        /// <summary>
        /// Only stored and exposed through Binder; nothing in this class calls it.
        /// </summary>
        private readonly Binder<TSource> _Binder;

        /// <summary>
        /// Creates a property changed template for getting notified when a property has changed
        /// </summary>
        /// <param name="propertyName">The expression that represents the property we want to listen to, for example x => x.PropertyName would return PropertyName</param>
        /// <param name="binder">An object that allows us to bind property changes to eachother, e.g. that property one has changed should fire property two having changed </param>
        public PropertyChangedTemplate(Expression<Func<TSource, TProperty>> propertyName, Binder<TSource> binder = null)
            : this(propertyName.GetPropertyName(), binder)
        {
        }

        /// <summary>
        /// Contains the actions for all subscribers
        /// </summary>
        private ObservableCollection<Action<PropertyChangedArgs>> _Actions = new ObservableCollection<Action<PropertyChangedArgs>>();

        /// <summary>
        /// Creates a property changed template for getting notified when a property has changed
        /// </summary>
        /// <param name="propertyName">The expression that represents the property we want to listen to, for example x => x.PropertyName would return PropertyName</param>
        /// <param name="binder">An object that allows us to bind property changes to eachother, e.g. that property one has changed should fire property two having changed </param>
        public PropertyChangedTemplate(string propertyName, Binder<TSource> binder = null)
        {
            // Neither argument is checked; a null binder is allowed and stays null in Binder.
            this._Binder = binder;
            this._PropertyName = propertyName;
        }

        /// <summary>
        /// The name of the property we want to subscribe to
        /// </summary>
        public string PropertyName
        {
            get
            {
                return _PropertyName;
            }
        }
        /// <summary>
        /// The binder object for binding property changes
        /// </summary>
        public Binder<TSource> Binder
        {
            get
            {
                return _Binder;
            }
        }

        /// <summary>
        /// Adds an action to be called the property changes
        /// </summary>
        /// <param name="action">The action called</param>
        /// <returns>This property changed template</returns>
        public PropertyChangedTemplate<TSource, TProperty> Do(Action<PropertyChangedArgs> action)
        {
            // Adding to the shared collection raises CollectionChanged, so every live subscription
            // of this template immediately calls all its actions, old and new, with the current
            // value. Returning this lets calls be chained.
            _Actions.Add(action);
            return this;
        }

        /// <summary>
        /// Creates a subscription that subscribes to the property changing
        /// </summary>
        /// <param name="source">The object to observe</param>
        /// <returns>A subscription that has yet to be subscribed with .Subscribe</returns>
        public PropertyChangedSubscription Listen(TSource source)
        {
            // Builds the subscription only; nothing is hooked and no action runs until
            // SubscribeCore runs.
            return new PropertyChangedSubscription(this, source);
        }

        ISubscription IListenerTemplate.Listen(object obj)
        {
            // A source of the wrong type throws InvalidCastException.
            return Listen((TSource)obj);
        }

        /// <summary>
        /// The arguments that are passed to the action
        /// </summary>
        public class PropertyChangedArgs
        {
            /// <summary>
            /// Values are fixed at construction; one instance is passed to every action in a single
            /// notification round.
            /// </summary>
            private readonly PropertyChangedSubscription _Subscription;

            private readonly TProperty _OldValue;

            private readonly TProperty _NewValue;

            /// <summary>
            /// Creates the property changed event argument
            /// </summary>
            /// <param name="subscription">The subscription that triggered the event</param>
            /// <param name="newValue">The new value of the property</param>
            /// <param name="oldValue">The old value of the property</param>
            public PropertyChangedArgs(PropertyChangedSubscription subscription, TProperty newValue, TProperty oldValue)
            {
                _Subscription = subscription;

                _OldValue = oldValue;
                _NewValue = newValue;
            }

            /// <summary>
            /// The subscription that triggered the event
            /// </summary>
            public PropertyChangedSubscription Subscription
            {
                get
                {
                    return _Subscription;
                }
            }

            /// <summary>
            /// The old value the proprety had compared to the new one
            /// </summary>
            public TProperty OldValue
            {
                get
                {
                    return _OldValue;
                }
            }

            /// <summary>
            /// The new value the property has compared to the old one
            /// </summary>
            public TProperty NewValue
            {
                get
                {
                    return _NewValue;
                }
            }
        }

        /// <summary>
        /// An instance of a template that has subscribed to the event changing of a property, and can trigger an action
        /// </summary>
        public class PropertyChangedSubscription : Subscription
        {
            /// <summary>
            /// Starts as default(TProperty), so the first notification at subscribe time reports
            /// that default as OldValue; only FireActions updates it.
            /// </summary>
            private TProperty _LastKnownValue;

            private readonly TSource _Source;

            private readonly PropertyChangedTemplate<TSource, TProperty> _Template;

            /// <summary>
            /// Creates a property changed subscription
            /// </summary>
            /// <param name="template">The template that created the subscriptions</param>
            /// <param name="source">The object to observe</param>
            public PropertyChangedSubscription(PropertyChangedTemplate<TSource, TProperty> template, TSource source)
            {
                this._Template = template;
                this._Source = source;
            }

            /// <summary>
            /// Allows to add sub subscriptions that can bind, that way, if this subscriptions property changes, the childs one will change as well
            /// </summary>
            /// <typeparam name="TNewSource">The type of the new source, must implement INotifyPropertyChanged</typeparam>
            /// <param name="source">The source to create the chid binder object for</param>
            /// <returns>A new binder for the new source</returns>
            public Binder<TNewSource> CreateChildBinder<TNewSource>(TNewSource source) where TNewSource : INotifyPropertyChanged
            {
                // The child binder's subscription to the source is registered as a child of this
                // subscription through AddChildSubscription before the binder is returned to the
                // caller.
                Binder<TNewSource> newBinder = new Binder<TNewSource>();
                AddChildSubscription(newBinder.Listen(source));

                return newBinder;
            }

            /// <summary>
            /// <see cref="LanviVex.Utils.Subscription.SubscribeCore" />
            /// </summary>
            protected override void SubscribeCore()
            {
                // Sources without INotifyPropertyChanged get no change hook, so for them the
                // actions run only at subscribe time and when new actions are added.
                if (this.Source is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)Source).PropertyChanged += _Source_PropertyChanged;
                }
                // Listening to the template's shared action list lets actions added after
                // subscribing run at once for this source.
                Template._Actions.CollectionChanged += _Actions_CollectionChanged;

                // Runs every action immediately with the current value, and default(TProperty) as
                // the old value, then records the current value. Example: an int property holding
                // 5 gives NewValue 5 and OldValue 0.
                FireActions();
            }

            private void _Actions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Only additions trigger a run; removals and resets run no actions. Every action
                // is called, including ones that already ran, with the current value as new and
                // the last recorded value as old, and _LastKnownValue is not updated here.
                // Example: recorded 7, property now 9, adding an action runs all actions with (9,
                // 7), and the next change still reports 7 as old.
                if (e.NewItems != null)
                {
                    var args = CreateArgs(GetPropertyValue(), _LastKnownValue);

                    foreach (var item in Template._Actions)
                    {
                        item(args);
                    }
                }
            }

            private void _Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // The name is matched exactly with ordinal comparison, so an event raised with a
                // null or empty name, or with another name, runs nothing.
                if (e.PropertyName == _Template.PropertyName)
                {
                    FireActions();
                }
            }

            private void FireActions()
            {
                // The value is read fresh by reflection, not taken from the event, and recorded
                // before the actions run, so an action that triggers another change sees this new
                // value as the old one.
                var args = CreateArgs(GetPropertyValue(), _LastKnownValue);
                _LastKnownValue = args.NewValue;

                foreach (var item in _Template._Actions)
                {
                    item(args);
                }
            }

            /// <summary>
            /// Allows to override the creation of the property changed artument
            /// </summary>
            /// <param name="newValue">The new value of the property</param>
            /// <param name="oldValue">The old value of the property</param>
            /// <returns>The new subscription instance</returns>
            protected virtual PropertyChangedArgs CreateArgs(TProperty newValue, TProperty oldValue)
            {
                // Whatever is returned here is what FireActions and the collection handler pass to
                // every action, so an override hands actions a more specific argument type.
                return new PropertyChangedArgs(this, newValue, oldValue);
            }

            private TProperty GetPropertyValue()
            {
                // Looks up the property by name on the runtime type of the source on every call,
                // searching public instance and static properties. A null source throws
                // NullReferenceException, and a name with no match makes First throw
                // InvalidOperationException.
                PropertyInfo info = _Source.GetType().GetProperties().First(p => p.Name == _Template.PropertyName);

                // A value of another type throws InvalidCastException.
                return (TProperty)info.GetValue(_Source, null);
            }

            /// <summary>
            /// The object we observe for property changes
            /// </summary>
            public TSource Source
            {
                get
                {
                    return _Source;
                }
            }

            /// <summary>
            /// The subscribing template
            /// </summary>
            public PropertyChangedTemplate<TSource, TProperty> Template
            {
                get
                {
                    return _Template;
                }
            }

            /// <summary>
            /// <see cref="LanviVex.Utils.Subscription.DisposeCore" />
            /// </summary>
            protected override void DisposeCore()
            {

                // Removes exactly the two handlers SubscribeCore added; _LastKnownValue is kept,
                // and the actions stay in the template because the template and its other
                // subscriptions share them.
                if (this.Source is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)Source).PropertyChanged -= _Source_PropertyChanged;
                }
                Template._Actions.CollectionChanged -= _Actions_CollectionChanged;
            }
        }

    }

    /// <summary>
    /// A template that can be used to create listeners/subscribers that listen for a single property changing between a source and target
    /// </summary>
    /// <typeparam name="TSource">The source object, we listen to, this can be any class, even though sometimes only a class implementing INotifyPropertyChanged can be used.</typeparam>
    /// <typeparam name="TTarget">The target object, we listen to, this can be any class, even though sometimes only a class implementing INotifyPropertyChanged can be used.</typeparam>
    /// <typeparam name="TProperty">The property type of the property we listen to</typeparam>
    public class PropertyChangedTemplate<TSource, TTarget, TProperty> : PropertyChangedTemplate<TSource, TProperty>, ISynchronizerTemplate
    {
        /// <summary>
        /// Creates a property changed template for getting notified when a property has changed
        /// </summary>
        /// <param name="propertyName">The name of the property to listen to, for example x => x.PropertyName would result in PropertyName</param>
        /// <param name="binder">An object that allows us to bind property changes to eachother, e.g. that property one has changed should fire property two having changed </param>
        public PropertyChangedTemplate(string propertyName, Binder<TSource, TTarget> binder = null)
            : base(propertyName, binder)
        {
        }

        /// <summary>
        /// Adds an action to be called the property changes
        /// </summary>
        /// <param name="action">The action called</param>
        /// <returns>This property changed template</returns>
        public new PropertyChangedTemplate<TSource, TTarget, TProperty> Do(Action<PropertyChangedArgs> action)
        {
            // The wrapper casts each base argument to the derived type. The cast holds for
            // subscriptions made by the two-argument Listen, whose CreateArgs returns derived
            // arguments; a subscription from the inherited one-argument Listen passes base
            // arguments and the cast throws InvalidCastException.
            base.Do(args => action((PropertyChangedArgs)args));

            return this;
        }

        /// <summary>
        /// The binder object for binding property changes
        /// </summary>
        public new Binder<TSource, TTarget> Binder
        {
            get
            {
                // The constructor only accepts Binder<TSource, TTarget>, so the stored binder is
                // either null, which passes the cast, or of that type.
                return (Binder<TSource, TTarget>)base.Binder;
            }
        }

        /// <summary>
        /// Creates a subscription that subscribes to the property changing
        /// </summary>
        /// <param name="source">The observable object</param>
        /// <param name="target">The target object</param>
        /// <returns>A subscription that has yet to be subscribed with .Subscribe</returns>
        public PropertyChangedSubscription Listen(TSource source, TTarget target)
        {
            // The target is stored on the subscription but not observed; only the source's
            // property changes run the actions.
            return new PropertyChangedSubscription(this, source, target);
        }

        /// <summary>
        /// Creates a subscription that subscribes to the property changing
        /// </summary>
        /// <param name="source">The observable object</param>
        /// <param name="target">The target object</param>
        /// <returns>A subscription that has yet to be subscribed with .Subscribe</returns>
        public ISubscription Listen(object source, object target)
        {
            // Casts both objects; either of the wrong type throws InvalidCastException, and a null
            // for a value type throws NullReferenceException.
            return Listen((TSource)source, (TTarget)target);
        }

        /// <summary>
        /// An instance of a template that has subscribed to the event changing of a property, and can trigger an action
        /// </summary>
        public new class PropertyChangedSubscription : PropertyChangedTemplate<TSource, TProperty>.PropertyChangedSubscription
        {
            private readonly TTarget _Target;

            /// <summary>
            /// Creates a property changed subscription
            /// </summary>
            /// <param name="template">The template that created the subscriptions</param>
            /// <param name="source">The observable object</param>
            /// <param name="target">The target object</param>
            public PropertyChangedSubscription(PropertyChangedTemplate<TSource, TTarget, TProperty> template, TSource source, TTarget target)
                : base(template, source)
            {
                this._Target = target;
            }

            /// <summary>
            /// The 2nd/Target/Child object this subscription subscribes to
            /// </summary>
            public TTarget Target
            {
                get
                {
                    return this._Target;
                }
            }

            /// <summary>
            /// <see cref="LanviVex.Utils.PropertyChangedTemplate`2.PropertyChangedSubscription.CreateChildBinder" />
            /// </summary>
            public new Binder<TNewSource, TNewTarget> CreateChildBinder<TNewSource, TNewTarget>(TNewSource source, TNewTarget target)
            {
                // Unlike the base version, which it hides, this places no INotifyPropertyChanged
                // constraint on the new source; the pair binder's subscription is registered as a
                // child in the same way.
                Binder<TNewSource, TNewTarget> newBinder = new Binder<TNewSource, TNewTarget>();
                AddChildSubscription(newBinder.Listen(source, target));

                return newBinder;
            }

            /// <summary>
            /// <see cref="LanviVex.Utils.PropertyChangedTemplate`2.PropertyChangedSubscription.CreateArgs" />
            /// </summary>
            protected override PropertyChangedTemplate<TSource, TProperty>.PropertyChangedArgs CreateArgs(TProperty newValue, TProperty oldValue)
            {
                // Returning derived arguments here is what lets the template's wrapped actions
                // cast them; the base FireActions and collection handler both call this virtual
                // method.
                return new PropertyChangedArgs(this, newValue, oldValue);
            }
        }

        /// <summary>
        /// The arguments that are passed to the action
        /// </summary>
        public new class PropertyChangedArgs : PropertyChangedTemplate<TSource, TProperty>.PropertyChangedArgs
        {
            /// <summary>
            /// Creates the property changed event argument
            /// </summary>
            /// <param name="subscription">The subscription that triggered the event</param>
            /// <param name="newValue">The new value of the property</param>
            /// <param name="oldValue">The old value of the property</param>
            public PropertyChangedArgs(PropertyChangedSubscription subscription, TProperty newValue, TProperty oldValue)
                : base(subscription, newValue, oldValue)
            {
            }

            /// <summary>
            /// <see cref="LanviVex.Utils.PropertyChangedTemplate`2.PropertyChangedArgs.Subscription" />
            /// </summary>
            public new PropertyChangedSubscription Subscription
            {
                get
                {
                    // The only constructor takes the derived subscription, so this cast always
                    // succeeds.
                    return (PropertyChangedSubscription)base.Subscription;
                }
            }
        }

    }
}
