using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// This is the class that implements WmqiMulticastControlRequest, it provides 
    /// the functionality for <CODE>WmqiMulticastControlRequestImpl</CODE>.
    /// </summary>
    /// <seealso cref="IWmqiMulticastControlRequest"/>	
    class WmqiMulticastControlRequestImpl : WmqiControlMessageImpl, IWmqiMulticastControlRequest
    {
        private static readonly TraceComponent tc =
                Tr.Register(typeof(WmqiMulticastControlRequestImpl),
                          "XmsFormats",
                          "IBM.XMS.NLS.CWSIFMessages");

        // Choice field selecting the content area
        private const int DataChoiceField = 162;

        // Content area choice for a multicast control request
        private const int MulticastControlRequestChoice = 32;

        // Field holding the request message
        private const int MessageField = 101;


        /// <summary>
        /// Constructs an WmqiMulticastControlRequestImpl.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiMulticastControlRequestImpl()
            : base()
        {
        }

            
        /// <summary>
        /// Constructs an WmqiMulticastControlRequestImpl with the given flag.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiMulticastControlRequestImpl(int flag)
            : base(flag)
        {
            /////////////////// Initialize the content area ///////////////////
            jmo_.SetChoiceField(DataChoiceField, MulticastControlRequestChoice);
            // Only this constructor selects the content area and clears the message; the other
            // constructors leave the JMO contents as the base class built or received them.
            Message = null;
        }
            
            
        /// <summary>
        /// Constructs a WmqiMulticastControlRequestImpl object representing 
        /// an input JMO.
        /// </summary>
        /// <param name="inJmo">inbound JMO
        /// in implementation</param>
        internal WmqiMulticastControlRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }


        /// <summary>
        /// Returns the approximate length of the payload in bytes.
        /// </summary>
        /// <returns> the length</returns>
        protected override int GuessPayloadLength
        {
            // A fixed size estimate; the payload can be larger, so nothing should rely on this as
            // an exact length.
            get { return 28; }
        }



        /// <summary>
        /// Returns the "Message" field from the WmqiMulticastControlRequest. The 
        /// message field is a byte array containing the content of the message.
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
