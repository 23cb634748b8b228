using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    internal class XmsObjectMessageImpl : XmsMessageImpl, IObjectMessage
    {
        private static readonly TraceComponent tc = Tr.Register(
                       typeof(XmsObjectMessageImpl),
                       "XmsClientImpl",
                       "IBM.XMS.NLS.CWSMQMessages");

        /** 
		 * The byte message object backing the XMSByteMessageImpl object. 
		 */
        private byte[] messageBytes_;

        private IFormatter formatter_ = new BinaryFormatter();

        private object cachedDotNetObject = null;

        //casted message backing this xms message object            
        internal ProviderObjectMessage providerObjectMessage_;

        private string cachedObjectToString_;


        /** 
		 * Constructs an XMSObjectMessage object within the supplied XMSSession object. 
		 * 
		 * @param session The XMSSession object that creates XMSObjectMessage 
		 * objects. 
		 */
        public XmsObjectMessageImpl(XmsSessionImpl session)
            : base(session)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsObjectMessageImpl(session)");

            try
            {
                providerObjectMessage_ = (ProviderObjectMessage)ProviderMessage;

                /* 
				 * This must be correct for correct processing of 
				 * ClearBody 
				 * 
				 * This can not be done in init as ClearBody is an overridable method 
				 * and would be up-called if done. 
				 */
                messageType_ = XmsMessageImpl.MESSAGETYPE_OBJECT;

                messageBytes_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsObjectMessageImpl(session)");
            }
        } // XMSObjectMessageImpl Constructor


        /**
		 * Construct a new message of the required type.
		 * This constructor is used by XMSMessageConsumer when receiving an inbound asynchronous
		 * message.
		 * 
		 * @param connectionType
		 */
        public XmsObjectMessageImpl(string connectionType)
            : base(connectionType)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsObjectMessageImpl(connectionType)");

            try
            {
                providerObjectMessage_ = (ProviderObjectMessage)ProviderMessage;

                /* 
				 * This must be correct for correct processing of 
				 * ClearBody 
				 * 
				 * This can not be done in init as ClearBody is an overridable method 
				 * and would be up-called if done. 
				 */
                messageType_ = XmsMessageImpl.MESSAGETYPE_OBJECT;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsObjectMessageImpl(connectionType)");
            }
        } // XMSObjectMessageImpl Constructor



        public XmsObjectMessageImpl(XmsSessionImpl session, IFormatter formatter)
            : this(session)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsObjectMessageImpl(session,formatter)");

            try
            {
                /* 
				 * This must be correct for correct processing of 
				 * ClearBody 
				 * 
				 * This can not be done in init as ClearBody is an overridable method 
				 * and would be up-called if done. 
				 */
                messageType_ = XmsMessageImpl.MESSAGETYPE_OBJECT;

                formatter_ = formatter;

                messageBytes_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsObjectMessageImpl(session,formatter)");
            }

        } // XMSObjectMessageImpl Constructor

        /**
		 * Create an XmsObjectMessage from an inbound ProviderObjectMessage.
		 * Both message type and version are set as appropriate for 
		 * an XmsObjectMessage. (There should really be no overhead in the 
		 * setting of the messageType_ since it is an instance of the 
		 * interface type.) 
		 * 
		 * @param newMsg The backing ProviderObjectMessage.
		 * @param newSess The new session for this message.
		 */
        public XmsObjectMessageImpl(ProviderObjectMessage newMsg, XmsSessionImpl newSess, String connectionTypeName)
            : base(newMsg, newSess, connectionTypeName)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsObjectMessageImpl(newMsg,newSess,connectionTypeName)");


            try
            {
                providerObjectMessage_ = newMsg;
                messageType_ = XmsMessageImpl.MESSAGETYPE_OBJECT;
                messageBytes_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsObjectMessageImpl(newMsg,newSess,connectionTypeName)");
            }
        } // XMSObjectMessageImpl Constructor 

        /** 
		 * Constructs an Object message from the specified message as an argument. 
		 *  
		 * This is a ProviderMessage convenience function for converting a 
		 * message object from another provider to an XMSObjectMessage. 
		 *  
		 * @param objectMessage The original object message. 
		 */
        internal XmsObjectMessageImpl(XmsSessionImpl session, IObjectMessage objectMessage)
            : base(session, objectMessage)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsObjectMessageImpl(session,objectMessage)");

            try
            {
                providerObjectMessage_ = (ProviderObjectMessage)ProviderMessage;


                formatter_ = new BinaryFormatter();

                messageType_ = XmsMessageImpl.MESSAGETYPE_OBJECT;
                this.Object = objectMessage.Object;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsObjectMessageImpl(session,objectMessage)");
            }
        }


        #region IObjectMessage Members

        /**
		 * {@inheritDoc}
		 */
        public virtual byte[] GetObject()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetObject()");

            try
            {
                object obj = this.Object;
                byte[] bytes = obj as byte[];
                return (bytes != null || obj == null) ? bytes : providerObjectMessage_.SerializedObject;
            }
            catch (Exception xmsException)
            {
                throw xmsException;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetObject()");
            }
        }

        public virtual void SetObject(byte[] value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetObject()");

            try
            {
                CheckBodyWriteable("SetObject");
                if (value == null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "SetObject(): messageBytes_ explicitly being set to null");
                }
                else if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetObject(): messageBytes_ being set to non-null byte[] ref with length = " + value.Length);

                MemoryStream stream = new MemoryStream();
                formatter_.Serialize(stream, value);
                providerObjectMessage_.SerializedObject = stream.ToArray();

                cachedObjectToString_ = null;
            }
            catch (Exception ex)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, ex);

                throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException), "DESERIALIZATION_EXCEPTION_CWSMQ0146", new object[] { ex }, ex, this, tc, "XMSCC0053");
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetObject(value)");
            }
        }

        /**
		 * The object held in the body of this message, serialized with the
		 * formatter of this message.
		 */
        public object Object
        {
            get
            {
                object obj = null;
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "Object.get()");

                    byte[] serialized = providerObjectMessage_.SerializedObject;
                    if (serialized != null)
                    {
                        MemoryStream stream = new MemoryStream(serialized);
                        obj = formatter_.Deserialize(stream);
                    }
                }
                catch (Exception ex)
                {
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, ex);

                    throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException), "DESERIALIZATION_EXCEPTION_CWSMQ0146", new object[] { ex }, ex, this, tc, "XMSCC0053");
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "Object.get()");
                }
                return obj;
            }

            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Object.set()");

                try
                {
                    CheckBodyWriteable("Object.set()");

                    if (value != null && !value.GetType().IsSerializable)
                    {
                        throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException), "SERIALIZATION_EXCEPTION_CWSMQ0145", new object[1], null, this, tc, "XMSCC0053");
                    }

                    MemoryStream stream = new MemoryStream();
                    formatter_.Serialize(stream, value);
                    providerObjectMessage_.SerializedObject = stream.ToArray();

                    cachedObjectToString_ = null;
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "Object.set()");
                }
            }
        }


        #endregion


        /**
		 * Return a String representation of this message. 
		 * 
		 * @return an String representation of this message instance.
		 */
        public override String ToString()
        {
            String baseString = base.ToString();
            String returnString = null;

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ToString()");

            try
            {
                /* 
				 * The object stored may not be human-readable. Simply return its type. 
				 */

                if (cachedObjectToString_ == null)
                {
                    String objectStr = null;
                    Object obj = null;
                    try
                    {
                        obj = this.Object;
                    }
                    catch (Exception ex)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex);
                        throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException), "SERIALIZATION_EXCEPTION_CWSMQ0145", new object[1], null, this, tc, "XMSCC0053");
                    }
                    if (objectStr == null)
                    {
                        if (obj == null)
                        {
                            objectStr = "<null>";
                        }
                        else
                        {
                            objectStr = obj.GetType().ToString();
                        }
                    }
                    cachedObjectToString_ = objectStr;
                }

                returnString = baseString + "\n" + cachedObjectToString_;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ToString()");
            }

            return (returnString);
        } // ToString 

        /*
		 * This ProviderMessage method is used from XmsMessageImpl.createMessage. 
		 * 
		 * The returned ProviderMessage must have its stateful flag reset to allow repeated usage,
		 * and its connectionDependant field set to ProviderMessage.CONNECTION_DEPENDANT if it is to 
		 * be connection dependant (e.g. if it has the XMSC_USER_ID property set). 
		 * 
		 * A ProviderMessage is connection dependant if it contains a XMSC_USER_ID Property. This is what the JMS
		 * specification suggests, but mandates nothing.            
		 * 
		 * @return the backing XmsHdrMessage for this message.
		 */
        override protected ProviderMessage CreateProviderMessage(XmsSessionImpl session)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateProviderMessage(session)");

            try
            {
                //Use the ProviderFactoryFactory passed into the XMSsession at construction to 
                //ask for a ProviderObjectMessage and return it
                if (session != null)
                {
                    providerObjectMessage_ = providerMessageFactory_.CreateObjectMessage(session.ProviderSession);
                }
                else
                {
                    providerObjectMessage_ = providerMessageFactory_.CreateObjectMessage(null);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateProviderMessage(session)");
            }
            return providerObjectMessage_;
        } // createProviderMessage.
    }
}
