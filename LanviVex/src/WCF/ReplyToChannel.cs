/*
 * Output channel wrapper that adds reply addressing to outgoing messages. ProxyOutputChannel
 * forwards every IOutputChannel member to a wrapped channel: the lifetime events and the open,
 * close and send operations. ReplyToChannel overrides the four send entry points to call
 * ApplyReplyTo before forwarding. ApplyReplyTo fills in a message ID and sets From and ReplyTo to
 * one fixed reply address, but only for headers the message does not already carry, so values set
 * by the caller are kept.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Xml;

namespace LanviVex.WCF
{
    /// <summary>
    /// Every member is virtual, so a subclass can intercept any single operation while the others
    /// pass straight through.
    /// </summary>
    public abstract class ProxyOutputChannel : IOutputChannel
    {
        readonly IOutputChannel _InnerOutputChannel;

        public ProxyOutputChannel(IOutputChannel inner)
        {
            this._InnerOutputChannel = inner;
        }

        /// <summary>
        /// The remote address and via come from the inner channel, so the proxy targets the same
        /// endpoint.
        /// </summary>
        public virtual EndpointAddress RemoteAddress
        {
            get { return _InnerOutputChannel.RemoteAddress; }
        }

        public virtual Uri Via
        {
            get { return this._InnerOutputChannel.Via; }
        }

        public virtual CommunicationState State
        {
            get { return this._InnerOutputChannel.State; }
        }

        /// <summary>
        /// Handlers are attached to the inner channel itself, so they fire on its state changes and
        /// the proxy keeps no handler list of its own.
        /// </summary>
        public virtual event EventHandler Closed
        {
            add { this._InnerOutputChannel.Closed += value; }
            remove { this._InnerOutputChannel.Closed -= value; }
        }

        public virtual event EventHandler Closing
        {
            add { this._InnerOutputChannel.Closing += value; }
            remove { this._InnerOutputChannel.Closing -= value; }
        }

        public virtual event EventHandler Faulted
        {
            add { this._InnerOutputChannel.Faulted += value; }
            remove { this._InnerOutputChannel.Faulted -= value; }
        }

        public virtual event EventHandler Opened
        {
            add { this._InnerOutputChannel.Opened += value; }
            remove { this._InnerOutputChannel.Opened -= value; }
        }

        public virtual event EventHandler Opening
        {
            add { this._InnerOutputChannel.Opening += value; }
            remove { this._InnerOutputChannel.Opening -= value; }
        }


        public virtual void Send(Message message)
        {
            this._InnerOutputChannel.Send(message);
        }

        public virtual void Send(Message message, TimeSpan timeout)
        {
            this._InnerOutputChannel.Send(message, timeout);
        }

        /// <summary>
        /// Returns the inner channel's IAsyncResult, which must later be passed to EndSend.
        /// </summary>
        public virtual IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
        {
            return this._InnerOutputChannel.BeginSend(message, callback, state);
        }

        public virtual IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this._InnerOutputChannel.BeginSend(message, timeout, callback, state);
        }

        public virtual void EndSend(IAsyncResult result)
        {
            this._InnerOutputChannel.EndSend(result);
        }

        /// <summary>
        /// Property queries go straight to the inner channel, so the proxy adds no properties of
        /// its own.
        /// </summary>
        public virtual T GetProperty<T>() where T : class
        {
            return this._InnerOutputChannel.GetProperty<T>();
        }

        public virtual void Abort()
        {
            this._InnerOutputChannel.Abort();
        }

        public virtual void Close()
        {
            this._InnerOutputChannel.Close();
        }

        public virtual void Close(TimeSpan timeout)
        {
            this._InnerOutputChannel.Close(timeout);
        }

        public virtual IAsyncResult BeginClose(AsyncCallback callback, object state)
        {
            return this._InnerOutputChannel.BeginClose(callback, state);
        }

        public virtual IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this._InnerOutputChannel.BeginClose(timeout, callback, state);
        }

        public virtual void EndClose(IAsyncResult result)
        {
            this._InnerOutputChannel.EndClose(result);
        }

        public virtual void Open()
        {
            this._InnerOutputChannel.Open();
        }

        public virtual void Open(TimeSpan timeout)
        {
            this._InnerOutputChannel.Open(timeout);
        }

        public virtual IAsyncResult BeginOpen(AsyncCallback callback, object state)
        {
            return this._InnerOutputChannel.BeginOpen(callback, state);
        }

        public virtual IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this._InnerOutputChannel.BeginOpen(timeout, callback, state);
        }
        public virtual void EndOpen(IAsyncResult result)
        {
            this._InnerOutputChannel.EndOpen(result);
        }
    }

    public class ReplyToChannel : ProxyOutputChannel
    {
        /// <summary>
        /// One reply address per channel, fixed at construction and used for both From and ReplyTo.
        /// </summary>
        readonly Uri _ReplyAddress;
        public ReplyToChannel(Uri replyAddress, IOutputChannel inner)
            : base(inner)
        {
            this._ReplyAddress = replyAddress;
        }

        public override void Send(Message message)
        {
            // The headers are applied before forwarding, so the inner channel sends the stamped
            // message.
            ApplyReplyTo(message);

            base.Send(message);
        }

        public override void Send(Message message, TimeSpan timeout)
        {
            ApplyReplyTo(message);

            base.Send(message, timeout);
        }

        /// <summary>
        /// Stamping happens synchronously before the asynchronous send starts. EndSend is inherited
        /// unchanged.
        /// </summary>
        public override IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
        {
            ApplyReplyTo(message);

            return base.BeginSend(message, callback, state);
        }

        public override IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            ApplyReplyTo(message);

            return base.BeginSend(message, timeout, callback, state);
        }


        private void ApplyReplyTo(Message message)
        {
            // A new UniqueId is assigned only when the message has none, so an ID chosen by the
            // caller is kept.
            if (message.Headers.MessageId == null)
                message.Headers.MessageId = new UniqueId();

            // From and ReplyTo are checked separately, so a message that already names a sender
            // still receives a ReplyTo, and the reverse also holds.
            if (message.Headers.From == null)
                message.Headers.From = new EndpointAddress(_ReplyAddress);

            if (message.Headers.ReplyTo == null)
                message.Headers.ReplyTo = new EndpointAddress(_ReplyAddress);
        }
    }
}
