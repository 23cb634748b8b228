/*
 * Represents a bytes message whose body is a single byte array held in field 26 of the inherited
 * jmo_ object. The Bytes property, ClearBody and GuessPayloadLength all read or write that one
 * field. The flag constructor builds an outbound message, setting format and body type and
 * clearing the body. The inbound constructor reuses an existing object and leaves its body as
 * found.
 */
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// WmqiJmsBytesMessageImpl.
    /// </summary>
    sealed class WmqiJmsBytesMessageImpl : WmqiJmsMessageImpl, IJsJmsBytesMessage
    {
        /********************************************************************/
        /*                    Constructor Section                           */
        /********************************************************************/

        internal
        WmqiJmsBytesMessageImpl()
        {
        }

        /// <summary>
        /// Outbound constructor: ClearBody runs after the base constructor because it writes
        /// through the inherited jmo_, so the body starts as null.
        /// </summary>
        internal
        WmqiJmsBytesMessageImpl(
            int flag)
            : base(flag)
        {
            Format = "JMS:bytes";
            BodyType = JmsBodyType.Bytes;

            this.ClearBody();
        }

	    /// <summary>
	    /// Inbound constructor: it sets no format or body type and does not clear the body, so an
	    /// incoming payload is kept.
	    /// </summary>
	    internal
        WmqiJmsBytesMessageImpl(
            WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }

        protected override int GuessPayloadLength
        {
            get
            {
                // A null body counts as zero bytes, so a new or cleared message yields 0 rather
                // than throwing; a 1024-byte body yields 1024.
                int length = 0;
                byte[] body = Bytes;

                if (body != null)
                    length = body.Length;

                return length;
            }
        }

        /********************************************************************/
        /*                    API Methods Section                           */
        /********************************************************************/

        // IJsJmsBytesMessage methods:

        /// <summary>
        /// public byte[] Bytes []
        /// </summary>
        public byte[]
        Bytes
        {
            get
            {
                return (byte[])jmo_.GetField(26);
            }
            set
            {
                jmo_.SetField(26, value);
            }
        }

        /********************************************************************/
        /*                      IJsJmsMessage Methods                       */
        /********************************************************************/

        /// <summary>
        /// ClearBody
        /// </summary>
        public override void 
        ClearBody()
        {
            // Null, not an empty array, is the cleared state: the Bytes getter then returns null
            // and GuessPayloadLength reports 0.
            jmo_.SetField(26, null);
        }
    }
}
