using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// A tuple or variant that is a field of a DMF schema: each of its values is one box, a message
    /// of the box schema, written as a 4-byte length followed by the box's encoding.
    /// </summary>
    internal abstract class JSBoxedField : JSField
    {
        /// <summary>The box schema, once the field has been boxed; null before.</summary>
        protected JSchema boxed;

        public override Object Validate(Object val, int indirect)
        {
            JSMessageImpl box = val as JSMessageImpl;
            if (box == null || box.JMFSchema != boxed)
                throw new JMFSchemaViolationException((val == null) ? "null" : val.GetType().FullName);
            return val;
        }

        public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
        {
            return 4 + ((JSMessageImpl)val).EncodedLength;
        }

        public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
        {
            JSMessageImpl box = (JSMessageImpl)val;
            int length = box.EncodedLength;
            ArrayUtil.WriteInt(frame, offset, length);
            box.ToByteArray(frame, offset + 4, length);
            return offset + 4 + length;
        }

        public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            return DecodeBox(frame, offset);
        }

        public override int GetDMFEncodedLength(Object val, int indirect, JMFMessage message)
        {
            return 4 + ((JSMessageImpl)val).DMFEncodedLength;
        }

        public override int EncodeDMF(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
        {
            JSMessageImpl box = (JSMessageImpl)val;
            int length = box.DMFEncodedLength;
            ArrayUtil.WriteInt(frame, offset, length);
            box.ToDMFByteArray(frame, offset + 4, length);
            return offset + 4 + length;
        }

        public override Object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            return DecodeBox(frame, offset);
        }

        public override Object Copy(Object val, int indirect)
        {
            return ((JSMessageImpl)val).GetCopy();
        }

        /// <summary>Both encodings frame a box the same way, so one reader serves both.</summary>
        private Object DecodeBox(byte[] frame, int offset)
        {
            int length = ArrayUtil.ReadInt(frame, offset);
            JSListCoder.SanityCheck(length, frame, offset);
            return new JSMessageImpl(boxed, frame, offset + 4, length, false, true);
        }
    }
}
