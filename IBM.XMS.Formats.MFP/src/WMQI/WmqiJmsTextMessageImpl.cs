using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// WmqiJmsTextMessageImpl.
    /// </summary>
    sealed class WmqiJmsTextMessageImpl : WmqiJmsMessageImpl, IJsJmsTextMessage
    {
        /// <summary>
        /// The serial version UID for serialisation purposes.
        /// </summary>
        private const long serialVersionUID = 1L;

        /********************************************************************/
        /*                    Constructor Section                           */
        /********************************************************************/
        internal
            WmqiJmsTextMessageImpl()
        {
        }

        // Create a new message: used by the factory CreateJmsTextMessage()
        internal
            WmqiJmsTextMessageImpl(
            int flag)
            : base(flag)
        {
            // Format and body type are set before ClearBody so a new text message starts with null
            // text.
            Format = "JMS:text";
            BodyType = JmsBodyType.Text;
            this.ClearBody();
        }

        // Use an JMO structure (inbound)
        internal
            WmqiJmsTextMessageImpl(
            WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }

        /// <summary>
        /// Size estimate is the character count, not the encoded byte count; null text counts as
        /// zero.
        /// </summary>
        protected override int GuessPayloadLength
        {
            get
            {
                int length = 0;
                string body = (string)jmo_.GetField(27);

                if (body != null)
                    length = body.Length;

                return length;
            }
        }

        /********************************************************************/
        /*                    API Methods Section                           */
        /********************************************************************/

        // IJsJmsTextMessage methods...

        /// <summary>
        /// get/set accessors for the body
        /// </summary>
        /// <value>The text contents of the message
        /// </value>
        public string
            Text
        {
            set
            {
                jmo_.SetField(27, value);
            }

            get
            {
                return (string)jmo_.GetField(27);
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
            // Cleared text is null, not an empty string.
            jmo_.SetField(27, null);
        }
    }
}
