using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// This is the class that implements WmqiMulticastControlReply, it 
    /// provides the functionality for <CODE>
    /// WmqiMulticastControlReplyImpl</CODE>.
    /// </summary>
    /// <seealso cref="IWmqiMulticastControlReply"/>	
    class WmqiMulticastControlReplyImpl : WmqiControlMessageImpl, IWmqiMulticastControlReply
    {
        private static readonly TraceComponent tc =
                Tr.Register(typeof(WmqiMulticastControlReplyImpl),
                          "XmsFormats",
                          "IBM.XMS.NLS.CWSIFMessages");

        // Choice field selecting the content area
        private const int DataChoiceField = 162;

        // Content area choice for a multicast control reply
        private const int MulticastControlReplyChoice = 33;

        // Field holding the reply message
        private const int MessageField = 102;


        /// <summary>
        /// Constructs an WmqiMulticastControlReplyImpl.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiMulticastControlReplyImpl()
            : base()
        {
        }
            
            
        /// <summary>
        /// Constructs an WmqiMulticastControlReplyImpl with the given flag.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiMulticastControlReplyImpl(int flag)
            : base(flag)
        {
            /////////////////// Initialize the content area ///////////////////
            jmo_.SetChoiceField(DataChoiceField, MulticastControlReplyChoice);
            // Only this constructor selects the reply content area and clears the message; inbound
            // replies keep whatever the received JMO holds.
            Message = null;
        }
            
            
        /// <summary>
        /// Constructs a WmqiMulticastControlReplyImpl object representing an 
        /// input JMO.
        /// </summary>
        /// <param name="inJmo">inbound JMO
        /// in implementation</param>
        internal WmqiMulticastControlReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }


        /// <summary>
        /// Returns the approximate length of the payload in bytes.
        /// </summary>
        /// <returns> the length</returns>
        protected override int GuessPayloadLength
        {
            // A fixed size estimate that holds whatever the length of the message bytes.
            get { return 28; }
        }



        /// <summary>
        /// Returns the "Message" field from the WmqiMulticastControlReply.
        /// The message field is a byte array containing the content of the
        /// message.
        /// </summary>
        /// <returns>the message.</returns>
        public byte[] Message
        {
            // The cast assumes the field holds a byte array or null; any other stored type throws
            // InvalidCastException.
            get { return (byte[]) (jmo_.GetField(MessageField)); }
            set { jmo_.SetField(MessageField, value); }
        }
    }
}
