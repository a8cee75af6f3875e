/*
 * Abstract wrapper around a WCF RequestContext. It forwards the request message, the reply, close
 * and abort operations, and the asynchronous reply pair to the wrapped context, so a subclass
 * overrides only the members it needs to change. ToString, Equals and GetHashCode are forwarded
 * too, so the proxy reports the inner context's text and hash code.
 */
using System;
using System.ServiceModel.Channels;

namespace LanviVex.WCF
{
    public abstract class ProxyRequestContext : RequestContext
    {
        readonly RequestContext _InnerRequestContext;


        public ProxyRequestContext(RequestContext inner)
        {
            // Stored once and never replaced, so every forwarded member reaches the same context.
            this._InnerRequestContext = inner;
        }

        public override Message RequestMessage
        {
            get { return this._InnerRequestContext.RequestMessage; }
        }

        public override void Abort()
        {
            this._InnerRequestContext.Abort();
        }

        public override void Close()
        {
            this._InnerRequestContext.Close();
        }

        public override void Close(TimeSpan timeout)
        {
            this._InnerRequestContext.Close(timeout);
        }

        public override void Reply(Message message)
        {
            this._InnerRequestContext.Reply(message);
        }

        public override void Reply(Message message, TimeSpan timeout)
        {
            this._InnerRequestContext.Reply(message, timeout);
        }

        /// <summary>
        /// The inner IAsyncResult is returned unchanged and must be passed back to EndReply.
        /// </summary>
        public override IAsyncResult BeginReply(Message message, AsyncCallback callback, object state)
        {
            return this._InnerRequestContext.BeginReply(message, callback, state);
        }

        public override IAsyncResult BeginReply(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this._InnerRequestContext.BeginReply(message, timeout, callback, state);
        }

        public override void EndReply(IAsyncResult result)
        {
            this._InnerRequestContext.EndReply(result);
        }

        public override string ToString()
        {
            return this._InnerRequestContext.ToString();
        }

        public override bool Equals(object obj)
        {
            return this._InnerRequestContext.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this._InnerRequestContext.GetHashCode();
        }
    }
}
