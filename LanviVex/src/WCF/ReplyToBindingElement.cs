/*
 * Binding element that supports only output-channel factories. It wraps the factory built by the
 * rest of the stack in a ReplyToChannelFactory together with the context's listen base address;
 * listeners pass through unchanged.
 */
using System.ServiceModel.Channels;
using System;

namespace LanviVex.WCF
{
    public class ReplyToBindingElement : BindingElement
    {
        public override BindingElement Clone()
        {
            return new ReplyToBindingElement();
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (!CanBuildChannelFactory<TChannel>(context))
            {
                throw new ArgumentException("Impossible to build ReplyToBindingElement");
            }

            // The listen base address comes from the context, which a ListenUriBindingElement
            // placed ahead of this element in the binding can set.
            return (IChannelFactory<TChannel>)
                (new ReplyToChannelFactory(
                context.ListenUriBaseAddress, 
                    (IChannelFactory<IOutputChannel>)base.BuildChannelFactory<TChannel>(context)));
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            return base.BuildChannelListener<TChannel>(context);
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return typeof(TChannel) == typeof(IOutputChannel);
        }

        public override T GetProperty<T>(BindingContext context)
        {
            return context.GetInnerProperty<T>();
        }
    }
}
