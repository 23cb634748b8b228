using System;

using IBM.XMS;
using IBM.XMS.Util;

using IBM.XMS.Provider;

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// Class WmqTextMessage is an abstraction of the TextMessage. A TextMessage carries a string,
    /// sent as the message body in the character set asked for by the producer. A null text is a
    /// null body.
    /// </summary>
    internal sealed class WmqTextMessage : WmqMessage, ProviderTextMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqTextMessage),
                                                      "WMQClient",
                                                      "IBM.XMS.NLS.CWSMQMessages");

        private string text_;

        public WmqTextMessage() : base()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

            this.messageClass_ = "XMS_MESSAGE_TYPE_TEXT";

            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        /// <summary>
        /// The text of the message body.
        /// </summary>
        public string Text
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Text.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "Text.get()");
                return text_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Text.set()");

                text_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "Text.set()");
            }
        }

        /// <summary>
        /// The text encoded in the CCSID characterSet; null when there is no text.
        /// </summary>
        internal override byte[] ExportBody(int encoding, int characterSet)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ExportBody()");

            try
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ExportBody() : Encoding = " + encoding + ", CharacterSet = " + characterSet);

                if (text_ == null)
                {
                    return null;
                }
                return WmqMessageBase.StringToBytesForDesiredCcsid(text_, characterSet);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody()");
            }
        }

        /// <summary>
        /// Sets the text from the body bytes that start at offset, decoded from the CCSID
        /// characterSet.
        /// </summary>
        internal override void ImportBody(byte[] input, int offset, int encoding, int characterSet)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ImportBody()");

            try
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ImportBody() : Encoding = " + encoding + ", CharacterSet = " + characterSet);

                text_ = WmqMessageBase.BytesToStringForDesiredCcsid(input, characterSet, offset);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody()");
            }
        }

        /// <summary>
        /// Clears the text and makes the body writeable again.
        /// </summary>
        public override void ClearBody()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");

            base.ClearBody();
            text_ = null;

            if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
        }
    }
}
