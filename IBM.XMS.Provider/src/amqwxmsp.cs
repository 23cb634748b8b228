using System;
using System.Collections;

namespace IBM.XMS.Provider
{
    public abstract class ProviderFactoryFactory
    {
        /// <summary>
        /// Public mutable statics shared by every caller in the process; whoever assigns them
        /// decides which provider all lookups through these fields reach.
        /// </summary>
        public static ProviderMessageFactory providerMessageFactory;
        public static ProviderMatchSpace providerMatchspace;
        public static ProviderXmsFactory providerXmsFactory;

        /// <summary>
        /// Each call is expected to return the same factory for the provider; the static fields
        /// above can hold the instances a provider publishes once at load time.
        /// </summary>
        public abstract ProviderMessageFactory MessageFactory { get; }

        /// <summary>
        /// Exposed as a method rather than a property, so an implementation may build a fresh match
        /// space on every call.
        /// </summary>
        public abstract ProviderMatchSpace MatchSpace();

        public abstract ProviderXmsFactory XmsFactory { get; }

        public abstract ProviderMetaData MetaData { get; }

        public abstract ProviderConnectionFactory CreateProviderConnectionFactory(XmsPropertyContext properties);

        /// <summary>
        /// destType takes PROVIDER_DESTINATION_TYPE_QUEUE (1) or PROVIDER_DESTINATION_TYPE_TOPIC
        /// (2) from ProviderConstants; any other value has no defined meaning in this contract.
        /// </summary>
        public abstract ProviderDestination CreateProviderDestination(int destType, String name, XmsPropertyContext properties);
    }

    /**
  * The ProviderMessageFactory is used to build a provider-specific message.
  *
  * For a provider that is built against the JmsXXFactory interface, it is 
  * recommended that the following scheme be used to construct a provider 
  * Message :
  * - use the JmsXXXFactory to create an instance of the non-provider
  *   implementation.
  * - use the JmsXXXFactory to set all fields of the message.
  * - Create an empty provider implementation of this message with
  *   create() API.
  * - call copyFrom to populate the provider 
  *   message with from the non-provider implementation.
  */

    public interface ProviderMessageFactory
    {
        ProviderBytesMessage CreateBytesMessage(ProviderSession session);
        ProviderMapMessage CreateMapMessage(ProviderSession session);
        ProviderMessage CreateMessage(ProviderSession session);
        ProviderObjectMessage CreateObjectMessage(ProviderSession session);
        ProviderStreamMessage CreateStreamMessage(ProviderSession session);
        ProviderTextMessage CreateTextMessage(ProviderSession session);

        // Create a copy of the message using the session.
        ProviderMessage ConvertMessageUsingSession(ProviderMessage message, ProviderSession session);
    }


    /**
  * The MatchSpace interface allows the XMS Programming Model to determine if
  * a message received by the MDB has a destination that matches the
  * subscription for that MDB.
  * <p>
  * An instance of an object that implements this interface must be return by
  * method getMatchSpace in interface com.ibm.broker.services.mq.conn.XMSFactory.</p>
  */

    public interface ProviderMatchSpace
    {
        // Checks to see if a certain message matches the given query.
        //
        // The consumerContext is a provider's representation of the state of a
        // consumer at the time it is matched against this match space so as to
        // determine if the provider should deliver a message to it. The context
        // is instantiated by this match space by call to createConsumerContext.
        //
        // @param context The provider's representation of the state of the
        // @param topic The topic that the message was sent to
        // @param message The message to test
        //
        // @return true if the message matches.
        //
        bool DoesMessageMatch(System.Object consumerContext, String topic, ProviderMessage message);

        // Called to obtain the provider's representation of the state of a
        // consumer for the message delivery subscription established by a call
        // to MessageConsumer.setMessageListener.
        // <p>
        // The provider may use this state to include such things as the topic,
        // selector and noLocl of the Listener or a handle to the Listener itself.
        // 
        // @param The topic that this MDB is interested in. This may be null, if
        // consumer does not care about any topic.
        // @param The selector for messages that it this MDB is interested in. 
        // This may be empty (zero-length string) if there is no selector.
        // <p>
        // @return an opaque provider object representing the state of a consumer
        // of messages for the specified topic and selector.
        //
        System.Object CreateConsumerContext(String topic, String selector);
    }

    public interface ProviderConnection : XmsPropertyContext, XmsReadablePropertyContext
    {
        // Sets the exception listener.
        // <p>
        // There need not exist a 1-1 correspondence between native transport 
        // exceptions and connection listener calls. For example it is permissible
        // for a completion listener to cache a number of asynchronous exceptions
        // and return them all in one call to onException.
        //
        // @param exceptionListener the exception listener.
        // @throws XMSException if there is an internal error.
        //
        ProviderExceptionListener ExceptionListener { set; }

        /// <summary>
        /// ackMode is set once here for the session; Commit and Rollback on the session act on the
        /// work done under it.
        /// </summary>
        ProviderSession CreateSession(XmsPropertyContext properties, AcknowledgeMode ackMode);

        void Start();

        void Stop();

        void Close();
    }


    public interface ProviderConnectionFactory : XmsPropertyContext, XmsReadablePropertyContext
    {
        /**
    * Creates a provider level connection object that represents the physical
    * connection to a provider.
    *
    * @param properties Properties to configure the connection
    *
    * @return a provider level connection object
    *
    * @exception XMSException If a provider connection can not be created
    */
        ProviderConnection CreateProviderConnection(XmsPropertyContext properties);
    }

    public abstract class ProviderConstants
    {
        /// <summary>
        /// The queue and topic codes are compile-time constants, so their values are baked into
        /// every assembly that uses them; changing them means rebuilding all callers as well.
        /// </summary>
        public const int PROVIDER_DESTINATION_TYPE_QUEUE = 1;
        public const int PROVIDER_DESTINATION_TYPE_TOPIC = 2;
        /// <summary>
        /// These names are property keys, matched as strings when a provider reports or reads its
        /// capabilities, so the exact spelling is part of the contract.
        /// </summary>
        public static readonly String PROVIDER_BATCH_SIZE = "PROVIDER_BATCH_SIZE";
        public static readonly String PROVIDER_SYNC_CONSUMER_SUPPORTED = "PROVIDER_SYNC_CONSUMER_SUPPORTED";
        public static readonly String PROVIDER_CONSUMER_CACHE_ASYNC_MESSAGES = "PROVIDER_CONSUMER_CACHE_ASYNC_MESSAGES";
        public static readonly String PROVIDER_DESTINATION_TYPE = "PROVIDER_DESTINATION_TYPE";

        /// <summary>
        /// Declared static readonly instead of const, so unlike the queue and topic codes it cannot
        /// be used as a case label in a switch.
        /// </summary>
        public static readonly int PROVIDER_DESTINATION_TYPE_UNKNOWN = -1;
    }

    public interface ProviderDestination : XmsPropertyContext, XmsReadablePropertyContext
    {
        String Name
        {
            get;
        }

        bool IsQueue
        {
            get;
        }

        bool IsTopic
        {
            get;
        }

        bool IsTemporary
        {
            get;
        }

        /// <summary>
        /// The URI form is the string used for destinations in message headers such as
        /// JMSDestinationAsString.
        /// </summary>
        string ToURI();

        /// <summary>
        /// Applies to temporary destinations, as reported by IsTemporary.
        /// </summary>
        void Delete();
    }

    public interface ProviderExceptionListener
    {
        /// <summary>
        /// connectionBroken tells the listener whether the connection is lost for good or only a
        /// recoverable error occurred.
        /// </summary>
        void OnException(XMSException exception,
                         bool connectionBroken);
    }

    public interface ProviderMapMessage : ProviderMessage, XmsPropertyContext, XmsReadablePropertyContext
    {
        /// <summary>
        /// Yields the names of the map entries; GetObject and ItemExists look entries up by those
        /// same names.
        /// </summary>
        IEnumerator MapNames { get; }

        Object GetObject(System.String name);

        void SetBoolean(System.String name, Boolean value);

        void SetByte(System.String name, Byte value);

        void SetShort(System.String name, Int16 value);

        void SetChar(System.String name, Char value);

        void SetInt(System.String name, Int32 value);

        void SetLong(System.String name, Int64 value);

        void SetFloat(System.String name, Single value);

        void SetDouble(System.String name, Double value);

        void SetString(System.String name, System.String value);

        void SetBytes(System.String name, Byte[] value);

        void SetBytes(System.String name, Byte[] value, Int32 offSet, Int32 length);

        void SetObject(System.String name, Object value);

        bool ItemExists(System.String name);
    }

    public interface ProviderMessage : XmsPropertyContext, XmsReadablePropertyContext
    {
        String JMSMessageID
        {
            get;
            set;
        }

        /// <summary>
        /// Both this property and JMSCorrelationID describe the correlation identifier, one as raw
        /// bytes and one as a string, so setting one affects what the other returns.
        /// </summary>
        Byte[] JMSCorrelationIDAsBytes
        {
            get;
            set;
        }

        String JMSCorrelationID
        {
            get;
            set;
        }

        /// <summary>
        /// Reply-to and destination travel as strings here, not as ProviderDestination objects, so
        /// the message does not keep a live destination.
        /// </summary>
        String JMSReplyToAsString
        {
            get;
            set;
        }

        String JMSDestinationAsString
        {
            get;
            set;
        }

        String JMSType
        {
            get;
            set;
        }

        /// <summary>
        /// Timestamp and expiration are held as 64-bit values; JMSExpiration works on the same time
        /// scale as JMSTimestamp.
        /// </summary>
        Int64 JMSTimestamp
        {
            get;
            set;
        }

        DeliveryMode JMSDeliveryMode
        {
            get;
            set;
        }

        Boolean JMSRedelivered
        {
            get;
            set;
        }

        Int64 JMSExpiration
        {
            get;
            set;
        }

        Int32 JMSPriority
        {
            get;
            set;
        }

        void RemoveProperty(String name);

        void ClearProperties();

        void ClearBody();
    }

    /**
    * The ProviderMessageConsumer interface is used to consume messages.
    *
    * @see javax.jms.MessageConsumer
    */
    public interface ProviderMessageConsumer : XmsPropertyContext, XmsReadablePropertyContext
    {
        /// <summary>
        /// Write-only: after a listener is set, messages are pushed to it, while Receive pulls them
        /// one at a time.
        /// </summary>
        ProviderMessageListener MessageListener { set; }

        /// <summary>
        /// The timeout is in the units the provider defines; the value given decides whether and
        /// how long the call waits before it returns without a message.
        /// </summary>
        ProviderMessage Receive(Int64 timeout);

        void Close();

        // Start or restart delivery of messages
        //
        // @param deliverImmediatedly true if we should deliver messages
        // immediately
        void Start(Boolean deliverImmediately);

        void Stop();

        /// <summary>
        /// Called for a message that is not to be delivered again, so the provider can move it out
        /// of the delivery path.
        /// </summary>
        void HandlePoisonMessage(ProviderMessage message);

        /// <summary>
        /// attempts counts the deliveries made so far; the answer decides whether the message goes
        /// back for redelivery or on to HandlePoisonMessage.
        /// </summary>
        Boolean ShouldMessageBeRequeued(Int32 attempts, ProviderMessage message);
    }

    public interface ProviderMessageListener
    {
        void OnMessage(ProviderMessage message);
    }

    /**
  * The ProviderMessageProducer interface is used to send messages to a destination.
  *
  * @see javax.jms.MessageProducer
  */

    public interface ProviderMessageProducer : XmsPropertyContext, XmsReadablePropertyContext
    {
        void Close();

        /**
      * Sends a message to a destination.
      *
      * @param destination The ProviderDestination to which to send this message.
      * @param msg The XMS message to send.
      *
      * @exception XMSException
      */
        void Send(ProviderDestination destination, ProviderMessage message);
    }

    /**
  * This class enables a client application to examine the contents
  * of a message without making an actual copy of the message.
  * This class provides the methods required for the JMS Session to 
  * do this inquiry into the message on behalf of the client. Unless
  * otherwise stated, this interface uses null to denote Java null.
  */

    // We need to create a MessageReferece for each message in order to 
    // address the situtation where one message is referenced multiple 
    // places.
    // Also many Queue and Topic arguments are just there to match other 
    // usages.If we get cross Q, Topic checks, something's wrong.
    //
    public interface ProviderMessageReference : ICloneable
    {
        /// <summary>
        /// The three levels describe how much of the message a reference holds; callers compare
        /// them against DataQuantity.
        /// </summary>
        int NO_DATA { get; }

        int HEADER_DATA { get; }

        int FULL_DATA { get; }

        // The Message may change during time, this is where the MatchSpace 
        // operations look at the message.
        ProviderMessage Message { get; }

        // This is the quantity of data stored on the ReferenceQueue for this
        // message reference.
        int DataQuantity { get; }

        // All the operations that the Reference Queue can perform on a 
        // message. The reference can either support the interface directly,
        // handling the messages itself or delegate these calls to the Jms 
        // Message implementation.

        // The flattened form of this message-reference shall be as follows:
        // &lt;class><data>
        // Where <class> a byte describing the reference class.
        // This is a design decision to enable the behaviours of certain
        // classes of reference to be changed in the future.
        // Reference Classes are:
        // 1) com.ibm.jms.properties.JmsMessageReference  class = 0x01
        //
        // <data> is class specific and defined in the implementing classes.
        //

        /**
      * Returns a flattened form of this message reference.
      *
      *  @returns the message reference in flattened form.
      *  @exception Exception.
      */
        Byte[] Flatten();

        /**
      * Returns a JmsMessageReference that has the same underlying message.
      *
      * @returns A copy of the current reference with a handle to the same
      *          message.
      */
        new Object Clone();
    }

    public interface ProviderMetaData
    {
        /// <summary>
        /// The major and minor numbers are reported separately from ProviderVersion so they can be
        /// compared as integers.
        /// </summary>
        int ProviderMajorVersion
        {
            get;
        }

        int ProviderMinorVersion
        {
            get;
        }

        String ProviderVersion
        {
            get;
        }

        String ProviderName
        {
            get;
        }

        /// <summary>
        /// Lists the JMSX property names this provider supports.
        /// </summary>
        IEnumerator JMSXPropertyNames
        {
            get;
        }

        String ConnectionTypeName
        {
            get;
        }
    }

    public interface ProviderBytesMessage : ProviderMessage, XmsPropertyContext, XmsReadablePropertyContext
    {
        Byte[] Bytes
        {
            set;
            get;
        }
    }

    public interface ProviderObjectMessage : ProviderMessage, XmsPropertyContext, XmsReadablePropertyContext
    {
        Byte[] SerializedObject
        {
            set;
            get;
        }
    }

    public interface ProviderPropertyContextCallback
    {
        /// <summary>
        /// The comment in the code says implementers must allow this set; the interface has no
        /// getter, so the context can only be pushed in.
        /// </summary>
        XmsPropertyContext ProviderPropertyContext { set; } // must allow set

    }

    public interface ProviderQueueBrowser : XmsPropertyContext, XmsReadablePropertyContext
    {
        /// <summary>
        /// Each call hands out an enumerator over the messages on the queue, which the browser
        /// reads without consuming them.
        /// </summary>
        IEnumerator Enumeration { get; }

        void Close();
    }

    /**
   * This interface represents the XMS session and operations that 
   * a provider must support.
   */

    public interface ProviderSession : XmsPropertyContext, XmsReadablePropertyContext
    {
        /**
      * Rollback any work done in this session
      *
      * @param fromOnMessage is the call coming from a onMessage callback?
      *
      * @exception XMSException
      *   - if the XMs implementation cannot rollback the session 
      *     due to an error in the underlying API.
      */
        void Rollback(Boolean fromOnMessage);

        /**
        * Creates a provider level producer object that represents a message 
        * producer.
        * <p>
        * Ordinarily, a provider connects to the provider when this method is 
        * called.
        *
        * @param destination The destination
        * @param propertyContext The property context
        *
        * @return A provider level producer object.
        *
        * @exception XMSException If a producer can not be created.
        */
        ProviderMessageProducer CreateProducer(ProviderDestination destination, XmsPropertyContext propertyContext);

        /**
        * Creates a provider level consumer object that represents a message 
        * consumer.
        * <p>
        * Ordinarily, a provider connects to the provider when this method is 
        * called.
        *
        * @param destination The destination
        * @param selector The selector
        * @param nolocal The noLocal value
        * @param propertyContext The property context
        *
        * @return A provider level consumer object.
        *
        * @exception XMSException If a consumer can not be created.
        */
        ProviderMessageConsumer CreateConsumer(ProviderDestination destination,
                                         String selector,
                                         bool nolocal,
                                         XmsPropertyContext propertyContext);

        /**
     * Creates a provider level durable consumer object that represents a durable
     * message consumer.
     * <p>
     * Ordinarily, a provider connects to the provider when this method is 
     * called.
     *
     * @param destination The destination
     * @param subscriptionName The subscriptionName
     * @param selector The selector
     * @param nolocal The noLocal value
     * @param propertyContext The property context
     *
     * @return A provider level consumer object.
     *
     * @exception XMSException If a durable consumer can not be created.
     */
        ProviderMessageConsumer CreateDurableSubscriber(ProviderDestination destination,
                                                  String subscriptionName,
                                                  String selector,
                                                  bool nolocal,
                                                  XmsPropertyContext propertyContext);

        /**
     * Creates a provider level queue browser object that implements the
     * requested selection criteria, value-added server mode and value-added
     * server options.
     *
     * @param destination the queue destination.
     * @param selector the message selection criteria. If this parameter is null
     * or is an empty string, no selection criteria is used.
     * @param exclusive the flag that indicates whether the code executes in
     * value-added server mode.
     * 
     * @exception XMSException Thrown if the queue browser can not be created.
     */
        ProviderQueueBrowser CreateBrowser(ProviderDestination destination,
                                     String selector,
                                     XmsPropertyContext propertyContext);

       /**
     * Creates a provider level temporary destination object that implements the
     * requested temporary destination type.
     *
     * @param temporary destination type
     *
     * @exception XMSException Thrown if the temporary destination can not be
     * created.
     */
        ProviderDestination CreateTemporaryDestination(int destType, XmsPropertyContext propertyContext);

        /**
      * Commits all work done in this session
      *
      * @exception XMSException
      *   - if the XMS implementation cannot commit the session or
      *     if it cannot commit due to an error in the underlying API.
      */
        void Commit(Boolean fromOnMessage);

        /**
      * Closes the session and releases any resources held by it
      *
      * @exception XMSException
      *   - if the XMS implementation encounters an error when closing
      *     the Session or if the MQ API returns an error when closing.
      */
        void Close();

        /*
    * Delete the subscription on a durable subscriber.
    *
    * @param subscriptionName A string identifier used to identify the
    *      durable subscriber.
    * @exception XMSException Thrown if an error occurs while trying
    *  to delete the durable subscriber.
    */
        void DeleteDurableSubscriber(String subscriptionName);

        // Create a message ID for a new message.
        String CreateMessageID();

        // Start the session
        void Start();

        // Stop message processing in this session
        // @exception XMSException
        //   - if the XMS implementation cannot stop the session or
        //     if it cannot stop due to an error in the underlying API.
        void Stop();

        // Get the URI from the given MR.
        String GetDestinationURI(Byte[] flatMR);
    }

    public interface ProviderStreamMessage : ProviderMessage, XmsPropertyContext, XmsReadablePropertyContext
    {
        ArrayList StreamData { get; }

        Object ReadObject();

        void Reset();

        void WriteObject(Object value);
    }

    public interface ProviderTextMessage : ProviderMessage, XmsPropertyContext, XmsReadablePropertyContext
    {
        String Text
        {
            set;
            get;
        }
    }

    /*
  * XmsFactory abstract class allows provider to specify their own XMS objects.
  * JMS Message Services interface.
  */

    public interface ProviderXmsFactory
    {
        /// <summary>
        /// These return client-level IDestination and IConnectionFactory objects, not provider
        /// objects; the factory that creates provider objects is ProviderFactoryFactory.
        /// </summary>
        IDestination CreateQueue(String name);
        IDestination CreateTopic(String name);
        IConnectionFactory CreateConnectionFactory();
        IDestination CreateDestination(String name);
    }
}
