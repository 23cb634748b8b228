/*
 * Builds client-side output or request channels for the binding and holds the resources those
 * channels share. The constructor checks the channel shape, sizes a buffer pool from the binding
 * element and picks the message encoder. That encoder is either the single encoding element found
 * in the binding context or a shared SOAP 1.1 text default. Each channel it creates receives the
 * factory itself and reads the buffer manager, encoder factory, connection mode and concurrency
 * limit through its properties. Opening does no work, and closing empties the buffer pool after
 * the base close.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace IBM.XMS.WCF
{
    class XmsChannelFactory<TShape> : ChannelFactoryBase<TShape>
    {
        // static fields
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsChannelFactory<TShape>));

        // fields
        BufferManager bufferManager_;
        /// <summary>
        /// Set once in the constructor, from the binding's encoding element or the shared default
        /// in XmsConstants, and handed to channels through the MessageEncoderFactory property.
        /// </summary>
        MessageEncoderFactory messageEncoderFactory_;
        readonly String scheme_;
        /// <summary>
        /// Copied from the binding element at construction and read by channels as
        /// ClientConnectionMode and MaxConcurrentCalls.
        /// </summary>
        int clientConnMode_;
        int maxConcurrentCalls_;


        // constructors
        public XmsChannelFactory(SoapJmsIbmTransportBindingElement bindingElement, BindingContext context)
            : base(context.Binding)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsChannelFactory(SoapJmsIbmTransportBindingElement,BindingContext)", new Object[] { bindingElement, context });

            // verify the TShape
            if ((typeof(TShape) != typeof(IOutputChannel)) && (typeof(TShape) != typeof(IRequestChannel)))
            {
                Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "INVALID_SHAPE_WCFCH0201", new Object[] { typeof(TShape) }, trace_, this);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelFactory(SoapJmsIbmTransportBindingElement,BindingContext)", e, 1);
                throw e;
            }

            // initialize fields
            int maxReceivedMessageSize = (int)bindingElement.MaxReceivedMessageSize;
            // The second argument caps the size of the buffers the pool keeps, here the maximum
            // received message size; the pool is emptied in OnClosed.
            bufferManager_ = BufferManager.CreateBufferManager(bindingElement.MaxBufferPoolSize, maxReceivedMessageSize);

            // find message encoder factory for the binding
            Collection<MessageEncodingBindingElement> messageEncoderElements = context.BindingParameters.FindAll<MessageEncodingBindingElement>();
            // A binding may carry at most one encoding element; with two or more the factory
            // cannot choose one, so it rejects them.
            if (messageEncoderElements.Count > 1)
            {
                Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "INVALID_ELEM_COUNT_WCFCH0202", new Object[] { messageEncoderElements.Count }, trace_, this);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelFactory(SoapJmsIbmTransportBindingElement,BindingContext)", e, 2);
                throw e;
            }

            // create message encoder factory
            if (messageEncoderElements.Count == 1)
                messageEncoderFactory_ = messageEncoderElements[0].CreateMessageEncoderFactory();
            else
                messageEncoderFactory_ = XmsConstants.DefaultMessageEncoderFactory;

            // These are copied once here, so later changes to the binding element do not reach
            // this factory or the channels that read these values from it.
            scheme_ = bindingElement.Scheme;
            clientConnMode_ = bindingElement.ClientConnectionMode;
            maxConcurrentCalls_ = bindingElement.MaxConcurrentCalls;

            if (trace_.EntryEnabled) trace_.Exit("<init>XmsChannelFactory(SoapJmsIbmTransportBindingElement,BindingContext)");
        }


        // types properties
        public BufferManager BufferManager { get { return bufferManager_; } }
        public MessageEncoderFactory MessageEncoderFactory { get { return messageEncoderFactory_; } }
        public int ClientConnectionMode { get { return clientConnMode_; } }
        public int MaxConcurrentCalls { get { return maxConcurrentCalls_; } }


        // methods
        public override T GetProperty<T>()
        {
            if (trace_.EntryEnabled) trace_.Entry("GetProperty<T>()");

            // if encoder has this, return it
            T t = MessageEncoderFactory.Encoder.GetProperty<T>();
            if (t != null)
            {
                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", t, 1);
                return t;
            }

            // if Version then return MessageVersion
            if (typeof(T) == typeof(MessageVersion))
            {
                t = (T)(object)MessageEncoderFactory.Encoder.MessageVersion;
                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", t, 2);
                return t;
            }

            // call base.GetProperty<T>
            t = base.GetProperty<T>();
            if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", t, 3);
            return t;
        }


        protected override TShape OnCreateChannel(EndpointAddress remoteAddress, Uri via)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnCreateChannel(EndpointAddress,Uri)", new Object[] { remoteAddress, via });

            // Because the constructor admits only two shapes, the else branch always builds a
            // request channel. The double cast through object is needed because a concrete channel
            // type cannot be converted directly to the type parameter TShape.
            if (typeof(TShape) == typeof(IOutputChannel))
            {
                TShape tShape = (TShape)(object)new XmsOutputChannel(this, remoteAddress, via);
                if (trace_.EntryEnabled) trace_.Exit("OnCreateChannel(EndpointAddress,Uri)", tShape, 1);
                return tShape;
            }
            else
            {
                TShape tShape = (TShape)(object)new XmsRequestChannel(this, remoteAddress, via);
                if (trace_.EntryEnabled) trace_.Exit("OnCreateChannel(EndpointAddress,Uri)", tShape, 3);
                return tShape;
            }
        }


        /// <summary>
        /// The base close runs first, and the buffer pool is cleared only after it returns.
        /// </summary>
        protected override void OnClosed()
        {
            if (trace_.EntryEnabled) trace_.Entry("OnClosed()");

            // call base
            base.OnClosed();

            // release pooled buffers
            bufferManager_.Clear();

            if (trace_.EntryEnabled) trace_.Exit("OnClosed()");
        }


        /// <summary>
        /// There is nothing to connect or allocate on open, because the buffer pool and the encoder
        /// are already set up in the constructor.
        /// </summary>
        protected override void OnOpen(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnOpen(TimeSpan)", new Object[] { timeout });

            if (trace_.EntryEnabled) trace_.Exit("OnOpen(TimeSpan)");
        }


        /// <summary>
        /// No open work is started; the result is already marked as completed successfully before
        /// it is returned.
        /// </summary>
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", new Object[] { timeout, callback, state });

            // nothing to open, complete synchronously
            AsyncResult result = new AsyncResult(callback, state);
            result.SetCompletedAsSuccess(null, false);
            if (trace_.EntryEnabled) trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", result);
            return result;
        }


        /// <summary>
        /// Only an AsyncResult from OnBeginOpen is accepted; any other IAsyncResult makes the cast
        /// throw InvalidCastException.
        /// </summary>
        protected override void OnEndOpen(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndOpen(IAsyncResult)", new Object[] { result });

            // complete the open
            AsyncResult asyncResult = (AsyncResult)result;
            asyncResult.End();

            if (trace_.EntryEnabled) trace_.Exit("OnEndOpen(IAsyncResult)");
        }
    }
}
