/*
 * Channel factory wrapper that makes every output channel it creates add reply addressing.
 * ProxyChannelFactory forwards state, lifetime events, open, close, property lookup and channel
 * creation to a wrapped IChannelFactory. ReplyToChannelFactory overrides both CreateChannel
 * overloads to wrap the inner factory's channel in a ReplyToChannel that carries the factory's
 * reply address.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace LanviVex.WCF
{
    /// <summary>
    /// Every member is virtual and forwards to the inner factory, so a subclass overrides only what
    /// it changes.
    /// </summary>
    public abstract class ProxyChannelFactory<TChannel> : IChannelFactory<TChannel>
         where TChannel : IChannel
    {
        /// <summary>
        /// Set once in the constructor and used by every forwarded member.
        /// </summary>
        readonly IChannelFactory<TChannel> _InnerChannelFactory;

        public ProxyChannelFactory(IChannelFactory<TChannel> inner)
        {
            this._InnerChannelFactory = inner;
        }

        public virtual CommunicationState State
        {
            get { return _InnerChannelFactory.State; }
        }

        /// <summary>
        /// Event handlers are attached to the inner factory itself; the proxy keeps no handler
        /// list.
        /// </summary>
        public virtual event EventHandler Closed
        {
            add { this._InnerChannelFactory.Closed += value; }
            remove { this._InnerChannelFactory.Closed -= value; }
        }

        public virtual event EventHandler Closing
        {
            add { this._InnerChannelFactory.Closing += value; }
            remove { this._InnerChannelFactory.Closing -= value; }
        }

        public virtual event EventHandler Faulted
        {
            add { this._InnerChannelFactory.Faulted += value; }
            remove { this._InnerChannelFactory.Faulted -= value; }
        }

        public virtual event EventHandler Opened
        {
            add { this._InnerChannelFactory.Opened += value; }
            remove { this._InnerChannelFactory.Opened -= value; }
        }

        public virtual event EventHandler Opening
        {
            add { this._InnerChannelFactory.Opening += value; }
            remove { this._InnerChannelFactory.Opening -= value; }
        }


        /// <summary>
        /// By default the inner channel is returned unwrapped; ReplyToChannelFactory overrides this
        /// to wrap it.
        /// </summary>
        public virtual TChannel CreateChannel(EndpointAddress to)
        {
            return _InnerChannelFactory.CreateChannel(to);
        }

        public virtual TChannel CreateChannel(EndpointAddress to, Uri via)
        {
            return _InnerChannelFactory.CreateChannel(to, via);
        }

        /// <summary>
        /// Property lookups are answered only by the inner factory.
        /// </summary>
        public virtual T GetProperty<T>() where T : class
        {
            return _InnerChannelFactory.GetProperty<T>();
        }

        public virtual void Abort()
        {
            this._InnerChannelFactory.Abort();
        }

        public virtual void Close()
        {
            this._InnerChannelFactory.Close();
        }

        public virtual void Close(TimeSpan timeout)
        {
            this._InnerChannelFactory.Close(timeout);
        }

        public virtual IAsyncResult BeginClose(AsyncCallback callback, object state)
        {
            return this._InnerChannelFactory.BeginClose(callback, state);
        }

        public virtual IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this._InnerChannelFactory.BeginClose(timeout, callback, state);
        }

        public virtual void EndClose(IAsyncResult result)
        {
            this._InnerChannelFactory.EndClose(result);
        }

        /// <summary>
        /// Opening the proxy opens the inner factory, and State then follows the inner factory's
        /// transitions.
        /// </summary>
        public virtual void Open()
        {
            this._InnerChannelFactory.Open();
        }

        public virtual void Open(TimeSpan timeout)
        {
            this._InnerChannelFactory.Open(timeout);
        }

        public virtual IAsyncResult BeginOpen(AsyncCallback callback, object state)
        {
            return this._InnerChannelFactory.BeginOpen(callback, state);
        }

        public virtual IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this._InnerChannelFactory.BeginOpen(timeout, callback, state);
        }
        public virtual void EndOpen(IAsyncResult result)
        {
            this._InnerChannelFactory.EndOpen(result);
        }
    }

    public class ReplyToChannelFactory : ProxyChannelFactory<IOutputChannel>
    {
        /// <summary>
        /// Shared by every channel this factory creates, since each ReplyToChannel receives the
        /// same Uri.
        /// </summary>
        readonly Uri _ReplyAddress;
        public ReplyToChannelFactory(Uri replyAddress, IChannelFactory<IOutputChannel> inner)
            : base(inner)
        {
            this._ReplyAddress = replyAddress;
        }

        public override IOutputChannel CreateChannel(EndpointAddress to)
        {
            // The inner factory creates the channel first, so any failure there surfaces before
            // wrapping. The caller receives the wrapper, not the inner channel.
            return new ReplyToChannel(this._ReplyAddress, base.CreateChannel(to));
        }

        public override IOutputChannel CreateChannel(EndpointAddress to, Uri via)
        {
            // The via overload wraps the channel the same way: it sends through via but still adds
            // the fixed reply address.
            return new ReplyToChannel(this._ReplyAddress, base.CreateChannel(to, via));
        }
    }
}
