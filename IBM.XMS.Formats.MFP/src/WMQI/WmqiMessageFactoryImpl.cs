/*
 * Builds WMQI message objects in two directions: CreateInboundWmqiMessage decodes raw bytes into a
 * WmqiMsgObject and wraps it in a class chosen from its choice fields, and the Create methods
 * build new outbound messages. For inbound data, one pairing of the payload and body fields is
 * handed to the JMS message factory, which picks a wrapper by body encoding. Other pairings are
 * looked up first in the admin table and then in the control table. Initialize fills both tables
 * from the constructor before any inbound call. The tables belong to each factory instance, while
 * the JMS factory reference is static and shared by all of them.
 */
using System;
using System.Diagnostics;
using System.Collections;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// Turns raw inbound data into the matching message type and creates each outbound control and
    /// administrative message.
    /// </summary>
    sealed class WmqiMessageFactoryImpl : WmqiMessageFactory
    {
        /// <summary>
        /// Shared by all instances of this class; it stays null until JmsFactoryInstance gets a
        /// successful result from the lookup.
        /// </summary>
        private static WmqiJmsMessageFactoryImpl jmsFactory_ = null;

        /// <summary>
        /// Trace component for this class; CreateInboundWmqiMessage uses it to log the fallback
        /// when neither table has a class for a payload.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiMessageFactoryImpl),
                                                       "XmsFormats",
                                                       "IBM.XMS.NLS.CWSIFMessages");

        /// <summary>
        /// Fetched once and cached; if the lookup throws, the error is recorded and null returned,
        /// and the lookup is tried again on the next call.
        /// </summary>
        private static WmqiJmsMessageFactoryImpl JmsFactoryInstance
        {
            get
            {
                if (jmsFactory_ == null)
                {
                    try
                    {
                        // The result is cast to WmqiJmsMessageFactoryImpl because
                        // CreateInboundJmsMessage, used on the JMS branch, is declared on that
                        // class; a failing cast lands in the same catch as a failing lookup.
                        jmsFactory_ = (WmqiJmsMessageFactoryImpl)JsJmsMessageFactory.GetInstance(ConnectionType.WMQI);
                    }
                    catch (Exception e)
                    {
                        // The exception is passed to FFDCFilter with this location name and probe
                        // id and is not rethrown, so the getter goes on to return the field, still
                        // null.
                        FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.WMQI.WmqiMessageFactoryImpl.JmsFactoryInstance", "XMS_MFP_41");
                    }
                }

                return jmsFactory_;
            }

        }

        /// <summary>
        /// Indexed by the control type read from choice field 162; each slot holds a Type or null,
        /// and the 36 slots cover control values 0 to 35.
        /// </summary>
        private ArrayList
            controlMessageList = null;

        /// <summary>
        /// Indexed by the payload type read from choice field 149; the 19 slots cover payload
        /// values 0 to 18.
        /// </summary>
        private ArrayList
            adminMessageList = null;

        /// <summary>
        /// Building the tables here means every instance has both lookups ready before its first
        /// inbound call.
        /// </summary>
        public
            WmqiMessageFactoryImpl()
        {
            Initialize();
        }

        private void
            Initialize()
        {
            // Both lists are filled with nulls first so entries can be set by index; an index with
            // no type stays null and falls back to the plain message.
            controlMessageList = new ArrayList(new object[36]);
            // An ArrayList built from an array starts with that many slots, so Count is 19 here
            // and indexed assignment works without any Add calls.
            adminMessageList = new ArrayList(new object[19]);
            // Control index 0 and 11 have no message type.
            controlMessageList[0] = null;
            // The tables hold Type objects, not instances; a fresh message object is built for
            // each inbound message by reflection, so the tables keep no per-message state.
            controlMessageList[1] = typeof(WmqiSubscribeRequestImpl);
            controlMessageList[2] = typeof(WmqiSubscribeReplyImpl);
            controlMessageList[3] = typeof(WmqiUnsubscribeRequestImpl);
            controlMessageList[4] = typeof(WmqiUnsubscribeReplyImpl);
            controlMessageList[5] = typeof(WmqiStartDeliveryRequestImpl);
            controlMessageList[6] = typeof(WmqiStartDeliveryReplyImpl);
            controlMessageList[7] = typeof(WmqiStopDeliveryRequestImpl);
            controlMessageList[8] = typeof(WmqiStopDeliveryReplyImpl);
            controlMessageList[9] = typeof(WmqiDisconnectRequestImpl);
            controlMessageList[10] = typeof(WmqiDisconnectReplyImpl);
            controlMessageList[11] = null;
            controlMessageList[12] = typeof(WmqiControlNotUnderstoodImpl);
            controlMessageList[13] = typeof(WmqiPublishReplyImpl);
            controlMessageList[14] = typeof(WmqiTopicQueryImpl);
            controlMessageList[15] = typeof(WmqiTopicQueryReplyImpl);
            controlMessageList[16] = typeof(WmqiSetClientIdRequestImpl);
            controlMessageList[17] = typeof(WmqiSetClientIdReplyImpl);
            controlMessageList[18] = typeof(WmqiSetPublisherIdRequestImpl);
            controlMessageList[19] = typeof(WmqiSetPublisherIdReplyImpl);
            controlMessageList[20] = typeof(WmqiDeactivateRequestImpl);
            controlMessageList[21] = typeof(WmqiDeactivateReplyImpl);
            controlMessageList[22] = typeof(WmqiReactivateRequestImpl);
            controlMessageList[23] = typeof(WmqiReactivateReplyImpl);
            controlMessageList[24] = typeof(WmqiQuerySubscriptionsRequestImpl);
            controlMessageList[25] = typeof(WmqiQuerySubscriptionsReplyImpl);
            controlMessageList[26] = typeof(WmqiControlReleaseRequestImpl);
            controlMessageList[27] = typeof(WmqiControlReleaseReplyImpl);
            controlMessageList[28] = typeof(WmqiEndOfCatchupMessageImpl);
            controlMessageList[29] = typeof(WmqiGapMessageImpl);
            controlMessageList[30] = typeof(WmqiControlSilenceMessageImpl);
            controlMessageList[31] = typeof(WmqiFreeWindowAdvertisementMessageImpl);
            controlMessageList[32] = typeof(WmqiMulticastControlRequestImpl);
            controlMessageList[33] = typeof(WmqiMulticastControlReplyImpl);
            controlMessageList[34] = typeof(WmqiMulticastTopicsUpdateMessageImpl);
            controlMessageList[35] = typeof(WmqiMulticastTopicsUpdateRequestImpl);

            // Admin indexes 0, 1, 10 and 11 are left null, so those payload types go on to the
            // control lookup.
            adminMessageList[2] = typeof(WmqiPingRequestImpl);
            adminMessageList[3] = typeof(WmqiPingReplyImpl);
            adminMessageList[4] = typeof(WmqiErrorMessageImpl);
            adminMessageList[5] = typeof(WmqiConnGrantMessageImpl);
            adminMessageList[6] = typeof(WmqiConnFailMessageImpl);
            adminMessageList[7] = typeof(WmqiFeatureExchangeMessageImpl);
            adminMessageList[8] = typeof(WmqiQopUpdateMessageImpl);
            adminMessageList[9] = typeof(WmqiNotUnderstoodMessageImpl);

            // Slot 12 picks up after the two empty admin slots, 10 and 11.
            adminMessageList[12] = typeof(WmqiPreValueMessageImpl);
            adminMessageList[13] = typeof(WmqiAckMessageImpl);
            adminMessageList[14] = typeof(WmqiReleaseReplyImpl);
            adminMessageList[15] = typeof(WmqiNackMessageImpl);
            adminMessageList[16] = typeof(WmqiSilenceMessageImpl);
            adminMessageList[17] = typeof(WmqiAckExpectedMessageImpl);
            adminMessageList[18] = typeof(WmqiReleaseExpectedMessageImpl);

        }

        /// <summary>
        /// Decodes the header from the given range of the array, then chooses a class from the
        /// choice fields.
        /// </summary>
        public override IJsMessage
            CreateInboundWmqiMessage(
            byte[] rawMessage, int offset, int length)
        {
            // First demarshall JMO header, payloadtype and (for control messages) the ctrlType
            // Parameter length is used to determine how much of rawMessage is transmit data rather than
            // the rest of the array
            WmqiMsgObject newMsg = new WmqiMsgObject(WmqiEnvelopAccess.schema,
                                                     rawMessage,
                                                     offset,
                                                     length);
            // Only the pairing of 1 in field 149 with 4 in field 152 yields a JMS message; every
            // other pairing goes to the admin and control lookup.
            if ((newMsg.GetChoiceField(149) == 1) &&
                (newMsg.GetChoiceField(152) == 4))
            {
                // it's an IJsJmsMessage
                JmsBodyType messageType = JmsBodyType.Null;

                // An unknown flavor leaves the type as Null, which gives a plain JMS message.
                int flavor = newMsg.GetChoiceField(WIRE.MsgStruc.MsgBodyEncoding);

                // Example: a body encoded as a map reads MsgBodyMap_, becomes JmsBodyType.Map, and
                // the JMS factory then wraps the message object in WmqiJmsMapMessageImpl.
                switch (flavor)
                {
                    case WIRE.MsgBody.MsgBodyBytes_:
                        messageType = JmsBodyType.Bytes;
                        break;
                    case WIRE.MsgBody.MsgBodyMap_:
                        messageType = JmsBodyType.Map;
                        break;
                    case WIRE.MsgBody.MsgBodyObject_:
                        messageType = JmsBodyType.Object;
                        break;
                    case WIRE.MsgBody.MsgBodyStream_:
                        messageType = JmsBodyType.Stream;
                        break;
                    case WIRE.MsgBody.MsgBodyText_:
                        messageType = JmsBodyType.Text;
                        break;
                    default:
                        break;
                }

                // The same WmqiMsgObject decoded above is passed on, so the JMS wrapper works
                // directly on those decoded fields.
                return JmsFactoryInstance.CreateInboundJmsMessage(newMsg, messageType);
            }

            // not publish/body pair => WmqiMessage or a subtype
            int messageTypeIndex = newMsg.GetChoiceField(149);
            // Admin lookup runs first, so a matching admin type wins over any control type; a
            // control index of 0 is never looked up.
            int controlTypeIndex = newMsg.GetChoiceField(162);
            // Used when neither table has a class for this message; it must still have the
            // one-parameter WmqiMsgObject constructor searched for below.
            Type messageClass = typeof(WmqiMessageImpl);

            // get the class we want
            if ((messageTypeIndex >= 0) && adminMessageList[messageTypeIndex] != null)
            {
                // Example: payload 3 picks WmqiPingReplyImpl whatever the control value; payload
                // 1, whose slot is empty, with control value 5 falls through and picks
                // WmqiStartDeliveryRequestImpl.
                messageClass = (Type)(adminMessageList[messageTypeIndex]);
            }
            else if ((controlTypeIndex > 0) && controlMessageList[controlTypeIndex] != null)
            {
                // Reached only when the admin slot for the payload is empty and the control value
                // is above zero with a class in its slot.
                messageClass = (Type)(controlMessageList[controlTypeIndex]);
            }
            else
            {
                if (tc.DebugEnabled)
                {
                    // Only the payload value is traced here, not the control value that was also
                    // checked.
                    Tr.Debug(tc, "No specific message type for payload ", messageTypeIndex);
                }
            }

            // use the wmqiMessageObject constructor of messageClass.
            // can't just use an interface so we need ReflectionInfo
            System.Reflection.ConstructorInfo[] methodList = messageClass.GetConstructors(
                               System.Reflection.BindingFlags.Instance |
                               System.Reflection.BindingFlags.Public |
                               System.Reflection.BindingFlags.NonPublic);
            // The class is chosen at run time, so the constructor that takes just a WmqiMsgObject
            // is found by reflection, public or not.
            System.Reflection.ConstructorInfo Message_Ctor = null;

            // The search stops at the first constructor whose one parameter is exactly
            // WmqiMsgObject; a constructor taking a subclass of it, or taking more parameters,
            // does not match.
            for (int i = 0; i < methodList.Length; i++)
            {
                System.Reflection.ParameterInfo[] parameters = methodList[i].GetParameters();

                if ((parameters.Length == 1) &&
                        (parameters[0].ParameterType == typeof(WmqiMsgObject)))
                {
                    // This constructor is invoked below with newMsg as its one argument; an
                    // exception thrown inside it reaches the caller wrapped by reflection in a
                    // TargetInvocationException.
                    Message_Ctor = methodList[i];
                    break;
                }
            }

            // Every listed class must have that constructor; without it an inbound message of that
            // type fails here.
            if (Message_Ctor == null)
            {
                // The message text names the class that was chosen, so a failure points to the
                // table entry behind it.
                throw new NotImplementedException("Inbound messages of type " + messageClass);
            }

            // Instantiate new message of correct type using the appropriate constructor
            return (IJsMessage)(Message_Ctor.Invoke(new object[] { newMsg }));
        }
        /// <summary>
        /// factory method to create an AckExpected message
        /// </summary>
        public override IWmqiAckExpectedMessage
            CreateAckExpectedMessage()
        {
            // Each create method passes 0 to the flag constructor used for new outbound messages.
            return new WmqiAckExpectedMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiAckMessageImpl, the class that admin slot 13 selects for inbound data.
        /// </summary>
        public override IWmqiAckMessage
            CreateAckMessage()

        {
            return new WmqiAckMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiConnFailMessageImpl, which inbound data reaches through admin slot 6.
        /// </summary>
        public override IWmqiConnFailMessage
            CreateConnFailMessage()

        {
            return new WmqiConnFailMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiConnGrantMessageImpl, the inbound class for admin slot 5.
        /// </summary>
        public override IWmqiConnGrantMessage
            CreateConnGrantMessage()

        {
            return new WmqiConnGrantMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiEndOfCatchupMessageImpl, which inbound data reaches through control slot 28
        /// when its payload slot is empty.
        /// </summary>
        public override IWmqiEndOfCatchupMessage
            CreateEndOfCatchupMessage()

        {
            return new WmqiEndOfCatchupMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiErrorMessageImpl, the inbound class for admin slot 4.
        /// </summary>
        public override IWmqiErrorMessage
            CreateErrorMessage()

        {
            return new WmqiErrorMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiFeatureExchangeMessageImpl, the inbound class for admin slot 7.
        /// </summary>
        public override IWmqiFeatureExchangeMessage
            CreateFeatureExchangeMessage()

        {
            return new WmqiFeatureExchangeMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiFreeWindowAdvertisementMessageImpl, matched inbound by control slot 31.
        /// </summary>
        public override IWmqiFreeWindowAdvertisementMessage
            CreateFreeWindowAdvertisementMessage()

        {
            return new WmqiFreeWindowAdvertisementMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiGapMessageImpl, matched inbound by control slot 29.
        /// </summary>
        public override IWmqiGapMessage
            CreateGapMessage()

        {
            return new WmqiGapMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiMulticastControlReplyImpl, matched inbound by control slot 33.
        /// </summary>
        public override IWmqiMulticastControlReply
            CreateMulticastControlReply()

        {
            return new WmqiMulticastControlReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiMulticastControlRequestImpl, the request partner of control slot 33, and
        /// itself matched by control slot 32.
        /// </summary>
        public override IWmqiMulticastControlRequest
            CreateMulticastControlRequest()

        {
            return new WmqiMulticastControlRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiMulticastTopicsUpdateMessageImpl, matched inbound by control slot 34.
        /// </summary>
        public override IWmqiMulticastTopicsUpdateMessage
            CreateMulticastTopicsUpdateMessage()

        {
            return new WmqiMulticastTopicsUpdateMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiMulticastTopicsUpdateRequestImpl, matched by control slot 35, the last slot
        /// in the control table.
        /// </summary>
        public override IWmqiMulticastTopicsUpdateRequest
            CreateMulticastTopicsUpdateRequest()

        {
            return new WmqiMulticastTopicsUpdateRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiNackMessageImpl, the inbound class for admin slot 15.
        /// </summary>
        public override IWmqiNackMessage
            CreateNackMessage()

        {
            return new WmqiNackMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiNotUnderstoodMessageImpl from the admin table's slot 9, which is separate
        /// from the control-level WmqiControlNotUnderstoodImpl.
        /// </summary>
        public override IWmqiNotUnderstoodMessage
            CreateNotUnderstoodMessage()

        {
            return new WmqiNotUnderstoodMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiPingRequestImpl, the class that admin slot 2 selects.
        /// </summary>
        public override IWmqiPingRequest
            CreatePingRequest()

        {
            return new WmqiPingRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiPingReplyImpl, the class that admin slot 3 selects.
        /// </summary>
        public override IWmqiPingReply
            CreatePingReply()

        {
            return new WmqiPingReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiPreValueMessageImpl, the class that admin slot 12 selects.
        /// </summary>
        public override IWmqiPreValueMessage
            CreatePreValueMessage()

        {
            return new WmqiPreValueMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiQopUpdateMessageImpl, the class that admin slot 8 selects.
        /// </summary>
        public override IWmqiQopUpdateMessage
            CreateQopUpdateMessage()

        {
            return new WmqiQopUpdateMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiReleaseExpectedMessageImpl, the class in the last admin slot, 18.
        /// </summary>
        public override IWmqiReleaseExpectedMessage
            CreateReleaseExpectedMessage()

        {
            return new WmqiReleaseExpectedMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiReleaseReplyImpl from admin slot 14, which is distinct from
        /// WmqiControlReleaseReplyImpl in the control table.
        /// </summary>
        public override IWmqiReleaseReply
            CreateReleaseReply()

        {
            return new WmqiReleaseReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiControlReleaseReplyImpl, matched inbound by control slot 27.
        /// </summary>
        public override IWmqiControlReleaseReply
            CreateControlReleaseReply()

        {
            return new WmqiControlReleaseReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiControlReleaseRequestImpl, matched inbound by control slot 26.
        /// </summary>
        public override IWmqiControlReleaseRequest
            CreateControlReleaseRequest()

        {
            return new WmqiControlReleaseRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiControlSilenceMessageImpl from control slot 30, which is distinct from
        /// WmqiSilenceMessageImpl in admin slot 16.
        /// </summary>
        public override IWmqiControlSilenceMessage
            CreateControlSilenceMessage()

        {
            return new WmqiControlSilenceMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiSilenceMessageImpl, the class that admin slot 16 selects.
        /// </summary>
        public override IWmqiSilenceMessage
            CreateSilenceMessage()

        {
            return new WmqiSilenceMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiSubscribeReplyImpl, matched inbound by control slot 2.
        /// </summary>
        public override IWmqiSubscribeReply
            CreateSubscribeReply()

        {
            return new WmqiSubscribeReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiSubscribeRequestImpl, matched inbound by control slot 1, the first non-empty
        /// control slot.
        /// </summary>
        public override IWmqiSubscribeRequest
            CreateSubscribeRequest()

        {
            return new WmqiSubscribeRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiTopicQueryImpl, matched inbound by control slot 14.
        /// </summary>
        public override IWmqiTopicQuery
            CreateTopicQuery()

        {
            return new WmqiTopicQueryImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiTopicQueryReplyImpl, matched inbound by control slot 15.
        /// </summary>
        public override IWmqiTopicQueryReply
            CreateTopicQueryReply()

        {
            return new WmqiTopicQueryReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiUnsubscribeReplyImpl, matched inbound by control slot 4.
        /// </summary>
        public override IWmqiUnsubscribeReply
            CreateUnsubscribeReply()

        {
            return new WmqiUnsubscribeReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiUnsubscribeRequestImpl, matched inbound by control slot 3.
        /// </summary>
        public override IWmqiUnsubscribeRequest
            CreateUnsubscribeRequest()

        {
            return new WmqiUnsubscribeRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiSetClientIdRequestImpl, matched inbound by control slot 16.
        /// </summary>
        public override IWmqiSetClientIdRequest
            CreateSetClientIdRequest()

        {
            return new WmqiSetClientIdRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiSetClientIdReplyImpl, matched inbound by control slot 17.
        /// </summary>
        public override IWmqiSetClientIdReply
            CreateSetClientIdReply()

        {
            return new WmqiSetClientIdReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiSetPublisherIdRequestImpl, matched inbound by control slot 18.
        /// </summary>
        public override IWmqiSetPublisherIdRequest
            CreateSetPublisherIdRequest()

        {
            return new WmqiSetPublisherIdRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiSetPublisherIdReplyImpl, matched inbound by control slot 19.
        /// </summary>
        public override IWmqiSetPublisherIdReply
            CreateSetPublisherIdReply()

        {
            return new WmqiSetPublisherIdReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiDeactivateRequestImpl, matched inbound by control slot 20.
        /// </summary>
        public override IWmqiDeactivateRequest
            CreateDeactivateRequest()

        {
            return new WmqiDeactivateRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiDeactivateReplyImpl, matched inbound by control slot 21.
        /// </summary>
        public override IWmqiDeactivateReply
            CreateDeactivateReply()

        {
            return new WmqiDeactivateReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiReactivateRequestImpl, matched inbound by control slot 22.
        /// </summary>
        public override IWmqiReactivateRequest
            CreateReactivateRequest()

        {
            return new WmqiReactivateRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiReactivateReplyImpl, matched inbound by control slot 23.
        /// </summary>
        public override IWmqiReactivateReply
            CreateReactivateReply()

        {
            return new WmqiReactivateReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiStartDeliveryRequestImpl, matched inbound by control slot 5.
        /// </summary>
        public override IWmqiStartDeliveryRequest
            CreateStartDeliveryRequest()

        {
            return new WmqiStartDeliveryRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiStartDeliveryReplyImpl, matched inbound by control slot 6.
        /// </summary>
        public override IWmqiStartDeliveryReply
            CreateStartDeliveryReply()

        {
            return new WmqiStartDeliveryReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiStopDeliveryRequestImpl, matched inbound by control slot 7.
        /// </summary>
        public override IWmqiStopDeliveryRequest
            CreateStopDeliveryRequest()

        {
            return new WmqiStopDeliveryRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiStopDeliveryReplyImpl, matched inbound by control slot 8.
        /// </summary>
        public override IWmqiStopDeliveryReply
            CreateStopDeliveryReply()

        {
            return new WmqiStopDeliveryReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiDisconnectRequestImpl, matched inbound by control slot 9.
        /// </summary>
        public override IWmqiDisconnectRequest
            CreateDisconnectRequest()

        {
            return new WmqiDisconnectRequestImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiDisconnectReplyImpl, matched inbound by control slot 10, the slot just before
        /// the empty control slot 11.
        /// </summary>
        public override IWmqiDisconnectReply
            CreateDisconnectReply()

        {
            return new WmqiDisconnectReplyImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }

        /// <summary>
        /// Builds WmqiControlNotUnderstoodImpl, matched inbound by control slot 12, the slot just
        /// after the empty slot 11.
        /// </summary>
        public override IWmqiControlNotUnderstood
            CreateControlNotUnderstood()

        {
            return new WmqiControlNotUnderstoodImpl(MfpConstants.CONSTRUCTOR_NO_OP);
        }
    }
}
