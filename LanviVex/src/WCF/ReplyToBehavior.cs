/*
 * Endpoint behavior that adds a message inspector to the dispatcher on the service side only; the
 * client, binding-parameter and validation hooks do nothing.
 */
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace LanviVex.WCF
{
    public class ReplyToBehavior : IEndpointBehavior
    {
        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new ReplyToInspector());
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion

        /// <summary>
        /// For each incoming request, points the reply's To header at the request's ReplyTo address
        /// when one is present, and sets RelatesTo to the request's MessageId so the caller can
        /// match the reply. It returns null because BeforeSendReply needs no correlation state.
        /// </summary>
        public class ReplyToInspector : IDispatchMessageInspector
        {
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                var replyTo = request.Headers.ReplyTo;
                if (replyTo != null)
                {
                    OperationContext.Current.OutgoingMessageHeaders.To = replyTo.Uri;
                }
                OperationContext.Current.OutgoingMessageHeaders.RelatesTo = request.Headers.MessageId;
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
            }
        }
    }
}
