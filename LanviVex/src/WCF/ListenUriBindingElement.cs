/*
 * Binding element that puts a fixed listen base address into the binding context before passing
 * the build request on to the next element, so lower elements see that address. With no address
 * set, the context is left untouched. Clone carries the address over, and property queries go
 * straight to the inner elements.
 */
using System.ServiceModel.Channels;
using System;

namespace LanviVex.WCF
{
    public class ListenUriBindingElement : BindingElement
    {
        public ListenUriBindingElement()
            : base()
        {}
        public ListenUriBindingElement(Uri listenUriBaseAddress)
            : base()
        {
            this.listenUriBaseAddress = listenUriBaseAddress;
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            if (listenUriBaseAddress != null)
            {
                context.ListenUriBaseAddress = listenUriBaseAddress;
            }
            return base.BuildChannelListener<TChannel>(context);
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (listenUriBaseAddress != null)
            {
                context.ListenUriBaseAddress = listenUriBaseAddress;
            }
            return base.BuildChannelFactory<TChannel>(context);
        }

        /// <summary>
        /// A clone without the address would build with none, so the address is copied.
        /// </summary>
        public override BindingElement Clone()
        {
            return new ListenUriBindingElement(listenUriBaseAddress);
        }

        public override T GetProperty<T>(BindingContext context)
        {
            return context.GetInnerProperty<T>();
        }

        private Uri listenUriBaseAddress;
        public Uri ListenUriBaseAddress
        {
            get { return listenUriBaseAddress; }
            set { listenUriBaseAddress = value; }
        }
    }
}
