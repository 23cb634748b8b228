/*
 * Encodes, decodes, validates and copies list-valued fields for one element field and one
 * indirection level. Decode, DecodeDMF and Validate all choose the list type the same way: a
 * positive indirection or a variable-length element gives JSVaryingListImpl, and otherwise
 * JSFixedListImpl is used. A negative indirect argument means the coder's own level. Length,
 * encoding and copying delegate to the value itself, so they need a JSListImpl produced earlier by
 * Validate or decoding.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
    internal sealed class JSListCoder : AbstractJSCoder
    {
        internal int indirect;
        private JSField element;
        private bool varying;

        internal JSListCoder(int indirect, JSField element)
        {
            this.indirect = indirect;
            this.element = element;

            // Enums give fixed-size lists; a primitive is varying only when its Length is -1 (a
            // Length of 4 gives fixed); any other element type is varying.
            if (element is JSEnum)
            {
                this.varying = false;
            }
            else if (element is JSPrimitive)
            {
                this.varying = ((JSPrimitive)element).Length == -1;
            }
            else
            {
                this.varying = true;
            }
        }

        public override int GetEncodedLength(object val, int indirect, JMFMessage message)
        {
            // Each delegating method casts to JSListImpl, so a raw collection must first go
            // through Validate.
            return ((JSListImpl)val).EncodedLength;
        }

        public override int GetDMFEncodedLength(object val, int indirect, JMFMessage message)
        {
            return ((JSListImpl)val).DMFEncodedLength;
        }

        public override int Encode(byte[] frame, int offset, object val, int indirect, JMFMessage message)
        {
            return ((JSListImpl)val).Encode(frame, offset);
        }

        public override object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            // A negative argument, such as -1, falls back to the indirection this coder was built
            // with.
            if (indirect < 0)
                indirect = this.indirect;
            if (indirect > 0)
                return new JSVaryingListImpl(frame, offset, element, indirect, false, (JSMessageData)message);
            else if (varying)
                return new JSVaryingListImpl(frame, offset, element, 0, false, (JSMessageData)message);
            else
                return new JSFixedListImpl(frame, offset, element, false);
        }

        public override int EncodeDMF(byte[] frame, int offset, object val, int indirect, JMFMessage message)
        {
            return ((JSListImpl)val).EncodeDMF(frame, offset);
        }

        public override object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            if (indirect < 0)
                indirect = this.indirect;
            if (indirect > 0)
                return new JSVaryingListImpl(frame, offset, element, indirect, true, (JSMessageData)message);
            else if (varying)
                return new JSVaryingListImpl(frame, offset, element, 0, true, (JSMessageData)message);
            else
                return new JSFixedListImpl(frame, offset, element, true);
        }

        public override object Validate(object value, int indirect)
        {
            if (value == null)
                throw new JMFSchemaViolationException("List==null");

            if (indirect < 0)
                indirect = this.indirect;

            if (value is JSListImpl)
            {
                ((JSListImpl)value).CheckType(element, indirect);
                // An existing list is checked against this element and indirection, then returned
                // as the same instance rather than copied.
                return value;
            }
            else if (value is System.Collections.ICollection || value.GetType().IsArray)
            {
                if (indirect > 0)
                    return new JSVaryingListImpl(element, indirect, value);
                else if (varying)
                    return new JSVaryingListImpl(element, 0, value);
                else
                    return new JSFixedListImpl(element, value);
            }
            else
                throw new JMFSchemaViolationException(value.GetType().FullName);
        }

        public override object Copy(object val, int indirect)
        {
            return ((JSListImpl)val).GetCopy();
        }

        public static void SanityCheck(int length, byte[] frame, int offset)
        {
            // The 4 bytes at offset plus length bytes must fit in the frame; for example, frame
            // length 20, offset 10 and length 7 give 21 > 20, which throws.
            if (length < 0 || offset + 4 + length > frame.Length)
                throw new JMFMessageCorruptionException(
                    "Bad length: " +
                    IBM.XMS.Util.Hex.ToString(new int[] { length }) +
                    " at offset " + offset);
        }
    }
}
