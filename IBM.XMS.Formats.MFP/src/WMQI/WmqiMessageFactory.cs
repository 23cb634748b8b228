using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Formats;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.MFP.WMQI;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary> Message factory for creating WMQI messages.
    /// </summary>

    public abstract class WmqiMessageFactory
    {
        /* ------------------------------------------------------------- */
        /*
        // trace component
        */

        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiMessageFactory),
                                                                "XmsFormats",
                                                                "IBM.XMS.NLS.CWSIFMessages");

        /* ------------------------------------------------------------- */

        private static WmqiMessageFactory instance_ = null;
        /// <summary>
        /// Keeps the static constructor's failure so every Instance access throws it, never
        /// returning null.
        /// </summary>
        private static Exception createException_ = null;

        /// <summary>
        /// Resolves the concrete factory by name at type load, the same pattern as the TRM factory.
        /// </summary>
        static WmqiMessageFactory()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "static WmqiMessageFactory");
            }

            try
            {
                // A null type from an unresolved name makes CreateInstance throw, handled below.
                Type concreteFactoryClass =
                    Type.GetType("IBM.XMS.Formats.MFP.WMQI.WmqiMessageFactoryImpl");
                instance_ = (WmqiMessageFactory)Activator.CreateInstance(concreteFactoryClass);
            }
            catch (Exception e)
            {
                // Failure is logged and stored, not thrown, so the type still initialises.
                FFDCFilter.ProcessException(e,
                        "IBM.XMS.Formats.MFP.WmqiMessageFactory.WmqiMessageFactory",
                        "XMS_MFP_53");
                // Reports under the same message key used by the TRM factory.
                Tr.Error(tc, "UNABLE_TO_CREATE_TRMFACTORY_CWSIF0021", e);
                createException_ = e;
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "static WmqiMessageFactory");
            }

        } // static WmqiMessageFactory()

        /// <summary>
        /// Protected so only subclasses, including the reflectively loaded implementation, can
        /// construct it.
        /// </summary>
        protected WmqiMessageFactory()
        {
        } // ctor()


        /* ------------------------------------------------------------- */
        /// <summary>
        /// Provides access to the concrete message factory instance
        /// </summary>

        public static WmqiMessageFactory Instance
        {
            get
            {
                // Exactly one of instance_ and createException_ is set once the static constructor
                // has run.
                if (null != instance_)
                {
                    return instance_;
                }
                else
                {
                    // Rethrowing the stored exception replaces its original stack trace.
                    throw createException_;
                }
            }
        }

        /* ------------------------------------------------------------- */
       
        /*
        // Message creation methods
        */

        /// <summary> Create a new WsmiMessage from an array of bytes.
        /// The byte array is supposed to be a sliced encoded WMQI message 
        /// Throws unchecked MessageCreateFailedException if there is a problem
        /// decoding the byte array.  If the array was not produced by a call to 
        /// WmqiMessage.encode, then it will likely throw a message decode exception.
        ///</summary>
        abstract public IJsMessage CreateInboundWmqiMessage(byte[] rawMessage, 
                                                     int offset, 
                                                     int length);

        /// <summary> Create a new WMQI Ack Expected message.</summary>
        abstract public IWmqiAckExpectedMessage CreateAckExpectedMessage();

        /// <summary> Create a new WMQI Ack message.</summary>
        abstract public IWmqiAckMessage CreateAckMessage();

        /// <summary> Create a new WMQI Conn Fail message.</summary>
        abstract public IWmqiConnFailMessage CreateConnFailMessage();
    
        /// <summary> Create a new WMQI Conn Grant message.</summary>
        abstract public IWmqiConnGrantMessage CreateConnGrantMessage();

        /// <summary> Create a new WMQI End Of Catchup message.</summary>
        abstract public IWmqiEndOfCatchupMessage CreateEndOfCatchupMessage();

        /// <summary> Create a new WMQI Error message.</summary>
        abstract public IWmqiErrorMessage CreateErrorMessage();

        /// <summary> Create a new WMQI Feature Exchange message.</summary>
        abstract public IWmqiFeatureExchangeMessage CreateFeatureExchangeMessage();

        /// <summary> Create a new WMQI Free Window Advertisement message.</summary>
        abstract public IWmqiFreeWindowAdvertisementMessage CreateFreeWindowAdvertisementMessage();

        /// <summary> Create a new WMQI gap message.</summary>
        abstract public IWmqiGapMessage CreateGapMessage();
      
        /// <summary> Create a new WMQI Multicast Control Reply message.</summary>
        abstract public IWmqiMulticastControlReply CreateMulticastControlReply();

        /// <summary> Create a new WMQI Multicast Control message.</summary>
        abstract public IWmqiMulticastControlRequest CreateMulticastControlRequest();

        /// <summary> Create a new WMQI Multicast Topics Update message.</summary>
        abstract public IWmqiMulticastTopicsUpdateMessage CreateMulticastTopicsUpdateMessage();

        /// <summary> Create a new WMQI multicast topics update request.</summary>
        abstract public IWmqiMulticastTopicsUpdateRequest CreateMulticastTopicsUpdateRequest();

        /// <summary> Create a new WMQI Nack message.</summary>
        abstract public IWmqiNackMessage CreateNackMessage();

        /// <summary> Create a new WMQI Not Understood message.</summary>
        abstract public IWmqiNotUnderstoodMessage CreateNotUnderstoodMessage();
    
        /// <summary> Create a new WMQI Ping Request message.</summary>
        abstract public IWmqiPingRequest CreatePingRequest();

        /// <summary> Create a new WMQI Ping Reply message.</summary>
        abstract public IWmqiPingReply CreatePingReply();
  
        /// <summary> Create a new WMQI PreValue message.</summary>
        abstract public IWmqiPreValueMessage CreatePreValueMessage();

        /// <summary> Create a new WMQI QOP Update message.</summary>
        abstract public IWmqiQopUpdateMessage CreateQopUpdateMessage();

        /// <summary> Create a new WMQI Release Expected message.</summary>
        abstract public IWmqiReleaseExpectedMessage CreateReleaseExpectedMessage();

        /// <summary> Create a new WMQI Release Reply message.</summary>
        abstract public IWmqiReleaseReply CreateReleaseReply();

        /// <summary> Create a new WMQI Control Release Reply message.</summary>
        abstract public IWmqiControlReleaseReply CreateControlReleaseReply();

        /// <summary> Create a new WMQI Control Release Request message.</summary>
        abstract public IWmqiControlReleaseRequest CreateControlReleaseRequest();

        /// <summary> Create a new WMQI Control Silence message.</summary>
        abstract public IWmqiControlSilenceMessage CreateControlSilenceMessage();

        /// <summary> Create a new WMQI Silence message.</summary>
        abstract public IWmqiSilenceMessage CreateSilenceMessage();

        /// <summary> Create a new WMQI Subscribe Reply message.</summary>
        abstract public IWmqiSubscribeReply CreateSubscribeReply();

        /// <summary>
        /// Creates a new outbound subscribe request; like the other Create methods each call
        /// returns a fresh message.
        /// </summary>
        public abstract IWmqiSubscribeRequest CreateSubscribeRequest();

        /// <summary> Create a new WMQI Topic Query message.</summary>
        abstract public IWmqiTopicQuery CreateTopicQuery();
    
        /// <summary> Create a new WMQI Topic Query Reply message.</summary>
        abstract public IWmqiTopicQueryReply CreateTopicQueryReply();
    
        /// <summary> Create a new WMQI Unsubscribe Reply message.</summary>
        abstract public IWmqiUnsubscribeReply CreateUnsubscribeReply();
    
        /// <summary> Create a new WMQI Unsubscribe Request message.</summary>
        abstract public IWmqiUnsubscribeRequest CreateUnsubscribeRequest();

        /// <summary>
        /// Create a WmqiSetClientIdRequest
        /// </summary>
        /// <returns>
        /// Returns a WmqiSetClientIdRequest
        /// </returns>
        abstract public IWmqiSetClientIdRequest CreateSetClientIdRequest();

        /// <summary>
        /// Create a WmqiSetClientIdReply
        /// </summary>
        /// <returns>
        /// Returns a WmqiSetClientIdReply
        /// </returns>
        abstract public IWmqiSetClientIdReply CreateSetClientIdReply();

        /// <summary>
        /// Create a WmqiSetPublisherIdRequest
        /// </summary>
        /// <returns>
        /// Returns a WmqiSetPublisherIdRequest
        /// </returns>
        abstract public IWmqiSetPublisherIdRequest CreateSetPublisherIdRequest();

        /// <summary>
        /// Create a WmqiSetPublisherIdReply
        /// </summary>
        /// <returns>
        /// Returns a WmqiSetPublisherIdReply
        /// </returns>
        abstract public IWmqiSetPublisherIdReply CreateSetPublisherIdReply();

        /// <summary>
        /// Create a WmqiDeactivateRequest
        /// </summary>
        /// <returns>
        /// Returns a WmqiDeactivateRequest
        /// </returns>
        abstract public IWmqiDeactivateRequest CreateDeactivateRequest();

        /// <summary>
        /// Create a WmqiDeactivateReply
        /// </summary>
        /// <returns>
        /// Returns a WmqiDeactivateReply
        /// </returns>
        abstract public IWmqiDeactivateReply CreateDeactivateReply();

        /// <summary>
        /// Create a WmqiReactivateRequest
        /// </summary>
        /// <returns>
        /// Returns a WmqiReactivateRequest
        /// </returns>
        abstract public IWmqiReactivateRequest CreateReactivateRequest();

        /// <summary>
        /// Create a WmqiReactivateReply
        /// </summary>
        /// <returns>
        /// Returns a WmqiReactivateReply
        /// </returns>
        abstract public IWmqiReactivateReply CreateReactivateReply();

        /// <summary>
        /// Create a WmqiStartDeliveryRequest
        /// </summary>
        /// <returns>
        /// Returns a WmqiStartDeliveryRequest
        /// </returns>
        abstract public IWmqiStartDeliveryRequest CreateStartDeliveryRequest();

        /// <summary>
        /// Create a WmqiStartDeliveryReply
        /// </summary>
        /// <returns>
        /// Returns a WmqiStartDeliveryReply
        /// </returns>
        abstract public IWmqiStartDeliveryReply CreateStartDeliveryReply();

        /// <summary>
        /// Create a WmqiStopDeliveryRequest
        /// </summary>
        /// <returns>
        /// Returns a WmqiStopDeliveryRequest
        /// </returns>
        abstract public IWmqiStopDeliveryRequest CreateStopDeliveryRequest();

        /// <summary>
        /// Create a WmqiStopDeliveryReply
        /// </summary>
        /// <returns>
        /// Returns a WmqiStopDeliveryReply
        /// </returns>
        abstract public IWmqiStopDeliveryReply CreateStopDeliveryReply();

        /// <summary>
        /// Create a WmqiDisconnectRequest
        /// </summary>
        /// <returns>
        /// Returns a WmqiDisconnectRequest
        /// </returns>
        abstract public IWmqiDisconnectRequest CreateDisconnectRequest();

        /// <summary>
        /// Create a WmqiDisconnectReply
        /// </summary>
        /// <returns>
        /// Returns a WmqiDisconnectReply
        /// </returns>
        abstract public IWmqiDisconnectReply CreateDisconnectReply();

        /// <summary>
        /// Create a WmqiControlNotUnderstood.
        /// </summary>
        /// <returns>Returns a WmqiControlNotUnderstood</returns>
        abstract public IWmqiControlNotUnderstood CreateControlNotUnderstood();
    }
}
