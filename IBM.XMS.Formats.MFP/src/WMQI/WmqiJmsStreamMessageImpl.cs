using System;
using System.Collections;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{

    /// <summary>
    /// WmqiJmsStreamMessageImpl.
    /// </summary>
    sealed class WmqiJmsStreamMessageImpl : WmqiJmsMessageImpl, IJsJmsStreamMessage
    {
        /// <summary>
        /// The serial version UID for serialisation purposes.
        /// </summary>
        private const long serialVersionUID = 1L;

        /// <summary>
        /// Current read position in the stream
        /// </summary>
        private int streamIndex_;

        /// <summary>
        /// The list holding the message body
        /// </summary>
        private JsMsgList bodyList_;

        /********************************************************************/
        /*                             Static Definitions                   */
        /********************************************************************/

        /// <summary>
        /// Definition of basic stream valid entries, including name, type and mapping
        /// </summary>
        static private AnySimpleType streamMessageValueAccessor;

        /// <summary>
        /// Static initializer
        /// </summary>
        static
        WmqiJmsStreamMessageImpl()
        {
            // Do type constructor
            streamMessageValueAccessor = new AnySimpleType(10);
            // The second code is one lower than the first for every type; for example Boolean is 1
            // and 0, and byte[] is 10 and 9.
            streamMessageValueAccessor.AddMapping(typeof(Boolean), 1, 0);
            streamMessageValueAccessor.AddMapping(typeof(Byte), 2, 1);
            streamMessageValueAccessor.AddMapping(typeof(Char), 4, 3);
            streamMessageValueAccessor.AddMapping(typeof(Double), 8, 7);
            streamMessageValueAccessor.AddMapping(typeof(Single), 7, 6);
            streamMessageValueAccessor.AddMapping(typeof(Int32), 5, 4);
            streamMessageValueAccessor.AddMapping(typeof(Int64), 6, 5);
            streamMessageValueAccessor.AddMapping(typeof(Int16), 3, 2);
            streamMessageValueAccessor.AddMapping(typeof(String), 9, 8);
            streamMessageValueAccessor.AddMapping(typeof(byte[]), 10, 9);
        }

        /********************************************************************/
        /*                    Constructor Section                           */
        /********************************************************************/

        internal
            WmqiJmsStreamMessageImpl()
        {
        }

        // Create a new message: used by the factory CreateJmsStreamMessage()
        internal
            WmqiJmsStreamMessageImpl(
            int flag)
            : base(flag)
        {
            // Format and body type are set before ClearBody, which also resets the read position
            // to zero.
            Format = "JMS:stream";
            BodyType = JmsBodyType.Stream;

            this.ClearBody();
        }

        // Use an already existing JMO structure (inbound)
        internal
            WmqiJmsStreamMessageImpl(
            WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }

        /// <summary>
        /// Rough estimate at 40 per item; a stream of 5 items gives 200. Reading BodyList builds
        /// the cached list if needed.
        /// </summary>
        protected override int GuessPayloadLength
        {
            get
            {
                IList body = BodyList;

                return body.Count * 40;
            }
        }

        // Accessor functions to message and header parts of the WmqiMsgObject

        /// <summary>
        /// Gets the value (an IList) of the message body
        /// </summary>
        /// <returns>IList</returns> 
        internal IList
            BodyList
        {
            get
            {
                // Have we already got a bodyList_ ?
                if (bodyList_ == null)
                {
                    // The list is built lazily from field 28 and cached; reads and writes share
                    // this one list.
                    IList body = (IList)jmo_.GetField(28);
                    bodyList_ = jmo_.CreateMsgListFromTable(body, streamMessageValueAccessor, 10);
                }

                return bodyList_;
            }
        }

        /********************************************************************/
        /*                      Marshal and demarshal methods               */
        /********************************************************************/

        /// <summary>
        /// UpdateDataFields
        /// </summary>

        protected internal override void
            UpdateDataFields()
        {
            // Base fields go first; field 28 is rewritten only when the cached list exists and
            // changed.
            base.UpdateDataFields();

            if (bodyList_ != null && bodyList_.IsChanged)
            {
                jmo_.SetSimpleTypeListField(bodyList_, streamMessageValueAccessor, 28);
            }
        }
        /********************************************************************/
        /*                    API Methods Section                           */
        /********************************************************************/

        // IJsJmsStreamMessage methods...


        /// <summary>
        /// public object ReadObject() []
        /// </summary>
        public object
            ReadObject()
        {
            // Reading past the last item returns the end marker instead of throwing, and the index
            // is not advanced.
            if (streamIndex_ < BodyList.Count)
            {
                return (BodyList[streamIndex_++]);
            }
            else
            {
                return JsJmsStreamMessageFields.END_OF_STREAM;
            }
        }

        /// <summary>
        /// public void WriteBoolean(bool value) []
        /// </summary>
        public void
            WriteBoolean(
            bool value)
        {
            // Writes always append at the end, whatever the read position; reading and writing
            // keep no shared position.
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteByte(byte value) []
        /// </summary>
        public void
            WriteByte(
            byte value)
        {
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteShort(short value) []
        /// </summary>
        public void
            WriteShort(
            short value)
        {
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteChar(char value) []
        /// </summary>
        public void
            WriteChar(
            char value)
        {
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteInt(int value) []
        /// </summary>
        public void
            WriteInt(
            int value)
        {
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteLong(long value) []
        /// </summary>
        public void
            WriteLong(
            long value)
        {
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteFloat(float value) []
        /// </summary>
        public void
            WriteFloat(
            float value)
        {
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteDouble(double value) []
        /// </summary>
        public void
            WriteDouble(
            double value)
        {
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteString(string value) []
        /// </summary>
        /// <remarks> There is not use cases for WmqiNullObject in this class
        /// </remarks>
        public void
            WriteString(
            string value)
        {
            // A null string is appended as a plain null, with no WmqiNullObject wrapper as the map
            // message uses.
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteBytes(byte[] value) []
        /// </summary>
        /// <remarks> There is not use cases for WmqiNullObject in this class
        /// </remarks>
        public void
            WriteBytes(
            byte[] value)
        {
            BodyList.Add(value);
        }

        /// <summary>
        /// public void WriteObject(object value) []
        /// </summary>
        public void
            WriteObject(
            object value)
        {
            BodyList.Add(value);
        }

        /// <summary>
        /// public void Reset() []
        /// </summary>
        public void
            Reset()
        {
            streamIndex_ = 0;
        }

        /// <summary>
        /// public void StepBack() []
        /// </summary>
        public void
            StepBack()
        {
            // Stops at zero so the read index can never go negative.
            if (streamIndex_ > 0)
            {
                streamIndex_--;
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
            // The field, the cache and the read index are all reset; a stale index would skip
            // items in the new body.
            jmo_.SetField(28, MessageImpl.EmptyList_);
            bodyList_ = null;
            Reset();
        }
    }
}
