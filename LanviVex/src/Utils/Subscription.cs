/*
 * Tree of subscriptions, each of which can be subscribed once and disposed of once. A child added
 * through AddChildSubscription gets this node's extension repository as its parent scope. It
 * subscribes immediately if the parent has already subscribed, or otherwise when Subscribe runs
 * after SubscribeCore. Dispose first disposes of every child, then marks this node disposed and
 * calls DisposeCore.
 */
using System;
using System.Collections.Generic;

namespace LanviVex.Utils
{
    public class Subscription : ISubscription, IDisposable
    {
        bool _IsDisposed = false;
        bool _HasSubscribed = false;
        ScopedExtensionRepository _Repository = new ScopedExtensionRepository(null);
        List<ISubscription> _ChildrenSubscriptions = new List<ISubscription>();

        public Subscription()
        {
        }

        public ScopedExtensionRepository ExtensionRepository
        {
            get { return _Repository; }
        }

        protected void AddChildSubscription(ISubscription subscription)
        {
            subscription.ExtensionRepository.ParentScope = this.ExtensionRepository;
            _ChildrenSubscriptions.Add(subscription);
            if (this.HasSubscribed)
                subscription.Subscribe();
        }

        protected void RemoveChildSubscription(ISubscription subscription)
        {
            // The child is disposed of even if it was not in the list.
            _ChildrenSubscriptions.Remove(subscription);
            subscription.Dispose();
        }

        public bool IsDisposed
        {
            get { return _IsDisposed; }
        }

        public void Dispose()
        {
            // A second Dispose call throws rather than being ignored.
            if (_IsDisposed)
                throw new InvalidOperationException("Subscription already disposed");

            foreach (ISubscription subscription in _ChildrenSubscriptions)
            {
                subscription.Dispose();
            }

            _IsDisposed = true;
            this.DisposeCore();
        }

        protected virtual void DisposeCore()
        {
        }

        public void Subscribe()
        {
            if (_HasSubscribed)
                throw new InvalidOperationException("Already subscribed");

            // The flag is set before SubscribeCore, so children added inside SubscribeCore
            // subscribe immediately in AddChildSubscription. The loop below then skips them
            // through the HasSubscribed check.
            _HasSubscribed = true;

            this.SubscribeCore();
            foreach (ISubscription subscription in _ChildrenSubscriptions)
            {
                if (!subscription.HasSubscribed)
                    subscription.Subscribe();
            }
        }

        protected virtual void SubscribeCore()
        {
        }

        public bool HasSubscribed
        {
            get { return this._HasSubscribed; }
        }
    }
}
