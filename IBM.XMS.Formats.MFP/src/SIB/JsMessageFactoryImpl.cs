/*
 * Turns raw message bytes into message objects by reading header fields and choosing which kind of
 * message to build. CreateInboundJsMessage wraps the bytes in a JsMsgObject using the header and
 * payload schemas. It then either hands JMS messages to a JMS factory or wraps other messages as
 * JsMessageImpl. That JMS factory is created lazily and held in a static field shared by all
 * instances. Restoring a message from a buffer is not supported.
 */
using System;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// Implementation of the JsMessageFactory interface.
    /// 
    /// Construction of new instances of JsMessages should not take place
    /// expect through methods on the factory class.
    /// </summary>
    sealed class JsMessageFactoryImpl : JsMessageFactory
    {
        /// <summary>
        /// Registered once in the static constructor; each trace call in the class checks its flags
        /// first.
        /// </summary>
        private static readonly TraceComponent tc;

        static JsMessageFactoryImpl()
        {
            tc = Tr.Register(typeof(JsMessageFactoryImpl), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");
        }

        // JMS factory instance
        static JsJmsMessageFactoryImpl jmsFactory_;

        // Lazy evaluation for JMS factory instance
        static JsJmsMessageFactoryImpl JmsFactoryInstance
        {
            get
            {
                // The factory is created on first access. If GetInstance throws, the exception
                // goes to FFDC and the field stays null, so this access returns null and a later
                // access tries again.
                if (jmsFactory_ == null)
                {
                    try
                    {
                        jmsFactory_ = (JsJmsMessageFactoryImpl)JsJmsMessageFactory.GetInstance(ConnectionType.WPM);
                    }
                    catch (Exception e)
                    {
                        FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.WPM.JsMessageFactoryImpl.JmsFactoryInstance", "XMS_MFP_10");
                    }
                }

                return jmsFactory_;
            }
        }

        /// <inheritdoc/>
        override public IJsMessage CreateInboundJsMessage(byte[] rawMessage,
                                                  int offset, int length)
        {
            // Delegates with a null connection, so the message is built with no comms connection.
            return CreateInboundJsMessage(rawMessage, offset, length, null);
        }

        /// <inheritdoc/>
        override public IJsMessage CreateInboundJsMessage(byte[] rawMessage,
                                                  int offset, int length, Object conn)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "CreateInboundJsMessage");

            ICommsConnection comms = null;

            if (conn != null)
            {
                try
                {
                    // A conn that is not an ICommsConnection makes this cast throw; the exception
                    // is passed to FFDC with the buffer details, comms stays null and parsing
                    // still goes ahead.
                    comms = (ICommsConnection)conn;
                }
                catch (Exception e)
                {
                    FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.Impl.JsMessageFactoryImpl.CreateInboundJsMessage", "XMS_MFP_56", this,
                    new object[] { MfpConstants.DM_BUFFER, rawMessage, offset, length, conn });
                }
            }

            // The bytes from offset for length are read through the header and payload schemas;
            // every later field read goes through this object.
            JsMsgObject jsMessage = new JsMsgObject(JsHdrAccess.schema,
                   JsPayloadAccess.schema, rawMessage, offset, length, comms);

            // A value of 1 leads to the message-type check, and any other value yields a plain
            // JsMessageImpl.
            if (jsMessage.GetChoiceField(10) == 1)
            {
                // We're looking for JMS messages
                if (((MessageType)jsMessage.GetField(6)) == MessageType.JMS)
                {
                    // This body type tells the JMS factory which kind of JMS message to build.
                    JmsBodyType formatType =
                      ((JmsBodyType)jsMessage.GetField(7));

                    return JmsFactoryInstance.CreateInboundJmsMessage(jsMessage, formatType);
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "CreateInboundJsMessage(): The only API " +
                        "message supported is JMS.");

                    // Any message type other than JMS on this path fails here, after the debug
                    // trace.
                    throw new System.InvalidOperationException();
                }
            }
            else // not an API message
            {
                return new JsMessageImpl(jsMessage);
            }
        }

        /// <inheritdoc/>
        override public IJsMessage RestoreJsMessage(byte[] buffer)
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "RestoreJsMessage()");

            if (tc.EntryEnabled) Tr.Exit(tc, "RestoreJsMessage()");
            // Only entry and exit are traced before this, so every call ends in
            // NotSupportedException.
            throw new System.NotSupportedException();

        }

    }
}
