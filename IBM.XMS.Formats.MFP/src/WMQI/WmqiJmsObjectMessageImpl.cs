/*
 * Represents an object message whose body is an already serialized byte array held in field 25 of
 * the inherited jmo_ object. No serialization happens here: SerializedObject only reads or writes
 * that field. The flag constructor builds an outbound message with format and body type set and
 * the body cleared to null. The inbound constructor reuses an existing object as it is.
 * GuessPayloadLength and ClearBody use the same field, so a cleared message reports a length of 0.
 */
using System;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// WmqiJmsObjectMessageImpl.
    /// </summary>
    sealed class WmqiJmsObjectMessageImpl : WmqiJmsMessageImpl, IJsJmsObjectMessage
    {
        /// <summary>
        /// The serial version UID for serialisation purposes.
        /// </summary>
        private const long serialVersionUID = 1L;

        /********************************************************************/
        /*                    Constructor Section                           */
        /********************************************************************/

        internal
            WmqiJmsObjectMessageImpl()
        {
        }

        /// <summary>
        /// Outbound constructor used by the factory; ClearBody runs after the base constructor
        /// because it writes through the inherited jmo_.
        /// </summary>
        internal
            WmqiJmsObjectMessageImpl(
            int flag)
            : base(flag)
        {
            Format = "JMS:object";
            BodyType = JmsBodyType.Object;

            this.ClearBody();
        }

        /// <summary>
        /// Inbound constructor: it sets no format or body type and does not clear the body, so the
        /// received serialized bytes stay in place.
        /// </summary>
        internal
            WmqiJmsObjectMessageImpl(
            WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }

        protected override int GuessPayloadLength
        {
            get
            {
                int length = 0;
                // This reads the same field that SerializedObject returns: a 300-byte serialized
                // object yields 300, and a null body yields 0.
                byte[] body = (byte[])jmo_.GetField(25);

                if (body != null)
                    length = body.Length;

                return length;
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
            // Null is the cleared state, not an empty array; the SerializedObject getter then
            // returns null.
            jmo_.SetField(25, null);
        }

        /********************************************************************/
        /*                    API Methods Section                           */
        /********************************************************************/

        // IJsJmsObjectMessage methods...

        /// <summary>
        /// public byte[] SerializedObject []
        /// </summary>
        public byte[]
            SerializedObject
        {
            get
            {
                return (byte[])jmo_.GetField(25);
            }
            // A null value is accepted here and leaves the message in the same state as ClearBody.
            set
            {
                jmo_.SetField(25, value);
            }
        }
    }
}
