/*
 * Binds a source, and optionally a target, to every listener template of a binder, keeping one
 * child subscription per template. On subscribe it hooks the binder's template collection and
 * listens with each current template. Templates added or removed later create or dispose of their
 * own child subscriptions. The two-argument form sends synchronizer templates to a
 * source-and-target listen and uses source-only listening for all other templates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LanviVex.Utils
{
    public class Bind<TSource> : Subscription
    {
        private Binder<TSource> _Binder;
        private TSource _Source;
        /// <summary>
        /// Maps each template to the child subscription it produced, so that removing the template
        /// can find and dispose of the right subscription.
        /// </summary>
        private Dictionary<IListenerTemplate, ISubscription> _TemplateSubscriptions = new Dictionary<IListenerTemplate, ISubscription>();

        public Bind(Binder<TSource> binder, TSource source)
        {
            _Source = source;
            _Binder = binder;
        }

        protected override void SubscribeCore()
        {
            // Hooked only on subscribe; DisposeCore unhooks it.
            _Binder.ListenerTemplates.CollectionChanged += Bind_CollectionChanged;
            foreach (IListenerTemplate listener in _Binder.ListenerTemplates)
            {
                AddTemplate(listener);
            }
        }

        private void Bind_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IListenerTemplate actor in e.NewItems)
                {
                    AddTemplate(actor);
                }
            }

            // A Replace notification lists both new and old items, so it listens with each new
            // template and disposes of each old template's subscription.
            if (e.OldItems != null)
            {
                foreach (IListenerTemplate actor in e.OldItems)
                {
                    RemoveTemplate(actor);
                }
            }

            // Reset is not handled and throws NotSupportedException.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                throw new NotSupportedException(e.Action.ToString());
        }

        void RemoveTemplate(IListenerTemplate template)
        {
            // The indexer throws KeyNotFoundException if the template was never added.
            ISubscription subs = _TemplateSubscriptions[template];
            _TemplateSubscriptions.Remove(template);
            RemoveChildSubscription(subs);
        }

        void AddTemplate(IListenerTemplate template)
        {
            ISubscription subscription = Listen(template);
            _TemplateSubscriptions[template] = subscription;
            // If this bind has already subscribed, the child subscribes immediately; otherwise it
            // waits for Subscribe.
            this.AddChildSubscription(subscription);
        }

        protected virtual ISubscription Listen(IListenerTemplate template)
        {
            return template.Listen(_Source);
        }

        public Binder<TSource> Binder
        {
            get { return _Binder; }
        }

        public TSource Source
        {
            get { return _Source; }
        }

        protected override void DisposeCore()
        {
            _Binder.ListenerTemplates.CollectionChanged -= Bind_CollectionChanged;
        }
    }

    public class Bind<TSource, TTarget> : Bind<TSource>
    {
        private TTarget _Target;

        public Bind(Binder<TSource, TTarget> binder, TSource source, TTarget target)
            : base(binder, source)
        {
            _Target = target;
        }

        /// <summary>
        /// Hides the base Binder with the two-argument type. The cast holds because this
        /// constructor only accepts that type.
        /// </summary>
        new public Binder<TSource, TTarget> Binder
        {
            get { return (Binder<TSource, TTarget>)base.Binder; }
        }

        protected override ISubscription Listen(IListenerTemplate template)
        {
            ISynchronizerTemplate syncTemplate = template as ISynchronizerTemplate;
            if (syncTemplate == null)
            {
                return base.Listen(template);
            }
            else
                return syncTemplate.Listen(Source, Target);
        }

        public TTarget Target
        {
            get { return _Target; }
        }
    }
}
