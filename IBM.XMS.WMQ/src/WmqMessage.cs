using System;
using System.Diagnostics;
using System.Collections;
using System.Text;

using IBM.XMS;
using IBM.XMS.Util;

using IBM.XMS.Provider;

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// This is the base class from which all WMQ messages derive. This class provides
    /// default implementations for most of the attributes and methods.
    /// </summary>
    internal class WmqMessage : WmqMessageBase, ProviderMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessage),
                                                      "WMQClient",
                                                      "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// This holds a WmqSession object (if any) associated with a XMS Connection object.
        /// This value is set (by WmqMessageConsumer::ReceiveNoWait()) when there is an attempt
        /// to use the convenience acknowledge() method. In that case, this object's
        /// Acknowledge() method checks this instance variable : if it's set, it checks
        /// whether the Acknowledge mode is Client-acknowledged and if so, it'll call
        /// the corresponding method in the WmqSession object.
        /// </summary>
        /// 
        protected WmqSession session_;
        protected bool bodyReadOnly_;

        public WmqMessage() : base()
        {
            if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "ctor()"); }

            if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "ctor()"); }
        }

        /// <summary>
        /// The set and get methods for the session_.
        /// </summary>
        /// 
        internal WmqSession Session
        {
            get
            {
                if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "Session.get()"); }
                if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "Session.get()"); }
                return this.session_;
            }

            set
            {
                if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "Session.set()"); }

                this.session_ = value;

                if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "Session.set()"); }
                return;
            }
        }

        internal bool BodyReadOnly
        {
            get
            {
                if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "BodyReadOnly.get()"); }

                if (Tr.IsDebugEnabled(tc)) { Tr.Debug(tc, "BodyReadOnly.get(): bodyReadOnly_ = " + bodyReadOnly_); }

                if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "BodyReadOnly.get()"); }
                return this.bodyReadOnly_;
            }

            set
            {
                if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "BodyReadOnly.set()"); }

                if (Tr.IsDebugEnabled(tc)) { Tr.Debug(tc, "BodyReadOnly.set(): Changing bodyReadOnly_ to " + value); }

                this.bodyReadOnly_ = value;

                if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "BodyReadOnly.set()"); }
                return;
            }
        }

        /// <summary>
        /// This is a convenience method for removing properties from a non-readonly Message.
        /// Only non-system properties may be removed. Removing system properties (prefix of JMSX)
        /// or odd names (starting with a X) will not result in an Exception, but will not change its
        /// value either.
        /// </summary>
        /// <param name="name">
        /// Non-null name of the property to retrieve the value of.
        /// </param>
        /// <exception cref="XMSException">
        /// If operation fails due to an internal XMS error.
        /// </exception>
        /// <exception cref="MessageNotWriteableException">
        /// If attempt to set properties when message is in read-only mode.
        /// </exception>
        /// <exception cref="IllegalOperationException">
        /// If name is an null string or zero-length.
        /// </exception>
        /// <remarks>
        /// If the property does not exist, then no exception is thrown.
        /// This operation does not affect the immutability of built-in JMS headers.
        /// </remarks>
        public void RemoveProperty(String name)
        {
            base.RemoveProperty(name);
        }

        /// <summary>
        /// A convenience method for requesting a brower confirm all messages received thus far for a destination.
        /// The request applies to browsers receiving non-persistent messages under a mode
        /// of XMSC.CLIENT_ACKNOWLEDGE. It's a helper function which in turns calls the called
        /// WmqSession.Acknowledge(). 
        /// </summary>
        /// <exception cref="XMSException">
        /// If the Acknowledge mode is not correct or the current session's acknowledge logic fails.
        /// </exception>
        public void Acknowledge()
        {
            if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "Acknowledge()"); }

            // Note: we need to passively handle the situation when a message does not belong
            // to this session. Return nothing here.
            if ((session_ == null) ||
                (session_.AcknowledgeMode != AcknowledgeMode.ClientAcknowledge))
            {
                if (Tr.IsDebugEnabled(tc)) { Tr.Debug(tc, "Acknowledge(): Return without doing anything"); }
            }
            else
            {
                if (Tr.IsDebugEnabled(tc)) { Tr.Debug(tc, "Acknowledge(): About to call session_._AcknowledgeInternal()"); }

                session_._AcknowledgeInternal();
            }

            if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "Acknowledge()"); }
        }

        /// <summary>
        /// Clears the message body. All other parts of the message are left untouched.
        /// </summary>
        /// <remarks>
        /// Clearing a message sets the state of its body to that as if it was newly constructed, e.g.:
        ///  Byte Messages: The bytes content is all cleared.
        /// </remarks>
        /// <exception cref="XMSException">
        /// If operation fails due to an internal XMS error.
        /// </exception>
        public virtual void ClearBody()
        {
            if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "ClearBody()"); }

            // Clearing makes the body writeable again, so write calls that CheckBodyWriteable
            // would have rejected succeed after ClearBody.
            this.bodyReadOnly_ = false;

            if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "ClearBody()"); }
        }

        /// <summary>
        /// This is a convenience method that is used by all message format classes 
        /// to check whether the body of the messages is writeable or not. If the
        /// body is read-only, it'll throw a new exception : MessageNotWriteableException.
        /// </summary>
        protected void CheckBodyWriteable(String callingMethodName)
        {
            // bodyReadOnly_ is the single flag for both modes: true means read-only (writes
            // throw), false means write-only (reads throw, see CheckBodyReadable).
            if (this.bodyReadOnly_)
            {
                throw XMSErrUtil.NewException(typeof(MessageNotWriteableException), "READ_ONLY_MESSAGE_BODY_CWSMQ0144",
                                              new Object[] { callingMethodName },
                                              null, this, tc);
            }
        }

        /// <summary>
        /// This is a convenience method that is used by all message format classes to check
        /// whether the body of the messages is readable or not. If the body is not read-only,
        /// it'll throw a new exception : MessageNotReadableException.
        /// </summary>
        protected void CheckBodyReadable(String callingMethodName)
        {
            // A body that is still writeable cannot be read; reads are allowed only once
            // bodyReadOnly_ is set.
            if (!(this.bodyReadOnly_))
            {
                throw XMSErrUtil.NewException(typeof(MessageNotReadableException), "WRITE_ONLY_MESSAGE_BODY_CWSMQ0107",
                                              new Object[] { callingMethodName },
                                              null, this, tc);
            }
        }

        /// <summary>
        /// This is a convenience method that can be used well for debugging purposes.
        /// </summary>
        public override String ToString()
        {
            // If an XMSException escapes below, cachedToString_ keeps the in-progress marker, so
            // that marker is what this and every later call returns.
            if (cachedToString_ == null)
            {
                try
                {
                    // The marker is stored before the dump is built, so a property getter that
                    // calls back into ToString while the dump is in progress gets the marker
                    // instead of recursing without end.
                    cachedToString_ = "TO_STRING_IN_PROGRESS";

                    StringBuilder buffer = new StringBuilder();

                    buffer.Append("\n  Message class: " + this.messageClass_);
                    buffer.Append("\n  Type:          " + this.JMSType);
                    buffer.Append("\n  DeliveryMode:  " + this.JMSDeliveryMode);
                    buffer.Append("\n  Expiration:    " + this.JMSExpiration);
                    buffer.Append("\n  Priority:      " + this.JMSPriority);
                    buffer.Append("\n  MessageID:     " + WMQXMSUtil.IdToString(this.JMSMessageIDAsBytes));
                    buffer.Append("\n  Timestamp:     " + this.JMSTimestamp);

                    // Unlike other attributes where there's a very low chance of exception during Get, ReplyTo and
                    // Destination make MQ calls to retrieve their values. These calls might result in an exception
                    // under certain conditions. Hence below, we make adequate modifications in debug trace to let the
                    // debugger know that the exception occurred but w/o throwing the exception to the user.
                    buffer.Append("\n  CorrelationID: " + this.JMSCorrelationID);

                    buffer.Append("\n  Destination:   ");
                    // Reading the destination can make a queue manager call and fail; the failure
                    // is traced and "null" is written so that a diagnostic dump never throws to
                    // the caller.
                    try
                    {
                        if (JMSDestinationAsString != null) buffer.Append(JMSDestinationAsString);
                    }
                    catch (Exception ex)
                    {
                        if (Tr.IsEntryEnabled(tc)) { Tr.Debug(tc, "Caught exception: " + ex); }
                        buffer.Append("null");
                    }

                    buffer.Append("\n  ReplyTo:       ");
                    // Same as for the destination: a failed read is written as "null" rather than
                    // being thrown.
                    try
                    {
                        if (JMSReplyToAsString != null) buffer.Append(JMSReplyToAsString);
                    }
                    catch (Exception ex)
                    {
                        if (Tr.IsEntryEnabled(tc)) { Tr.Debug(tc, "Caught exception: " + ex); }
                        buffer.Append("null");
                    }

                    buffer.Append("\n  Redelivered:   " + this.JMSRedelivered);

                    // Now add all the properties after removing delimiting
                    // sequences.
                    IEnumerator props;

                    // First add all the JMSX properties
                    props = this.PropertyNames;
                    // Properties are written in three passes over one enumerator: JMSX names
                    // first, then JMS_IBM names, then all the rest. A name matching neither prefix
                    // appears only in the last pass.
                    while (props.MoveNext())
                    {
                        String key = (String)props.Current;
                        if (key.StartsWith("JMSX"))
                        {
                            Object value = this.GetObjectProperty(key);
                            String v = "null";

                            if (value is byte[])
                            {
                                // Byte-array values are shown as UTF-8 text, so a value that is
                                // not valid UTF-8 is shown with replacement characters.
                                v = System.Text.Encoding.UTF8.GetString((byte[])value);
                            }
                            else
                            {
                                // A null property value throws NullReferenceException here; only
                                // XMSException is caught below, so that exception reaches the
                                // caller.
                                v = value.ToString();
                            }

                            buffer.Append("\n  " + key + ": " + v);
                        }
                    }

                    // Reset for the next loop
                    props.Reset();

                    // Then add all the JMS_IBM properties
                    while (props.MoveNext())
                    {
                        String key = (String)props.Current;
                        if (key.StartsWith("JMS_IBM"))
                        {
                            Object value = this.GetObjectProperty(key);
                            String v = "null";

                            if (value is byte[])
                            {
                                v = System.Text.Encoding.UTF8.GetString((byte[])value);
                            }
                            else
                            {
                                v = value.ToString();
                            }

                            buffer.Append("\n  " + key + ": " + v);
                        }
                    }

                    // Reset for the next loop
                    props.Reset();

                    // Finally add all the other (user) properties
                    while (props.MoveNext())
                    {
                        String key = (String)props.Current;
                        if ((!key.StartsWith("JMSX")) &&
                            (!key.StartsWith("JMS_IBM")))
                        {
                            Object value = this.GetObjectProperty(key);
                            String v = "null";

                            if (value is byte[])
                            {
                                v = System.Text.Encoding.UTF8.GetString((byte[])value);
                            }
                            else
                            {
                                v = value.ToString();
                            }

                            buffer.Append("\n  " + key + ": " + v);
                        }
                    }

                    // The result is cached for the life of the object; nothing in this method
                    // clears cachedToString_, so a later change to headers or properties does not
                    // show in later calls unless the cache is reset elsewhere.
                    cachedToString_ = buffer.ToString();
                }
                catch (XMSException)
                {
                }
            }

            return cachedToString_;
        }


        /// <summary>
        /// This method can be used to set the message body from a byte array.
        /// </summary>
        internal virtual void ImportBody(byte[] input, int offset, int encoding, int characterSet)
        {
            // By default, most messages don't have their body as just a byte array
            // or are transmitted in one piece. Nothing to do here...
        }

        /// <summary>
        /// This method can be used to fetch the message body as a byte array.
        /// </summary>
        internal virtual byte[] ExportBody(int encoding, int characterSet)
        {
            // By default, most messages don't have their body as just a byte array
            // or are transmitted in one piece. We'll simply return empty byte[] as
            // default value.
            return new byte[0];
        }
    }
}
