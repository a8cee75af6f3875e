/*
 * Tests WCF parts that fill in WS-Addressing headers. The first test drives a reply-to channel
 * over an inner channel that records what it is given. It checks the MessageID, From and ReplyTo
 * headers stamped on outgoing messages, and that a ReplyTo already present is left as it is. The
 * second test hosts a catch-all service over HTTP with a reply-to behavior. It checks that each
 * reply is addressed to the request's ReplyTo and relates to its MessageID.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using LanviVex.WCF;
using Xunit;

namespace LanviVex.Tests
{
    [ServiceContract]
    public interface IAnyMessage
    {
        /// <summary>
        /// The wildcard Action and ReplyAction let this single operation accept a message with any
        /// action.
        /// </summary>
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    public class AnyMessageService : IAnyMessage
    {
        public Message Process(Message request)
        {
            // The reply reuses the request's message version, so it matches the version the client
            // sent.
            return Message.CreateMessage(request.Version, "urn:reply", "done");
        }
    }

    public class WcfTests
    {
        /// <summary>
        /// Mono's HTTP transport makes request channels only, so the factory that the binding builds
        /// is checked here, and its channel is driven over an inner channel that keeps what is sent
        /// </summary>
        [Fact]
        public void ReplyToChannelAddsMessageIdFromAndReplyTo()
        {
            var reply = new Uri("http://127.0.0.1:9/reply");
            var binding = new CustomBinding(new ListenUriBindingElement(reply), new ReplyToBindingElement(), new OneWayBindingElement(),
                new TextMessageEncodingBindingElement(), new HttpTransportBindingElement());
            // Only the factory type is checked here; the channel's behaviour is tested directly
            // below.
            Assert.IsType<ReplyToChannelFactory>(binding.BuildChannelFactory<IOutputChannel>());

            var inner = new KeepingOutputChannel();
            var channel = new ReplyToChannel(reply, inner);
            channel.Send(Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:send", "hello"));
            Assert.NotNull(inner.Sent.Headers.MessageId);
            Assert.Equal(reply, inner.Sent.Headers.From.Uri);
            Assert.Equal(reply, inner.Sent.Headers.ReplyTo.Uri);

            var kept = new Uri("http://127.0.0.1:9/other");
            var sent = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:send", "hello");
            // A ReplyTo set before sending must survive, unlike the defaults filled in above.
            sent.Headers.ReplyTo = new EndpointAddress(kept);
            channel.Send(sent, TimeSpan.FromSeconds(1));
            Assert.Equal(kept, inner.Sent.Headers.ReplyTo.Uri);

            // With a null callback, this checks that the asynchronous path also stamps the default
            // ReplyTo.
            channel.BeginSend(Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:send", "hello"), null, null);
            Assert.Equal(reply, inner.Sent.Headers.ReplyTo.Uri);
        }

        class KeepingOutputChannel : ProxyOutputChannel
        {
            /// <summary>
            /// Holds the last message passed to any send overload; each send overwrites it.
            /// </summary>
            public Message Sent;

            /// <summary>
            /// No real inner channel is passed, so every send overload the test uses is overridden
            /// to record the message.
            /// </summary>
            public KeepingOutputChannel()
                : base(null)
            {
            }

            public override void Send(Message message)
            {
                Sent = message;
            }

            public override void Send(Message message, TimeSpan timeout)
            {
                Sent = message;
            }

            public override IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
            {
                Sent = message;
                // Returning null lets the test read Sent straight after BeginSend without waiting.
                return null;
            }
        }

        [Fact]
        public void ReplyToBehaviorAddressesTheReplyToTheRequestsReplyTo()
        {
            var address = new Uri("http://127.0.0.1:" + ProxyRecorderTests.FreePort() + "/service");
            var binding = new CustomBinding(new TextMessageEncodingBindingElement(), new HttpTransportBindingElement());
            var host = new ServiceHost(typeof(AnyMessageService));
            // The behavior is attached only to this endpoint.
            host.AddServiceEndpoint(typeof(IAnyMessage), binding, address).Behaviors.Add(new ReplyToBehavior());
            host.Open();
            try
            {
                // The client channel is plain request-reply with no reply-to element, so any
                // addressing headers come from the request itself.
                var factory = binding.BuildChannelFactory<IRequestChannel>();
                factory.Open();
                var channel = factory.CreateChannel(new EndpointAddress(address));
                channel.Open();
                var request = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:request", "hello");
                // The reply still comes back on the HTTP response; only its To header carries this
                // address.
                var replyTo = new Uri("http://127.0.0.1:9/replies");
                var id = new UniqueId();
                request.Headers.ReplyTo = new EndpointAddress(replyTo);
                request.Headers.MessageId = id;
                var response = channel.Request(request);
                Assert.Equal(replyTo, response.Headers.To);
                Assert.Equal(id, response.Headers.RelatesTo);

                // Without a ReplyTo header, the reply is still expected to relate to the request's
                // MessageID.
                var withoutReplyTo = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:request", "hello");
                withoutReplyTo.Headers.MessageId = id;
                Assert.Equal(id, channel.Request(withoutReplyTo).Headers.RelatesTo);
                factory.Close();
            }
            finally
            {
                // The finally block closes the host even when an assertion fails.
                host.Close();
            }
        }
    }
}
