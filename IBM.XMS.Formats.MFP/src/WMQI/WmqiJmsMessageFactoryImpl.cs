/*
 * Creates the message objects for each JMS body kind. The outbound creators build fresh messages
 * through the flag constructors, passing MfpConstants.CONSTRUCTOR_NO_OP. CreateInboundJmsMessage
 * instead wraps an existing WmqiMsgObject in the class that matches the given body type. Each
 * outbound creator catches MessageDecodeFailedException, writes a debug trace when enabled and
 * rethrows it wrapped in MessageCreateFailedException, so callers see a creation failure. The
 * inbound path wraps no exceptions and only traces entry, the body type and exit.
 */
using System;
using System.Diagnostics;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// The WmqiJmsMessageFactoryImpl class is used to create objects that
    /// implement the messages defined in the JMS Specification.
    /// </summary>
    sealed class WmqiJmsMessageFactoryImpl : JsJmsMessageFactory
    {
        // Trace
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiJmsMessageFactoryImpl),
                                                       "XmsFormats",
                                                       "IBM.XMS.NLS.CWSIFMessages");


        /// <summary>
        /// public IJsJmsMessage CreateJmsMessage() []
        /// </summary>
        public override IJsJmsMessage
        CreateJmsMessage()
        {
            // Only MessageDecodeFailedException is caught; any other exception from the
            // constructor passes through unwrapped.
            try
            {
                return new WmqiJmsMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
            }
            catch (MessageDecodeFailedException e)
            {
                // The guard means the trace string is only concatenated when debug tracing is
                // switched on.
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsMessage(): Exception caught " + e);
                }

                // The caught exception is handed to the new one, so its detail travels with the
                // creation failure.
                throw new MessageCreateFailedException(e);
            }
        }

        /// <summary>
        /// public IJsJmsBytesMessage CreateJmsBytesMessage() []
        /// </summary>
        public override IJsJmsBytesMessage
            CreateJmsBytesMessage()
        {
            try
            {
                // A bytes message made this way starts with a null body, because its flag
                // constructor calls ClearBody.
                return new WmqiJmsBytesMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsBytesMessage(): Exception caught " + e);
                }

                throw new MessageCreateFailedException(e);
            }
        }

        /// <summary>
        /// public IJsJmsMapMessage CreateJmsMapMessage() []
        /// </summary>
        public override IJsJmsMapMessage
        CreateJmsMapMessage()
        {
            try
            {
                // A map message made this way starts with an empty list in its body field and no
                // cached map, since its ClearBody resets both.
                return new WmqiJmsMapMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsMapMessage(): Exception caught " + e);
                }

                // Like the other create methods, this one wraps the decode exception
                // in a creation failure.
                throw new MessageCreateFailedException(e);
            }
        }

        /// <summary>
        /// public IJsJmsObjectMessage CreateJmsObjectMessage() []
        /// </summary>
        public override IJsJmsObjectMessage
            CreateJmsObjectMessage()
        {
            try
            {
                // An object message made this way starts with a null serialized body.
                return new WmqiJmsObjectMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsObjectMessage(): Exception caught " + e);
                }

                throw new MessageCreateFailedException(e);
            }
        }

        /// <summary>
        /// public IJsJmsStreamMessage CreateJmsStreamMessage() []
        /// </summary>
        public override IJsJmsStreamMessage
        CreateJmsStreamMessage()
        {
            try
            {
                // A stream message made this way starts with an empty body list and its read
                // position at zero, as its ClearBody also calls Reset.
                return new WmqiJmsStreamMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsStreamMessage(): Exception caught " + e);
                }

                throw new MessageCreateFailedException(e);
            }
        }

        /// <summary>
        /// public IJsJmsTextMessage CreateJmsTextMessage() []
        /// </summary>
        public override IJsJmsTextMessage
        CreateJmsTextMessage()
        {
            try
            {
                // A text message made this way starts with null text.
                return new WmqiJmsTextMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsTextMessage(): Exception caught " + e);
                }

                throw new MessageCreateFailedException(e);
            }
        }

        /// <summary>
        /// internal IJsJmsMessage CreateInboundJmsMessage(WmqiMsgObject jmo, JmsBodyType messageType) []
        /// </summary>
        internal IJsJmsMessage
        CreateInboundJmsMessage(
            WmqiMsgObject jmo,
            JmsBodyType messageType)
        {
            // Entry and exit traces share the EntryEnabled switch, so they appear in pairs.
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateInboundJmsMessage()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "CreateInboundJmsMessage(): messageType = " + messageType);
            }

            // Every switch branch assigns a message, so null is never returned.
            IJsJmsMessage newMessage = null;

            // Instantiate new message of correct type
            switch (messageType)
            {
                // Each branch only wraps jmo, and the chosen class decides which field of jmo is
                // read as the body, so messageType must describe how that object is laid out.
                case JmsBodyType.Bytes:
                    newMessage = new WmqiJmsBytesMessageImpl(jmo);
                    break;
                case JmsBodyType.Map:
                    newMessage = new WmqiJmsMapMessageImpl(jmo);
                    break;
                case JmsBodyType.Object:
                    newMessage = new WmqiJmsObjectMessageImpl(jmo);
                    break;
                case JmsBodyType.Stream:
                    newMessage = new WmqiJmsStreamMessageImpl(jmo);
                    break;
                case JmsBodyType.Text:
                    newMessage = new WmqiJmsTextMessageImpl(jmo);
                    break;
                // Any other body type falls back to the base message class rather than throwing.
                default:
                    newMessage = new WmqiJmsMessageImpl(jmo);
                    break;
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "CreateInboundJmsMessage()");
            }

            return newMessage;
        }
    }
}
