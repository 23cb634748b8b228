/*
 * Holds shared constants for the transport: the event log source, the URI scheme, configuration
 * section names and an FFST probe id. It also owns one default message encoder factory, created by
 * the static constructor. Every channel factory whose binding has no encoding element reuses that
 * factory.
 */
using System;
using System.ServiceModel.Channels;
using System.Text;
using System.ServiceModel;


namespace IBM.XMS.WCF
{
    static class XmsConstants
    {
        // static fields
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsConstants));


        // constants
        internal const String EventLogSourceName = "IBM.XMS.WCF";

        internal const String Scheme = "jms";
        internal const String XmsBindingSectionName = "system.serviceModel/bindings/sampleProfileXmsBinding";
        internal const String XmsTransportSectionName = "xmsTransport";

        /// <summary>
        /// FFST probe id for a channel built without a connection factory or destination.
        /// </summary>
        internal const String FFST_XMS_CONSTRUCTOR_ERROR = "WCF004003";
        

        // default message encoding and version
        static MessageEncoderFactory messageEncoderFactory;


        /// <summary>
        /// Runs once, before the first use of the MessageVersion or DefaultMessageEncoderFactory
        /// properties; const fields are inlined by the compiler and do not trigger it.
        /// </summary>
        static XmsConstants()
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsConstants()");

            // default to SOAP 1.1 text encoding in UTF-8
            TextMessageEncodingBindingElement textMessageEncodingBindingElement = new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8);
            messageEncoderFactory = textMessageEncodingBindingElement.CreateMessageEncoderFactory();

            if (trace_.EntryEnabled) trace_.Exit("<init>XmsConstants()");
        }


        /// <summary>
        /// Reports the default encoder's version, SOAP 1.1, whatever encoder a binding configures.
        /// </summary>
        internal static MessageVersion MessageVersion { get { return messageEncoderFactory.MessageVersion; } }
        internal static MessageEncoderFactory DefaultMessageEncoderFactory { get { return messageEncoderFactory; } }
    }
}
