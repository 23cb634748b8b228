using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// This is the class that implements WmqiMulticastTopicsUpdateRequest, it provides 
    /// the functionality for <CODE>WmqiMulticastTopicsUpdateRequestImpl</CODE>.
    /// </summary>
    /// <seealso cref="IWmqiMulticastTopicsUpdateRequest"/>	
    class WmqiMulticastTopicsUpdateRequestImpl : WmqiControlMessageImpl, IWmqiMulticastTopicsUpdateRequest
    {
        private static readonly TraceComponent tc =
                Tr.Register(typeof(WmqiMulticastTopicsUpdateRequestImpl),
                          "XmsFormats",
                          "IBM.XMS.NLS.CWSIFMessages");

        // Choice field selecting the content area
        private const int DataChoiceField = 162;

        // Content area choice for a multicast topics update request
        private const int MulticastTopicsUpdateRequestChoice = 35;

        // Field holding the topic
        private const int TopicField = 104;


        /// <summary>
        /// Constructs an WmqiMulticastTopicsUpdateRequestImpl.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiMulticastTopicsUpdateRequestImpl()
            : base()
        {
        }

            
        /// <summary>
        /// Constructs an WmqiMulticastTopicsUpdateRequestImpl with the given flag.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiMulticastTopicsUpdateRequestImpl(int flag)
            : base(flag)
        {
            /////////////////// Initialize the content area ///////////////////
            jmo_.SetChoiceField(DataChoiceField, MulticastTopicsUpdateRequestChoice);
            // Only this constructor selects the content area and clears the topic; inbound
            // requests keep the received value.
            Topic = null;
        }
            
            
        /// <summary>
        /// Constructs a WmqiMulticastTopicsUpdateRequestImpl object representing 
        /// an input JMO.
        /// </summary>
        /// <param name="inJmo">inbound JMO
        /// in implementation</param>
        internal WmqiMulticastTopicsUpdateRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }


        /// <summary>
        /// Returns the approximate length of the payload in bytes.
        /// </summary>
        /// <returns> the length</returns>
        protected override int GuessPayloadLength
        {
            // A fixed size estimate, independent of the topic string length.
            get { return 28; }
        }



        /// <summary>
        /// Returns the "Topic" field from the WmqiMulticastTopicsUpdateRequest. 
        /// The topic field is a string containing the topic of the 
        /// subscription update.
        /// </summary>
        /// <returns>the topic.</returns>
        public string Topic
        {
            // The cast assumes the field holds a string or null.
            get { return (string) (jmo_.GetField(TopicField)); }
            set { jmo_.SetField(TopicField, value); }
        }
    }
}
