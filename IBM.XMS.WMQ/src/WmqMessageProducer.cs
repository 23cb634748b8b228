/*
 * Sends XMS messages over WebSphere MQ, either straight to a queue (point-to-point) or to a
 * publish/subscribe broker's publish queue. Send first checks that the producer is open and that
 * no asynchronous delivery is running. A queue destination then goes through SetPTP and SendPTP;
 * any other destination goes through SetPubSub, which resolves the broker queue and queue manager,
 * and then SendPubSub. Both send paths convert foreign message types, reuse one cached MQ message
 * wrapper, take encoding and body CCSID from the message, then the destination, then the
 * connection, and turn MQ reason codes into XMS exceptions. Queue handles stay open across sends
 * until Close releases them, along with any separate broker queue manager connection.
 */
using System;
using System.Collections;
using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Client.WMQ;

namespace IBM.XMS.WMQ {

     /// <summary>
     /// The base property context holds the producer's settings (deliveryMode, priority, timeToLive
     /// and the two disable flags), which the constructor seeds from the fields below. Every method
     /// reads session_ for queue manager, connection and transaction state, so the producer works
     /// only together with its owning session.
     /// </summary>
     internal sealed class WmqMessageProducer : WmqPropertyContext,  ProviderMessageProducer
    {
        /// <summary>
        /// Trace component for this class. Every trace call is guarded by its EntryEnabled or
        /// DebugEnabled flag, so when tracing is off a call costs only a flag test and the message
        /// strings are never built.
        /// </summary>
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqMessageProducer),
                        "WMQClient",
                        "IBM.XMS.NLS.CWSMQMessages");

        // internal static fields used in determining default/unset values
        private const int           DEFAULT_PRIORITY            = 4;
        private const DeliveryMode  DEFAULT_DELIVERYMODE        = DeliveryMode.PERSISTENT;
        private const long          DEFAULT_TIMETOLIVE          = 0;
        private const bool          DEFAULT_DISABLE_MSG_ID      = false;
        private const bool          DEFAULT_DISABLE_MSG_TS      = false;

        /// <summary>
        /// Text placed inside the version 1 broker directive, after the hex connection id and
        /// before the topic name. SendPubSub appends the topic name and the publish options to it.
        /// </summary>
        private const String PUBLISH_CMD_PREFIX = "MQPSCommand Publish MQPSTopic ";

        // internal fields
        private readonly ProviderDestination destination_;
        /// <summary>
        /// Owning session, assigned first in the constructor. It supplies the queue manager, the
        /// connection settings (Fiq, broker names, broker version, CCSID), the transaction flag and
        /// the broker response bookkeeping used by the publish path.
        /// </summary>
        private readonly WmqSession          session_;

        // private fields
        private DeliveryMode deliveryMode_ = DeliveryMode.PERSISTENT;
        private WmqPersistenceType deliveryModeInt_ = WmqPersistenceType.AS_Q_DEF;
        private int persistence_ = -2;

        /// <summary>
        /// These values seed the property context in the constructor. priority_ starts at 4,
        /// timeToLive_ starts at 0, and the two disable flags start at false, the C# defaults for
        /// unassigned fields.
        /// </summary>
        private int priority_ = DEFAULT_PRIORITY;
        private long timeToLive_;
        private bool disableMsgID_;
        private bool disableMsgTimeStamp_;

        /// <summary>
        /// Set only by a Close that succeeds and never cleared. Once it is true,
        /// CheckProducerValidity makes every later Send throw.
        /// </summary>
        private bool closed_;
        /// <summary>
        /// SetPTP and SetPubSub always set these two flags as a pair, so after either has run
        /// exactly one of them is true. Before that, both are false.
        /// </summary>
        private bool setForPTP_;
        private bool setForPubSub_;
        /// <summary>
        /// True when the producer was built without a destination. For such a producer SendPTP puts
        /// each message by queue name in one call instead of keeping a queue handle open.
        /// </summary>
        private bool unidentifiedProducer_;

        // For performance reasons, all classes of the XMS WebSphere MQ
        // Provider create and cache their own MQ Message & PutMessageOptions instances.
        private int openOptions_;
		/// <summary>
		/// Replaced with a fresh result of CreateMQPutMessageOptions before every put, so each put
		/// reflects the connection's current Fiq setting and the session's current transaction
		/// state.
		/// </summary>
		private MQPutMessageOptions pmo_;
		/// <summary>
		/// The message being sent: either the caller's own WmqMessage object or a converted copy
		/// made by ConvertMessageToSend.
		/// </summary>
		private WmqMessage xmsMessage_;
		/// <summary>
		/// A single wrapper shared by both send paths. It is created on the first send and cleared
		/// on later sends, so one MQMessage is reused for the producer's lifetime.
		/// </summary>
		private WmqMsg mqMessageWrapper_;
		/// <summary>
		/// The MQMessage built by the wrapper for the current send. SendPubSub changes its report
		/// and reply-to fields for a broker acknowledgement and restores them after the put.
		/// </summary>
		private MQMessage mqMessageToPut_;
        /// <summary>
        /// Stays true until a publish has had its broker response checked, because only that check
        /// clears it. While it is true, each non-transacted publish asks the broker for an
        /// acknowledgement.
        /// </summary>
        private bool firstMessage_ = true;

        // The producer will communicate with the broker via
        // both MQQueue in case of
		// Publish/Subscribe
		// {
        private MQQueue mqQueue_;
        /// <summary>
        /// Handle to the broker publish queue, opened on publisherInfo_.BrokerQMgr the first time
        /// it is needed and reused while it stays open.
        /// </summary>
        private MQQueue mqPubQ_;
		/// <summary>
		/// Rebuilt by every SetPubSub call. It holds the publish queue name, that queue's queue
		/// manager name, and the queue manager object that the publish queue is opened on.
		/// </summary>
		private BrokerConnectionInfo publisherInfo_;
		/// <summary>
		/// Last topic destination seen by SetPubSub. SendPubSub reads the topic name, the broker
		/// version and the encoding from it rather than from the dest argument.
		/// </summary>
		private WmqDestination topicSpec_;
		// }


        private void SetPTP(ProviderDestination dest)  {
            // Only flips the mode flags and traces. No MQ object is opened here, because SendPTP
            // opens the queue lazily on the first identified send.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetPTP()");

            setForPTP_ = true;
            setForPubSub_ = false;

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "SetPTP() : IMessageProducer Queue destination : " + dest.Name);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetPTP()");

        }



        private void SetPubSub(ProviderDestination dest) {
			// Makes sure the session has its publish/subscribe setup, records the topic, and
			// rebuilds publisherInfo_. The publish queue and queue manager start from the
			// connection's values; topic properties can override them; then the queue manager
			// object to publish through is chosen.
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetPubSub()");

            // The session's PubSubSetup flag keeps SetUpPubSub from running again on later sends
            // or for other producers of the same session.
            if (!session_.PubSubSetup) {
                session_.SetUpPubSub(false);
            }

			setForPubSub_ = true;
            setForPTP_ = false;

			if (tc.DebugEnabled) {
				Tr.Debug(tc, "SetPubSub() : IMessageProducer Topic " +
                              "destination : " + dest.Name);
			}

			// Only a destination that reports itself as a topic replaces topicSpec_. A destination
			// that is neither queue nor topic leaves the previous topic in place.
			if (dest.IsTopic) {
                topicSpec_ = (WmqDestination) dest;
            }

            // The old info is kept so that an already open broker queue manager connection can be
            // carried over instead of opening another one.
            BrokerConnectionInfo previousInfo = publisherInfo_;
            publisherInfo_ = new BrokerConnectionInfo();
            publisherInfo_.BrokerPublishQueueName =
                session_.Connection.BrokerPublishQueue;
            publisherInfo_.BrokerPublishQueueManagerName =
                session_.Connection.BrokerPublishQueueManager;

            /* Check for a publish location in the topic */
            String brokerPubQ = dest.GetStringProperty("XMSC_WMQ_BROKER_PUBQ");
            String brokerPubQMgr = dest.GetStringProperty("XMSC_WMQ_BROKER_PUBQ_QMGR");

            // Worked cases: if XMSC_WMQ_BROKER_PUBQ is empty or missing, both connection defaults
            // stay. If it is set and XMSC_WMQ_BROKER_PUBQ_QMGR is empty, the topic's queue name is
            // used with the connection's queue manager name. A queue manager name on the topic is
            // ignored unless the topic also names a queue.
            if (brokerPubQ != null && brokerPubQ.Length > 0) {
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "Using Topic defined Publish Queue : " + brokerPubQ);
                }
                publisherInfo_.BrokerPublishQueueName = brokerPubQ;

                if (brokerPubQMgr != null && brokerPubQMgr.Length > 0) {
                    if (tc.DebugEnabled) {
                        Tr.Debug(tc, "Using Topic defined Publish QueueManager : " + brokerPubQMgr);
                    }
                    publisherInfo_.BrokerPublishQueueManagerName = brokerPubQMgr;
                }
            }

            // The broker queue manager name comes from the connection. When that name is null or
            // empty, it becomes the session's own queue manager name, which leads to the same-name
            // branch below.
            String brokerQMgr = session_.Connection.BrokerQueueManager;

            if (brokerQMgr == null || brokerQMgr.Length < 1) {
                brokerQMgr = session_.QueueManager.Name;
            }

            // A separate queue manager connection is used only when the broker is elsewhere; it is
            // created once and then reused by later publishes.
            // The names are compared exactly, so they differ even when only the case differs.
            if (!brokerQMgr.Equals(session_.QueueManager.Name)) {
                // If an earlier setup made a separate broker queue manager object (one that is not
                // the session's own), that object is carried over. Otherwise a new one is created
                // by the connection for the broker queue manager name.
                if (previousInfo.BrokerQMgr != null
                        && previousInfo.BrokerQMgr != session_.QueueManager) {
                    publisherInfo_.BrokerQMgr = previousInfo.BrokerQMgr;
                } else {
                    publisherInfo_.BrokerQMgr =
                        session_.Connection.CreateQueueManager(brokerQMgr);
                }
            } else {
                // Same name as the session's queue manager: publishes go through the session's own
                // queue manager, and Close leaves it connected.
                publisherInfo_.BrokerQMgr = session_.QueueManager;
            }

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "SetPubSub() : BrokerPublishQueueName = " +
                              publisherInfo_.BrokerPublishQueueName);
                Tr.Debug(tc, "SetPubSub() : BrokerPublishQueueManagerName = " +
                              publisherInfo_.BrokerPublishQueueManagerName);
                Tr.Debug(tc, "SetPubSub() : BrokerQMgr = " +
                              publisherInfo_.BrokerQMgr);
            }

			if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetPubSub()");
        }



        // Protected  Constructors
        // ------------------------------------------------------------------
        internal WmqMessageProducer(ProviderDestination d,
                                    WmqSession s,
                                    XmsPropertyContext propContext)
                                    : base(propContext){
            // Stores the session, checks validity, picks the starting mode from the destination,
            // and then writes the initial producer settings into the property context.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");

            session_ = s;                       // the owning session
            CheckProducerValidity();

            // A queue destination starts in point-to-point mode and a topic destination starts in
            // publish/subscribe mode. A destination that is neither sets no mode. A null
            // destination marks the producer as unidentified.
            if(d != null) {
                destination_ = d;

                /* Default the Producer type from the destination */
                if (d.IsQueue) {
                    SetPTP(d);
                } else if (d.IsTopic) {
                    SetPubSub(d);
                }
            } else {
                unidentifiedProducer_ = true;
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "ctor(): unidentifiedProducer_ = true. No destination " +
                        "associated with this producer at creation time.");
                }
            }

            // The initial settings are stored under these property names. Delivery mode is stored
            // as the integer value of the DeliveryMode enum.
            SetIntProperty("deliveryMode", (int) deliveryMode_);
            SetIntProperty("priority", priority_);
            SetBooleanProperty("XMSC_DISABLE_MSG_TS", disableMsgTimeStamp_);
            SetBooleanProperty("XMSC_DISABLE_MSG_ID", disableMsgID_);
            SetLongProperty("timeToLive", timeToLive_);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor()");
        }

        internal bool IsClosed {
            // Plain view of closed_ with tracing around it. CheckProducerValidity uses it to
            // reject calls on a closed producer.
            get {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "IsClosed()");
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "IsClosed() : return value = " + closed_);
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsClosed()");
                return closed_;
            }
        }

        /**
         * Convert a message that was not created with this provider to the
         * provider's message class. This function will convert
         * the messages supplied by XMS clients.
         *
         * @returns a WmqMessage derived type.
         *
         * @param msg is the message to be sent.
         */
        private WmqMessage ConvertMessageToSend(
                ProviderMessage msg) {

            // Builds a WmqMessage from another provider's message. The body type is found by
            // testing text, bytes, stream, map and object in that order, and the first match wins.
            // The body is copied first, then ten JMS header fields, then every user property.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ConvertMessageToSend()");

            WmqMessage mqMessage = null;

            // optimization, if the msg is the same as what we are looking for it
            // will already be.
            if (!(msg is WmqMessage)) {

                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "ConvertMessageToSend() : " +
                                "Supplied message to producer not of expected type : " + msg.GetType());
                }
                // This sort of construct is made for each message type unless it is a
                // message type that cast directly to WmqMessage. This prevents us from
                // trying to incorrect typed messages to types.
                if (msg is ProviderTextMessage) {
                    if (tc.DebugEnabled) {
                            Tr.Debug(tc, "ConvertMessageToSend() : " +
                            "Converting ITextMessage to WmqTextMessage");
                    }

                    // Text body: the string read from the source becomes the Text of the new
                    // WmqTextMessage.
                    mqMessage = new WmqTextMessage();
                    String text = ((ProviderTextMessage) msg).Text;

                    ((ProviderTextMessage) mqMessage).Text = text;
                }
                else if (msg is ProviderBytesMessage) {
                        if (tc.DebugEnabled) {
                        Tr.Debug(tc, "ConvertMessageToSend() : " +
                                    "Converting IBytesMessage to WmqBytesMessage");
                    }

                    // Bytes body: the value of the source's Bytes getter is set as the Bytes of
                    // the new WmqBytesMessage.
                    mqMessage = new WmqBytesMessage();
                    byte[] bytes = new byte[((ProviderBytesMessage)msg).Bytes.Length];

                    bytes = ((ProviderBytesMessage) msg).Bytes;

                    ((ProviderBytesMessage) mqMessage).Bytes = bytes;
                }
                else if (msg is IStreamMessage) {
                    if (tc.DebugEnabled) {
                        Tr.Debug(tc, "ConvertMessageToSend() : " +
                                    "Converting IStreamMessage to WmqStreamMessage");
                    }

                    // Reset rewinds the source stream so copying starts at its first item. The
                    // loop has no normal exit: the first exception from ReadObject or WriteObject
                    // ends the copy and is swallowed, and everything written before it is kept.
                    mqMessage = new WmqStreamMessage();
                    ((IStreamMessage) msg).Reset();

                    try {
                        while (true) {
                            ((IStreamMessage)mqMessage).WriteObject(
                            ((IStreamMessage) msg).ReadObject());
                        }
                    }  catch(Exception) {
					// Assumes reception of the expected EOF exception
                    }
                }
                else if (msg is IMapMessage) {
                    if (tc.DebugEnabled) {
                        Tr.Debug(tc, "ConvertMessageToSend() : " +
                                    "Converting IMapMessage to WmqMapMessage");
                    }

                    // Every name yielded by MapNames is read with GetObject and written with
                    // SetObject, so each entry keeps its value type.
                    mqMessage = new WmqMapMessage();
                    IEnumerator mapNames = ((IMapMessage) msg).MapNames;

                    while (mapNames.MoveNext()) {
                        string name = (string) mapNames.Current;
                        ((IMapMessage)mqMessage).SetObject(name,
                                                           ((IMapMessage) msg).GetObject(name));
                    }
                }
                else if (msg is IObjectMessage) {
                    if (tc.DebugEnabled) {
                        Tr.Debug(tc, "ConvertMessageToSend() : " +
                                    "Converting IObjectMessage to WmqObjectMessage");
                    }

                    // Object body: the source's Object value is assigned to the new message.
                    mqMessage = new WmqObjectMessage();
                    ((IObjectMessage)mqMessage).Object =
                        ((IObjectMessage) msg).Object;
                }
                else {
                    if (tc.DebugEnabled) {
                        Tr.Debug(tc, "ConvertMessageToSend() : " +
                                    "Creating new WmqMessage");
                    }
                    // An unrecognised message type becomes a plain WmqMessage with no body. Only
                    // the header fields and properties below carry over.
                    mqMessage = new WmqMessage();
                }

                // Header fields are copied after the body, including JMSMessageID, JMSTimestamp
                // and JMSRedelivered as they are on the source message.
                mqMessage.JMSCorrelationID = msg.JMSCorrelationID;
                mqMessage.JMSDeliveryMode = msg.JMSDeliveryMode;
                mqMessage.JMSDestinationAsString = msg.JMSDestinationAsString;
                mqMessage.JMSExpiration = msg.JMSExpiration;
                mqMessage.JMSMessageID = msg.JMSMessageID;
                mqMessage.JMSPriority = msg.JMSPriority;
                mqMessage.JMSRedelivered = msg.JMSRedelivered;
                mqMessage.JMSReplyToAsString = msg.JMSReplyToAsString;
                mqMessage.JMSTimestamp = msg.JMSTimestamp;
                mqMessage.JMSType = msg.JMSType;

                // Properties are copied through GetObjectProperty and SetObjectProperty, so each
                // property keeps its own value type.
                IEnumerator eNumerator = msg.PropertyNames;

                // traverse all of the properties in the original message
                // and set them in the return value.
                while (eNumerator.MoveNext()) {
                    string name = (string) eNumerator.Current;
                    mqMessage.SetObjectProperty(name, msg.GetObjectProperty(name));
                }

            }
            else {
                // simple cast, this message is what the producer expects.
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "ConvertMessageToSend() : " +
                                "Simple cast suffices");
                }
                mqMessage = (WmqMessage)msg;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ConvertMessageToSend()");

            return mqMessage;
        }


        private void SendPTP(ProviderDestination dest,
                             ProviderMessage msg) {

            // Point-to-point send. It prepares xmsMessage_, resets the shared wrapper, works out
            // RFH2 use, encoding and CCSID, builds the MQMessage, puts it, and on success writes
            // MQMD values back to the caller's message.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SendPTP()");

			try {
				// The null check comes before any cast or conversion, so a null message fails with
				// MP_MSG_NULL and never reaches ConvertMessageToSend.
				CheckNullMessageReference(msg, "SendPTP()");
				// The destination must be a WmqDestination. Any other type fails here with an
				// InvalidCastException, which the outer catch rethrows.
				WmqDestination queue = (WmqDestination) dest;

				// Keep the wrapper message - free up anything that needs it.
				if (msg is WmqMessage) {
					xmsMessage_ = (WmqMessage) msg;
				}
				else {
					xmsMessage_ = ConvertMessageToSend(msg);
				}

				// The wrapper is created on the first send, or when it no longer holds an
				// MQMessage. Otherwise it is cleared so data from the previous send doesn't leak
				// into this one.
				if (mqMessageWrapper_ == null
						|| mqMessageWrapper_.mqMessage == null) {
					mqMessageWrapper_ = new WmqMsg(new MQMessage(),
                                                   xmsPropertyContextInstance_);
				}
				else {
					mqMessageWrapper_.ClearMessageData();
				}

				// Now create the MQMessage version of the XMS Message.
				// This will usually include an RFH2 unless it is a
				// ProviderMessage to a native V5 application

                bool useRfh2 = true;

                // A targetClient property of 1 on the destination turns off the RFH2 header. Any
                // other value, including the default, keeps it.
                if (dest.GetIntProperty("targetClient") == 1) {
                            useRfh2 = false;
                }

                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "SendPTP() : RFH2 required = " + useRfh2);
                }

				// The encoding is set on the wrapper's MQMessage before CreateMQMessage builds the
				// message to put from it.
				int encoding = this.GetEncoding(msg, dest);
				mqMessageWrapper_.mqMessage.Encoding = encoding;

				if (tc.DebugEnabled) {
					Tr.Debug(tc, "SendPTP() : Encoding = " + encoding);
				}

                if (tc.DebugEnabled) {
					Tr.Debug(tc, "SendPTP() : JMSDestination = "
								 + queue.ToString());
				}

                // Specifying a body only ccsid overrides the XMS-Client one.
				int bodyCCSID = GetCharacterSet(msg, dest);

                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "SendPTP() : MQ ccsid for XMS-message-body-only = " +
                                  bodyCCSID);
                }

				// The arguments are the XMS message, the RFH2 flag, false, no directive text and
				// the body CCSID. The version 1 publish path passes true and a directive instead.
				mqMessageToPut_ = mqMessageWrapper_.CreateMQMessage(
                                    xmsMessage_, useRfh2, false, null,
                                    bodyCCSID);
				try {
					// Put options are rebuilt for every put, so a change to the session's
					// transaction state or to the Fiq setting takes effect on the next send.
					pmo_ = CreateMQPutMessageOptions();

                    // An unidentified producer puts by queue name and queue manager name through
                    // the session's queue manager. No handle is kept, so nothing has to be closed
                    // later.
                    if(unidentifiedProducer_) {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "SendPTP() : Unidentified producer. " +
										 "Isssuing MQPUT1.");
						}
							session_.QueueManager.Put(
							          queue.Name,
							          queue.QueueManagerName,
                                      mqMessageToPut_,
                                      pmo_);
					}
					else {
						if (tc.DebugEnabled) {
							Tr.Debug(tc, "SendPTP() : Identified producer. " +
										 "Isssuing MQPUT.");
						}
						// An identified producer opens the queue only when no handle exists or the
						// old one was closed. The open uses the destination's
						// XMSC_DESTINATION_NAME and XMSC_WMQ_QUEUE_MANAGER properties, and the
						// handle is then reused by later puts until Close.
						if ((mqQueue_ == null) || (!mqQueue_.IsOpen)) {
							// openOptions_ is reset to MQOO_OUTPUT before the fail-if-quiescing
							// bit is set or cleared, so no bits from an earlier open carry over.
							openOptions_ = MQC.MQOO_OUTPUT;
							// If Fiq is enabled, set it on for opening the queue.
							if  (session_.Connection.Fiq == XMSC.WMQ_FIQ_YES)
							{
								openOptions_ |=
								            MQC.MQOO_FAIL_IF_QUIESCING;
							}
							else
							{
								openOptions_ &=
								            ~MQC.MQOO_FAIL_IF_QUIESCING;
							}

                            String destName = dest.GetStringProperty("XMSC_DESTINATION_NAME");
                            String targetQMgr = dest.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");

                            mqQueue_ =
                                 session_.QueueManager.AccessQueue(destName,
                                                                   openOptions_,
                                                                   targetQMgr,
                                                                   null,
                                                                   null);
						}
						mqQueue_.Put(mqMessageToPut_, pmo_);
					}
				}
				catch (MQException mqEx) {

                    // Mapping of MQ reason codes to exceptions: Q_DELETED becomes the
                    // temporary-queue-deleted InvalidDestinationException; UNKNOWN_OBJECT_NAME
                    // becomes InvalidDestinationException; Q_FULL, OBJECT_CHANGED, PUT_INHIBITED
                    // and HOBJ_ERROR become IllegalStateException; MD_ERROR and HEADER_ERROR
                    // become MessageFormatException; any other code becomes the generic send
                    // failure. Each helper throws, so the header write-back after this block is
                    // skipped.
                    if (mqEx.ReasonCode == MQC.MQRC_Q_DELETED) {
                        ThrowTempQClosedOrDeleted(
                                new Object[]{mqQueue_,
									         "WmqMessageProducer.SendPTP"},
				                mqEx);
                    }
                    else if (mqEx.ReasonCode ==
                             MQC.MQRC_UNKNOWN_OBJECT_NAME) {
						ThrowInvalidDestinationException(
						        new Object[]{mqEx,
							                 "WmqMessageProducer.SendPTP"},
						        mqEx);
					}

					else if ((mqEx.ReasonCode ==
					            MQC.MQRC_Q_FULL)
							|| (mqEx.ReasonCode ==
							    MQC.MQRC_OBJECT_CHANGED)
							|| (mqEx.ReasonCode ==
							    MQC.MQRC_PUT_INHIBITED)
							|| (mqEx.ReasonCode ==
							    MQC.MQRC_HOBJ_ERROR)) {
						ThrowIllegalStateException(
						        new Object[]{mqEx,
							                 "WmqMessageProducer.SendPTP"},
						        mqEx);
					}
					else if ((mqEx.ReasonCode ==
					            MQC.MQRC_MD_ERROR)
								|| (mqEx.ReasonCode ==
									MQC.MQRC_HEADER_ERROR)) {
						ThrowMessageFormatException(
						        new Object[]{mqEx,
							                 "WmqMessageProducer.SendPTP"},
						        mqEx);
					}
					else {
						ThrowGenericException(
						        new Object[]{mqEx,
							                 "WmqMessageProducer.SendPTP"},
						        mqEx);
					}

				}

				// Keep the API messages' MQMD up-to-date
				mqMessageWrapper_.SetHeaderFromMQMD(msg, session_);
			}
			catch (Exception e) {
				// Every failure, including the XMS exceptions thrown above, is traced here and
				// rethrown. The finally block traces the method's exit on both the success path
				// and the failure path.
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "SendPTP(ProviderDestination, ProviderMessage) : " +
								 "Exception caught whilst sending a message");
					Tr.Exception(tc, e);
				}
				throw e;
			}
			finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "SendPTP()");
			}
        }


        private void SendPubSub(ProviderDestination dest,
                               ProviderMessage msg) {

            // Publish send. It checks the publish queue name, prepares the message, chooses the
            // header format from the broker version, decides whether to request a broker
            // acknowledgement, puts the message on the publish queue, and then may wait for the
            // broker's response.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SendPubSub()");

			// backupMsgType holds the MessageType while acknowledgement fields are set on the
			// reused MQMessage. It is restored after the put.
			int backupMsgType = -1;
			bool requestResponse = false;

            try {
            // The null check comes first, so a null message fails before the publish queue name or
            // broker version is looked at.
            CheckNullMessageReference(msg, "SendPubSub()");

            // For Publish/Subscribe FFDC purposes.
            if (publisherInfo_.BrokerPublishQueueName == null ||
               publisherInfo_.BrokerPublishQueueName.Length < 1)
            {
                // An empty or missing publish queue name ends the send with MP_PUBQ_NULL before
                // any message is built.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, " SendPubSub() via Exception " +
                                  "(BrokerPublishQueueName is invalid)");

                ThrowNullPubq(new Object[]{"WmqMessageProducer.SendPubSub()"}, null);
            }

			// Keep the user's XMS message - free up anything that needs it.
            // Either create an XMS copy or just use the original provided by
            // the user.
			if (msg is WmqMessage) {
				xmsMessage_ = (WmqMessage) msg;
			}
			else {
				xmsMessage_ = ConvertMessageToSend(msg);
			}

            // There is only one instance of the mqMessageWrapper class for this
            // WmqMessageProducer instance, so just clear its data to get a new MQMsg.
			if (mqMessageWrapper_ == null
						|| mqMessageWrapper_.mqMessage == null) {
				mqMessageWrapper_ = new WmqMsg(new MQMessage(),
                                               xmsPropertyContextInstance_);
			}
			else {
				mqMessageWrapper_.ClearMessageData();
			}

            // The encoding is looked up on topicSpec_ while the CCSID below is looked up on dest.
            // After Send with a topic destination, both refer to the same object.
            int encoding = this.GetEncoding(msg, topicSpec_);
            mqMessageWrapper_.mqMessage.Encoding = encoding;

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "SendPubSub() : Encoding = " + encoding);
                Tr.Debug(tc, "SendPubSub() : JMSDestination = " + topicSpec_);
            }

            // Specifying a body only ccsid overrides the XMS-Client one.
            int bodyCCSID = GetCharacterSet(msg, dest);

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "SendPubSub() : MQ ccsid for XMS-message-body-only = " +
                              bodyCCSID);
            }

            // A brokerVersion property on the topic overrides the connection-wide broker version.
            int topicBrokerVersion;
            if (topicSpec_.PropertyExists("brokerVersion")) {
                topicBrokerVersion =
                    topicSpec_.GetIntProperty("brokerVersion");
            }
            else {
                topicBrokerVersion =
                    session_.Connection.BrokerVersion;
            }

            // Version 2 broker: the topic name and connection id are stored on the wrapper before
            // CreateMQMessage builds an RFH2 message, and the format is then set to
            // MQFMT_RF_HEADER_2.
            if (topicBrokerVersion == WMQConstants.WMQ_BROKER_V2) {

                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "SendPubSub() : " +
                                  "Broker version v2.");
                }

                mqMessageWrapper_.psTopic = topicSpec_.Name;
                mqMessageWrapper_.connectionID = session_.Connection.ConnectionID;

                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "SendPubSub() : <psc> folder : psTopic = " +
                                  mqMessageWrapper_.psTopic);
                    Tr.Debug(tc, "SendPubSub() : <psc> folder : connectionID = " +
                                  mqMessageWrapper_.connectionID);
                }

                mqMessageToPut_ = mqMessageWrapper_.CreateMQMessage(
                      xmsMessage_, true, false, null, bodyCCSID);
                mqMessageToPut_.Format = MQC.MQFMT_RF_HEADER_2;
            }
            else if (topicBrokerVersion == WMQConstants.WMQ_BROKER_V1) {

                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "SendPubSub() : " +
                                  "Broker version v1.");
                }

                // Version 1 broker: the connection id is UTF-8 encoded, turned to hex, and put in
                // a directive passed through the RFH header. For topic a/b the directive ends with
                // "MQPSCommand Publish MQPSTopic a/b MQPSPubOpts NoReg".
                byte[] connIDBtBuf = System.Text.Encoding.UTF8.GetBytes(
                        session_.Connection.ConnectionID);
                string cmd = "UNIQUE_CONNECTION_ID " +
                        WMQXMSUtil.BytesToHex(connIDBtBuf) +
                        " " +
                        PUBLISH_CMD_PREFIX +
                        topicSpec_.Name +
                        " MQPSPubOpts NoReg";
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "SendPubSub() : directive = " +
                                  cmd);
                }

                // The directives are passed as part of the RFH header.
                mqMessageToPut_ = mqMessageWrapper_.CreateMQMessage(
                      xmsMessage_, true, true, cmd, bodyCCSID);
                // A version 1 publish uses the MQFMT_RF_HEADER format and MQMD version 1.
                mqMessageToPut_.Format = MQC.MQFMT_RF_HEADER;
                mqMessageToPut_.Version = MQC.MQMD_VERSION_1;
            }
            else {
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "SendPubSub() : Unexpected broker version. " +
                                  "Value found = " + topicBrokerVersion);
                }
                // Any other broker version value throws INVALID_VALUE with the property name and
                // the value found, so nothing is put.
                ThrowInvalidValue(
                    new Object[] {
                        "BrokerVersion",
                        topicBrokerVersion});
            } // Broker Version == 0 or 1?

            // ********** Broker Acknowledge ********** {

            // For the first publish message, request a broker response
            // (broker generating some kind of masking msg of its own,
            // either "ok" or "exception" type) so that we can be sure that we
            // are communicating with version 5.2 or greater brokers.
            //
            // Also, request a broker response for every N publish response request
            // interval (N messages) got from the connection.

			if (firstMessage_ && !session_.Transacted) {
				// Decision table: the first message in a non-transacted session requests an
				// acknowledgement. A later message requests one only when the session has a
				// positive response interval and RequestResponse returns true. A first message in
				// a transacted session requests none.
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "SendPubSub() : First message on " +
                                  "publisher. Request acknowledge.");
				}
				requestResponse = true;
            }
			else if (!firstMessage_ && session_.ResponseInterval > 0 &&
                     session_.RequestResponse()) {

				if (tc.DebugEnabled) {
					Tr.Debug(tc, "SendPubSub() : Request acknowledge.");
				}
				requestResponse = true;
            }

            // If user has specified the reply to queue, don't request
            // broker response.
            if (mqMessageToPut_.Report != 0) {
                // A nonzero Report means the message already asks for MQ reports. The
                // acknowledgement request is then dropped even when it was chosen above.
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "SendPubSub() : Not Requesting acknowledge.");
                }
                requestResponse = false;
            }

            // With a request, the message asks for positive and negative action notifications,
            // sent to SYSTEM.JMS.REPORT.QUEUE with an empty reply queue manager name. Without a
            // request and with Report still MQRO_NONE, the message type becomes datagram.
            if (requestResponse) {

                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "Requesting a broker response");
                }

                // Back-up the message type.
                backupMsgType = mqMessageToPut_.MessageType;
                // Set the MQMD for the request
                mqMessageToPut_.Report = MQC.MQRO_PAN | MQC.MQRO_NAN;
                mqMessageToPut_.ReplyToQueueName = "SYSTEM.JMS.REPORT.QUEUE";
                mqMessageToPut_.ReplyToQueueManagerName = "";
			}
            else if (mqMessageToPut_.Report == MQC.MQRO_NONE) {
                // if message type is still default from user,
                // and report is still default, change it
                mqMessageToPut_.MessageType = MQC.MQMT_DATAGRAM;
			}

			// ******** Broker Acknowledge ********** }
			/*
			 * ******** Checks for Real == CorrelId ******* {
			 *
			 * Add the user's sessionname as Cor-Id
			 * So that publish and subscribe will work with real JMS also
			 */

			if (session_.SessionName != null &&
			        xmsMessage_.JMSCorrelationID == null) {
				// The session name becomes the correlation ID only when the caller left
				// JMSCorrelationID null. A correlation ID set by the caller is kept.
				if (tc.DebugEnabled) {
					Tr.Bytes(tc, session_.SessionName, 0,
					            session_.SessionName.Length,
							    "SendPubSub() : Setting corredId to identify the session.");
				}
				mqMessageToPut_.CorrelationId = session_.SessionName;
			}
			// ******** Checks for Real == CorrelId ******* }

			// ******** Finally Put Message ********* {
			try {
				// Put options are rebuilt here for the same reason as in the point-to-point path.
				pmo_ = CreateMQPutMessageOptions();

                // The publish queue is accessed once and reopened only
                // if it has been closed.
                if ((mqPubQ_ == null) || (!mqPubQ_.IsOpen)) {
						// The publish queue is opened on the broker queue manager chosen in
						// SetPubSub, using the publish queue name and queue manager name in
						// publisherInfo_. The same fail-if-quiescing rule as the queue path
						// applies.
						openOptions_ = MQC.MQOO_OUTPUT;
						// If Fiq is enabled, set it on for opening the queue.
						if  (session_.Connection.Fiq == XMSC.WMQ_FIQ_YES)
						{
							openOptions_ |=
						            MQC.MQOO_FAIL_IF_QUIESCING;
						}
						else
						{
							openOptions_ &=
						            ~MQC.MQOO_FAIL_IF_QUIESCING;
						}

						mqPubQ_ = publisherInfo_.BrokerQMgr.AccessQueue(
						                publisherInfo_.BrokerPublishQueueName,
										openOptions_,
										publisherInfo_.BrokerPublishQueueManagerName,
                                        null,
                                        null);
					}

                    mqPubQ_.Put(mqMessageToPut_, pmo_);
			}
			catch (MQException mqEx) {
				// Every MQ failure on open or put becomes the generic send failure. No per-reason
				// mapping is done here, unlike the point-to-point path.
				ThrowGenericException(
				        new Object[]{mqEx,
					                 "WmqMessageProducer.SendPubSub"},
				        mqEx);
			}

            if (requestResponse) {
                // Only non-first requests are recorded in the session, as the send time and the
                // MessageId from the put, for later matching. The first message's response is
                // fetched right below instead.
                if (!firstMessage_) {
                    // If not in the first message, remember the message id
                    // and the time that the message was sent, for future analysis
                    // of broker response.
				    session_.ResponseRequested(Time.CurrentTimeMillis(),
                                               mqMessageToPut_.MessageId);
                }
				// The MQMD fields changed for the acknowledgement are restored before
				// SetHeaderFromMQMD copies the MQMD back onto the caller's message.
				mqMessageToPut_.MessageType = backupMsgType;
				mqMessageToPut_.Report = MQC.MQRO_NONE;
				mqMessageToPut_.ReplyToQueueName = "";
				mqMessageToPut_.ReplyToQueueManagerName = "";
			}

            // Keep the API messages' MQMD up-to-date
            mqMessageWrapper_.SetHeaderFromMQMD(msg, session_);

            // The broker response is read when the first message requested it, or whenever the
            // session's CheckForResponse is set. firstMessage_ is cleared only here, so a first
            // message that skipped the request (transacted, or Report already set) leaves the next
            // publish still treated as first.
            if ((firstMessage_ && requestResponse) ||
                session_.CheckForResponse)
            {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, "SendPubSub() : Checking for a broker response");
				}

				session_.GetBrokerResponse(
                              mqMessageToPut_, firstMessage_);
                if (firstMessage_)
                {
                    firstMessage_ = false;
                }
			}
            // ******** Finally Put Message ********* }

			return;
			} finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "SendPubSub()");
			}
        }

        // Public Methods of IMessageProducer
        // ---------------------------------------------------

        public void Close() {

            // Closes whichever queue handles are open, disconnects a broker queue manager that
            // differs from the session's own, and then marks the producer closed.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Close()");

            // If any Close or Disconnect throws an MQException, closed_ stays false and the error
            // becomes the generic send failure. Handles already released stay released.
            try
            {
                // Send can switch modes, so any handle opened in either mode is closed here.
                if (mqQueue_ != null)
                {
                    if (mqQueue_.IsOpen)
                        mqQueue_.Close();

                    mqQueue_ = null;
                }
                if (mqPubQ_ != null)
                {
                    if (mqPubQ_.IsOpen)
                        mqPubQ_.Close();

                    mqPubQ_ = null;
                }

                // A broker queue manager connection made for this producer is ended with it.
                if (publisherInfo_.BrokerQMgr != null && publisherInfo_.BrokerQMgr != session_.QueueManager)
                {
                    publisherInfo_.BrokerQMgr.Disconnect();
                    publisherInfo_.BrokerQMgr = null;
                }

                closed_ = true;

            } catch (MQException mqEx) {
                ThrowGenericException(
                    new Object[]{mqEx,
                                 "WmqMessageProducer.Close"},
                    mqEx);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Close()");
        }

        public void Send(ProviderDestination dest,
                         ProviderMessage msg) {

            // Public entry for sending. The validity and asynchronous checks run before any mode
            // change, so a closed producer, or one in a started asynchronous session, changes no
            // state.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Send (ProviderDestination, ProviderMessage)");

            try {
                CheckProducerValidity();
                CheckAsynchronousDelivery("Send (ProviderDestination, ProviderMessage)");

                // The mode is re-chosen on every send from the destination passed in. For topics,
                // SetPubSub therefore rebuilds publisherInfo_ before each publish.
                if (dest.IsQueue) {
                    SetPTP(dest);
                    SendPTP(dest, msg);
                } else {
                    SetPubSub(dest);
                    SendPubSub(dest, msg);
                }

            } catch(Exception e) {
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "Send (ProviderDestination, ProviderMessage) : " +
                                 "Exception caught whilst sending a message");
                    Tr.Exception(tc, e);
                }
                throw e;
            } finally {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Send (ProviderDestination, ProviderMessage)");
            }
        }



        // Public Methods of IDisposable
        // ---------------------------------------------------
            // <summary>
            // Implements IDisposable.Dispose. Do not make this method virtual.
            // A derived class should not be able to override this method.
            // </summary>
        public void Dispose() {
            // Runs the disposing cleanup and then tells the garbage collector not to run a
            // finalizer for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

            // <summary>
            // Dispose(bool disposing) executes in two distinct scenarios.
            // If disposing equals true, the method has been called directly
            // or indirectly by a user's code. Managed and unmanaged resources
            // can be disposed.
            // If disposing equals false, the method has been called by the
            // runtime from inside the finalizer and you should not reference
            // other objects. Only unmanaged resources can be disposed.
            // </summary>
        private void Dispose(bool disposing) {
            // Nothing to do here, GC will do the clean up
        }


        // -------------------------------
        // Private methods
        // -------------------------------


        /// <summary>
        /// Retrieves the MQ CCSID to be used for the message body.
        /// </summary>
        private int GetCharacterSet(ProviderMessage msg,
                                    ProviderDestination dest) {

            // Precedence for the body CCSID: the message's JMS_IBM_Character_Set string, then the
            // destination's CCSID integer, then the connection's WmqCcsid. A result of 0 from any
            // source also falls back to the connection's value.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetCharacterSet()");

            object o = null;
            int mqCcsid = 0;

            try
            {
                // First priority is the per send option.
                if (msg.PropertyExists("JMS_IBM_Character_Set"))
                {
                    o = msg.GetStringProperty("JMS_IBM_Character_Set");
                }
                else if (dest.PropertyExists("CCSID"))
                {
                    o = dest.GetIntProperty("CCSID");
                }
                else
                {
                    mqCcsid = session_.Connection.WmqCcsid;
                }
                // Worked cases: a message property "1208" parses to 1208. A destination CCSID of 0
                // falls back to the connection's value. A non-numeric string makes Int32.Parse
                // throw, and the catch below returns the connection's value.
                if (o is int)
                {
                    mqCcsid = (int) o;
                }
                else if (o is String)
                {
                    mqCcsid = System.Int32.Parse((String) o);
                }
                else if (o is System.Text.Encoding)
                {
                    mqCcsid = WmqCcsid.GetMqCcsid((System.Text.Encoding) o);
                }

                // Found destination or found unidentified string of 0.
                if (mqCcsid == 0)
                {
                    mqCcsid = session_.Connection.WmqCcsid;
                }
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetCharacterSet() : mqCcsid = " + mqCcsid);
                }
            }
            catch (System.Exception)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetCharacterSet() : using default mqCcsid = " + mqCcsid);
                }
                mqCcsid = session_.Connection.WmqCcsid;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetCharacterSet()");
            }

            return mqCcsid;
        }


        /// <summary>
        /// Retrieves the WebSphere MQ encoding to be used when sending the
        /// message.
        /// </summary>
        /// <returns>The encoding to be used.</returns>
        private int GetEncoding(ProviderMessage msg,
                                     ProviderDestination dest) {
            // Precedence for the MQ encoding: the message's JMS_IBM_Encoding, then the
            // destination's encoding property, otherwise MQENC_NATIVE.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetEncoding()");

            object o = null;
            int mqEncoding = MQC.MQENC_NATIVE;

            try
            {
                // First get the per message option
                if (msg.PropertyExists("JMS_IBM_Encoding"))
                {
                    o = msg.GetIntProperty("JMS_IBM_Encoding");
                }
                else if (dest.PropertyExists("encoding"))
                {
                    o = dest.GetIntProperty("encoding");
                }

                // When neither property exists, o stays null and the final ToString call throws,
                // which the catch turns into MQENC_NATIVE. A value of 0 also becomes MQENC_NATIVE.
                if (o is int)
                {
                    mqEncoding = (int) o;
                }
                else if (o is String)
                {
                    mqEncoding = Int32.Parse((String) o);
                }
                else
                {
                    mqEncoding = Int32.Parse(o.ToString());
                }

                if (mqEncoding == 0)
                    mqEncoding = MQC.MQENC_NATIVE;

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetEncoding() : encoding = " + mqEncoding);
                }
            }
            catch (System.Exception)
            {
                mqEncoding = MQC.MQENC_NATIVE;
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetEncoding() : using default encoding = " + mqEncoding);
                }
            }
            finally {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetEncoding()");
            }

            return mqEncoding;
        }


        private MQPutMessageOptions CreateMQPutMessageOptions() {

            // Put options start at version 1 and are built from the connection and session state
            // at call time. Both send paths get new options this way for each put.
            MQPutMessageOptions pmoOpts = new MQPutMessageOptions();
            pmoOpts.Version = MQC.MQPMO_VERSION_1;

            // Has Fiq=true been set on the Connection.
            if (session_.Connection.Fiq == XMSC.WMQ_FIQ_YES) {
                pmoOpts.Options |= MQC.MQPMO_FAIL_IF_QUIESCING;
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "CreateMQPutMessageOptions : " +
                                  "FIQ behaviour : Yes");
                }
            }else {
                pmoOpts.Options &= ~MQC.MQPMO_FAIL_IF_QUIESCING;
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "CreateMQPutMessageOptions : " +
                                  "FIQ behaviour : No");
                }
            }

            // Is this Session transacted?
            if (session_.Transacted) {
                // Sync point bits are set as an exclusive pair. A transacted session puts under
                // sync point, so messages appear only when the session commits; a non-transacted
                // session explicitly puts outside sync point.
                pmoOpts.Options |= MQC.MQPMO_SYNCPOINT;
                pmoOpts.Options &= ~MQC.MQPMO_NO_SYNCPOINT;
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "CreateMQPutMessageOptions : " +
                                 "SYNCPOINT behaviour : Yes");
                }
            }
            else {
                pmoOpts.Options |= MQC.MQPMO_NO_SYNCPOINT;
                pmoOpts.Options &= ~MQC.MQPMO_SYNCPOINT;
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "CreateMQPutMessageOptions : " +
                                 "SYNCPOINT behaviour : No");
                }
            }

            // The command level is read from the session's queue manager, even when publishing
            // through a separate broker queue manager. The added option applies to queue puts as
            // well as publishes.
            if (session_.QueueManager.CommandLevel >=
                    MQC.MQCMDL_LEVEL_700) {
                // Set it to synchronous for Publish messages to make
                // sure that listeners are known on the broker before
                // sending any messages out.
                pmoOpts.Options |=
                        MQC.MQPMO_SYNC_RESPONSE;
            }

			return pmoOpts;
		}



		private void CheckProducerValidity() {
			// Throws PRODUCER_CLOSED after a successful Close. Send calls this first on every
			// call.
			if (IsClosed) {

				Exception e =
				    XMSErrUtil.NewException(
				        typeof(XMSException),
					    "PRODUCER_CLOSED_CWSMQ0080",
					    new Object[0], null, this, tc, null);

                 if (tc.DebugEnabled) {
                     Tr.Exception(tc, e);
                 }
                 throw e;
			}
		}



		private void CheckUnidentifiedProducer() {
			// Throws NO_DEST_SPECIFIED when the producer was created without a destination.
			if (unidentifiedProducer_) {
				Exception e =
				    XMSErrUtil.NewException(
				        typeof(XMSException),
					    "NO_DEST_SPECIFIED_ON_SEND_CWSMQ0083",
					    new Object[0], null, this, tc, null);

                if (tc.DebugEnabled) {
                    Tr.Exception(tc, e);
                }
                throw e;
			}
		}



		private void CheckIdentifiedProducer() {
			// Throws DEST_SPECIFIED when the producer was created with a destination.
			if (!unidentifiedProducer_) {
				Exception e =
				    XMSErrUtil.NewException(
				        typeof(XMSException),
					    "DEST_SPECIFIED_ON_SEND_CWSMQ0084",
					    new Object[0], null, this, tc, null);

                if (tc.DebugEnabled) {
                    Tr.Exception(tc, e);
                }
                throw e;
			}
		}



		private void CheckAsynchronousDelivery(String methodName) {
            // Check supplied Connection object for error conditions
			if (!session_.CallingFromOnMessage() &&
                    session_.IsAsynchronous &&
                    (session_.State==WmqSessionState.Started)) {
				if (tc.DebugEnabled) {
					Tr.Debug(tc, methodName + " : " +
                             "Can't send because the session is Asynchronous");
				}

                Exception e =
                    XMSErrUtil.NewException(
                        typeof(XMSException),
                        "SESSION_ASYNC_CWSMQ0064",
                        new Object[0], null, this, tc, null);

                if (tc.DebugEnabled) {
                    Tr.Exception(tc, e);
                }
                throw e;
            }
		}



		private void CheckNullMessageReference(ProviderMessage msg,
				String methodName) {

			// The caller's exit is traced before throwing. The message parameter names the method,
			// for example "WmqMessageProducer.SendPTP()".
			if (msg == null) {
				if (tc.EntryEnabled)
					Tr.Exit(tc, methodName + " via Exception "+
                                "(message to be sent is null)");

				Exception e =
				    XMSErrUtil.NewException(
				        typeof(XMSException),
				        "MP_MSG_NULL_CWSMQ0086",
				        new Object[]{"WmqMessageProducer."+methodName},
                        null, this, tc, null);

                if (tc.DebugEnabled) {
                    Tr.Exception(tc, e);
                }
                throw e;
			}
		}



		private void ThrowInvalidValue(Object[] messageParams) {

			// Throws INVALID_VALUE with the given parameters and never returns. In SendPubSub the
			// name and value of the bad setting are passed.
			Exception e =
			    XMSErrUtil.NewException(
			        typeof(XMSException), "INVALID_VALUE_CWSMQ0007",
			        messageParams, null, this, tc, null);

            if (tc.DebugEnabled) {
                Tr.Exception(tc, e);
            }
            throw e;
		}




		private void ThrowInvalidValue(Object[] messageParams,
				                              Exception caughtException,
                                              String probeId) {

			// Same exception key as the overload above, with the caught exception both passed to
			// the factory and set as LinkedException, plus a probe id.
			Exception e =
			    XMSErrUtil.NewException(
			        typeof(XMSException),
			        "INVALID_VALUE_CWSMQ0007",
			        messageParams, caughtException, this, tc, probeId);

			if (caughtException != null) {
                if (tc.DebugEnabled) {
                    Tr.Exception(tc, caughtException);
                }
				if (e is XMSException) {
					((XMSException) e).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) {
                Tr.Exception(tc, e);
            }
            throw e;
		}



		private void ThrowGenericException(Object[] messageParams,
				                                  Exception caughtException) {

			// Builds the SEND_FAILED exception. When an underlying exception is given, it is
			// traced and attached as LinkedException so callers can reach the MQ reason code.
			Exception e =
			    XMSErrUtil.NewException(
			        typeof(XMSException), "SEND_FAILED_CWSMQ0082",
			        messageParams, caughtException, this, tc, null);
			if (caughtException != null) {

				if (tc.DebugEnabled) {
                    Tr.Exception(tc, caughtException);
                }

				if (e is XMSException) {
					((XMSException) e).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) {
                Tr.Exception(tc, e);
            }
            throw e;
		}


        private void ThrowNullPubq(Object[] messageParams,
                                    String probeId) {

            // Raised when no broker publish queue name is set. Only the message parameters and the
            // probe id are passed, with no linked exception.
            Exception e =
                XMSErrUtil.NewException(
                    typeof(XMSException),"MP_PUBQ_NULL_CWSMQ0087",
                    messageParams, null, this, tc, probeId);

            if (tc.DebugEnabled) {
                Tr.Exception(tc, e);
            }
            throw e;
        }


		private void ThrowTempQClosedOrDeleted(Object[] messageParams,
				                                  Exception caughtException)
		{
			// Raises InvalidDestinationException with the temporary-queue-closed-or-deleted key.
			// SendPTP passes the current queue handle in the message parameters.
			Exception e =
			    XMSErrUtil.NewException(
			        typeof(InvalidDestinationException),
			        "TEMPQ_CLOSED_OR_DELETED_CWSMQ0089",
			        messageParams, caughtException, this, tc, null);
			if (caughtException != null) {

				if (tc.DebugEnabled) {
                    Tr.Exception(tc, caughtException);
                }

				if (e is XMSException) {
					((XMSException) e).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) {
                Tr.Exception(tc, e);
            }

            throw e;
		}


		private void ThrowInvalidDestinationException(
				Object[] messageParams, Exception caughtException) {

			// Raises InvalidDestinationException under the general SEND_FAILED key, linking the MQ
			// exception.
			Exception e =
			    XMSErrUtil.NewException(
			        typeof(InvalidDestinationException),
			        "SEND_FAILED_CWSMQ0082",
			        messageParams, caughtException, this, tc, null);
			if (caughtException != null) {

				if (tc.DebugEnabled) {
                    Tr.Exception(tc, caughtException);
                }

				if (e is XMSException) {
					((XMSException) e).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) {
                Tr.Exception(tc, e);
            }

            throw e;
		}



		private void ThrowIllegalStateException(
				Object[] messageParams, Exception caughtException)
		{
			// Raises IllegalStateException under SEND_FAILED for queue states that block the put,
			// linking the MQ exception.
			Exception e =
			    XMSErrUtil.NewException(
			        typeof(IllegalStateException),
			        "SEND_FAILED_CWSMQ0082",
			        messageParams, caughtException, this, tc, null);
			if (caughtException != null) {

				if (tc.DebugEnabled) {
                    Tr.Exception(tc, caughtException);
                }

				if (e is XMSException) {
					((XMSException) e).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) {
                Tr.Exception(tc, e);
            }

            throw e;
		}



		private void ThrowMessageFormatException(
				Object[] messageParams, Exception caughtException)
		{
			// Raises MessageFormatException under SEND_FAILED for MQMD or header errors, linking
			// the MQ exception.
			Exception e =
			    XMSErrUtil.NewException(
			        typeof(MessageFormatException),
			        "SEND_FAILED_CWSMQ0082",
			        messageParams, caughtException, this, tc, null);
			if (caughtException != null) {

				if (tc.DebugEnabled) {
                    Tr.Exception(tc, caughtException);
                }

				if (e is XMSException) {
					((XMSException) e).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) {
                Tr.Exception(tc, e);
            }

            throw e;
		}
    }
}
