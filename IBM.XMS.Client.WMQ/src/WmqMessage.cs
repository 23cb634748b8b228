/*
 * Defines the abstract base for message types, adding a body contract on top of WmqMessageBase.
 * Subclasses turn their body into bytes for sending with ExportBody and rebuild it from a received
 * buffer with ImportBody. The CLASS_ strings name each kind of body, and a subclass stores its own
 * in messageClass_, as WmqBytesMessage does with CLASS_BYTES. ToString renders header fields and
 * properties as multi-line text.
 */
using System;
using System.Text;
using System.Collections;

#pragma warning disable 1591

using IBM.XMS;
using IBM.XMS.Provider;

using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Abstract message that all WMQ message classes inherit from.
    /// </summary>
    public abstract class WmqMessage : WmqMessageBase, ProviderMessage
    {
        // Strings describing each class of WMQ message.
        public static readonly String CLASS_BYTES = "jms_bytes";
        public static readonly String CLASS_MAP = "jms_map";
        public static readonly String CLASS_NONE = "jms_none";
        public static readonly String CLASS_OBJECT = "jms_object";
        public static readonly String CLASS_STREAM = "jms_stream";
        public static readonly String CLASS_TEXT = "jms_text";
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessage), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");  // Trace component for this class.

        public abstract byte[] ExportBody(int encoding, int characterSet);
        /// <summary>
        /// In WmqBytesMessage, dataEnd is exclusive and -1 means the end of the array.
        /// </summary>
        public abstract void ImportBody(byte[] wireformat, int dataStart, int dataEnd, int encoding, int charSet);

        /// <summary>
        /// Does nothing here, so a subclass that keeps a body must override this method to empty
        /// it.
        /// </summary>
        public virtual void ClearBody()
        {

        }

        public override String ToString()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ToString()");
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append("\n  Message class: " + messageClass_);
                sb.Append("\n  Type:          " + this.JMSType);
                sb.Append("\n  DeliveryMode:  " + this.JMSDeliveryMode);
                sb.Append("\n  Expiration:    " + this.JMSExpiration);
                sb.Append("\n  Priority:      " + this.JMSPriority);
                sb.Append("\n  MessageID:     " + this.JMSMessageID);
                sb.Append("\n  Timestamp:     " + this.JMSTimestamp);
                sb.Append("\n  CorrelationID: " + this.JMSCorrelationID);
                sb.Append("\n  JMSDestination:  " + this.JMSDestinationAsString);
                sb.Append("\n  JMSReplyTo:      " + this.JMSReplyToAsString);
                sb.Append("\n  Redelivered:   " + this.JMSRedelivered);

                IEnumerator propertyIter = this.PropertyNames;
                ArrayList propertyList = new ArrayList();
                while (propertyIter.MoveNext())
                    propertyList.Add(propertyIter.Current);
                // Sorting the names with the default comparer makes the listing order independent
                // of the order PropertyNames yields. The names must be strings, because each one
                // is cast to String below.
                propertyList.Sort();
                IEnumerator sortedPropertyIter = propertyList.GetEnumerator();
                while (sortedPropertyIter.MoveNext())
                {
                    String name = (String)sortedPropertyIter.Current;
                    sb.Append("\n    " + name + ": " + GetObjectProperty(name));
                }
            }
            catch (Exception e)
            {
                if (tc.EntryEnabled) Tr.Exception(tc, e);
            }
            String str = sb.ToString();
            if (tc.EntryEnabled) Tr.Exit(tc, "ToString()");
            return str;
        }
    }
}
