/*
 * Supplies the table-driven coders that turn simple schema values into frame bytes and back:
 * strings, byte arrays, decimals, dates, big integers, address references, simple-type lists,
 * tagged any-simple-type values, fixed 8- and 12-byte arrays and qualified names. For each coder,
 * GetEncodedLength, Encode and Decode must agree on one layout, and many of those layouts start
 * with a 4-byte length written through ArrayUtil, with -1 standing for null. The static baseTypes
 * table holds a runtime type, a fixed size and a coder for each type code. classTypes maps a
 * runtime type back to a code, and xsdTypeNames maps an XSD type name to one. The list and
 * any-simple-type coders look up baseTypes on every call, so SetCoder replacements reach them,
 * while the IDREF and QName coders call the static byte-array and string coders directly.
 */
using System;
using System.Collections;


using System.Text;





using IBM.XMS.Util;



namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary> This defines the SCHEMA element base types INT through IDREF, but
    /// your SCHEMA need not use all of them.
    /// </summary>


    sealed class JSBaseTypes
    {
        /// <summary> Coder for all kinds of characters</summary>




        internal sealed class JSStringCoder : AbstractJSCoder
        {
            public JSStringCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            internal void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            /// <summary>
            /// Every static instance in this class is built with a null enclosing instance, so this
            /// property returns null for them, and none of the coding methods read it.
            /// </summary>
            public Impl.JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Size is a 4-byte length prefix plus the UTF-8 byte count, not the character count:
            /// "héllo" takes 4 + 6 = 10 because é needs two bytes. A null string needs only the
            /// prefix.
            /// </summary>
            public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                    return 4;
                return 4 + System.Text.Encoding.UTF8.GetByteCount((System.String)val);
            }
            public override System.Object Validate(System.Object val, int indirect)
            {
                if (val is System.String || val == null)
                    return val;
                throw new JMFSchemaViolationException(val.GetType().FullName);
            }
            /// <summary>
            /// Writes the byte count as a 4-byte prefix at offset, then the UTF-8 bytes right after
            /// it, and returns the offset just past them; frame must already have the room that
            /// GetEncodedLength reported.
            /// </summary>
            public override int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    // -1 is the null marker that Decode checks for; no payload bytes follow it.
                    ArrayUtil.WriteInt(frame, offset, - 1);
                    return offset + 4;
                }
                int byteLength = 0;
                System.String sa = val as System.String;
                if (sa != null)
                {
                    // The byte count is worked out before any bytes are written so that the prefix
                    // can go in first; GetBytes then writes straight into frame at offset + 4.
                    byteLength = utf8Encoding.GetByteCount(sa);
                    ArrayUtil.WriteInt(frame, offset, byteLength);
                    utf8Encoding.GetBytes(sa, 0, sa.Length, frame, offset + 4);
                }
                return offset + 4 + byteLength;
            }
            /// <summary>
            /// Returns only the string, not a new offset. Callers find the next field by skipping 4
            /// bytes plus the prefix value, or just 4 bytes after the -1 marker, as
            /// JSQNameCoder.Decode does.
            /// </summary>
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int encodedLength = ArrayUtil.ReadInt(frame, offset);
                if (encodedLength == - 1)
                    return null;
                // The prefix read from the frame is passed to JSListCoder.SanityCheck, together
                // with frame and offset, before it is used as a byte count.
                JSListCoder.SanityCheck(encodedLength, frame, offset);
                offset += 4;
                
                try
                {
                    return (Encoding.UTF8.GetString(frame, offset, encodedLength));
                }
                catch (System.Exception thr)
                {
                    // Any failure while decoding is rethrown as an ArgumentException with a null
                    // message and the original exception as InnerException.
                    throw new System.ArgumentException(null, thr);
                }
            }
            /// <summary>
            /// Strings are immutable, so handing back the same reference serves as a full copy.
            /// </summary>
            public override System.Object Copy(System.Object val, int indirect)
            {
                return val;
            }
            
            /// <summary>
            /// Shared encoder that writes no byte-order mark and has throwOnInvalidBytes set, so
            /// encoding a string that contains an unpaired surrogate throws instead of writing
            /// replacement bytes.
            /// </summary>
            private static System.Text.UTF8Encoding utf8Encoding = new System.Text.UTF8Encoding(false, true);
            private JSBaseTypes enclosingInstance;
        }
        
        /// <summary>
        /// One shared instance serves the string row of baseTypes and the QName coder, which calls
        /// it directly. Static field initializers run in text order, so this field must stay above
        /// baseTypes or the table would capture null.
        /// </summary>
        private static JSCoder StringCoder = new JSStringCoder(null);
        
        /// <summary> A coder for byte arrays</summary>




        internal class JSByteArrayCoder : AbstractJSCoder
        {
            public JSByteArrayCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            internal void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public Impl.JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// A 4-byte length prefix plus the raw bytes; null takes the prefix alone.
            /// </summary>
            public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                    return 4;
                return ((byte[]) val).Length + 4;
            }
            public override System.Object Validate(System.Object val, int indirect)
            {
                if (val is byte[] || val == null)
                    return val;
                throw new JMFSchemaViolationException(val.GetType().FullName);
            }
            /// <summary>
            /// Same layout as the string coder: a length prefix, or -1 for null, followed by the
            /// bytes copied unchanged. Returns the offset past the last byte.
            /// </summary>
            public override int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    ArrayUtil.WriteInt(frame, offset, - 1);
                    return offset + 4;
                }
                byte[] byteArray = (byte[]) val;
                ArrayUtil.WriteInt(frame, offset, byteArray.Length);
                System.Array.Copy(byteArray, 0, frame, offset + 4, byteArray.Length);
                return offset + 4 + byteArray.Length;
            }
            /// <summary>
            /// Copies the payload into a new array, so the result shares no memory with frame and
            /// stays valid if the frame buffer is reused.
            /// </summary>
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int encodedLength = ArrayUtil.ReadInt(frame, offset);
                if (encodedLength == - 1)
                    return null;
                JSListCoder.SanityCheck(encodedLength, frame, offset);
                byte[] o = new byte[encodedLength];
                System.Array.Copy(frame, offset + 4, o, 0, encodedLength);
                return o;
            }
            /// <summary>
            /// Writes the same layout as Encode, so byte arrays look the same in DMF and normal
            /// frames.
            /// </summary>
            public override int EncodeDMF(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    ArrayUtil.WriteInt(frame, offset, - 1);
                    return offset + 4;
                }
                byte[] byteArray = (byte[]) val;
                ArrayUtil.WriteInt(frame, offset, byteArray.Length);
                System.Array.Copy(byteArray, 0, frame, offset + 4, byteArray.Length);
                return offset + 4 + byteArray.Length;
            }
            /// <summary>
            /// Reads back that same layout and returns null for the -1 marker.
            /// </summary>
            public override System.Object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int encodedLength = ArrayUtil.ReadInt(frame, offset);
                if (encodedLength == - 1)
                    return null;
                JSListCoder.SanityCheck(encodedLength, frame, offset);
                byte[] o = new byte[encodedLength];
                System.Array.Copy(frame, offset + 4, o, 0, encodedLength);
                return o;
            }
            /// <summary>
            /// Returns the same array reference, so the copy and the original share their bytes and
            /// a change to one shows in the other.
            /// </summary>
            public override System.Object Copy(System.Object val, int indirect)
            {
                return val;
            }
            private JSBaseTypes enclosingInstance;
        }
        
        /// <summary>
        /// Shared by the byte[] row and the last Object row of baseTypes, and by JSIDREFCoder,
        /// which calls this field directly rather than going through the table.
        /// </summary>
        private static JSCoder ByteArrayCoder = new JSByteArrayCoder(null);
        
        /// <summary> Normal BigDecimal coder</summary>




        internal class JSBigDecimalCoder : AbstractJSCoder
        {
            public JSBigDecimalCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            internal void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public Impl.JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Takes the payload size from BigDecimalHolder.Length. There is no null form: Validate
            /// rejects null, and this line dereferences val directly.
            /// </summary>
            public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
            {
                BigDecimalHolder decVal = (BigDecimalHolder) val;
                return 4 + decVal.Length;
            }
            public override System.Object Validate(System.Object val, int indirect)
            {
                if (val is BigDecimalHolder)
                    return val;
                if (val == null)
                    throw new JMFSchemaViolationException("BigDecimal==null");
                throw new JMFSchemaViolationException(val.GetType().FullName);
            }
            /// <summary>
            /// Writes the holder's Length as the prefix, then lets BigDecimalHolder.Encode write
            /// its bytes at offset + 4 and returns that call's result unchanged.
            /// </summary>
            public override int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
            {
                BigDecimalHolder decVal = (BigDecimalHolder) val;
                ArrayUtil.WriteInt(frame, offset, decVal.Length);
                return decVal.Encode(frame, offset + 4);
            }
            /// <summary>
            /// No -1 check here, so every prefix is read as a byte count. It goes to
            /// JSListCoder.SanityCheck and then to the BigDecimalHolder constructor along with the
            /// payload position.
            /// </summary>
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int encodedLength = ArrayUtil.ReadInt(frame, offset);
                JSListCoder.SanityCheck(encodedLength, frame, offset);
                return new BigDecimalHolder(frame, offset + 4, encodedLength);
            }
            public override System.Object Copy(System.Object val, int indirect)
            {
                return val;
            }
            private JSBaseTypes enclosingInstance;
        }
        
        private static JSCoder DecimalCoder = new JSBigDecimalCoder(null);
        
        /// <summary> Normal DateTime coder (field is second type field).</summary>




        internal class JSDateCoder : AbstractJSCoder
        {
            public JSDateCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            internal void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public Impl.JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            
            /// <summary>
            /// Always 8 bytes whatever the value, because Encode writes one long.
            /// </summary>
            public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
            {
                return 8;
            }
            public override System.Object Validate(System.Object val, int indirect)
            {
                if (val is System.DateTime)
                    return val;
                if (val == null)
                    throw new JMFSchemaViolationException("DateTime==null");
                throw new JMFSchemaViolationException(val.GetType().FullName);
            }
            /// <summary>
            /// DateTime is a value type, so null can reach this point only as an unboxed-null
            /// object; Validate already rejects it with a schema error.
            /// </summary>
            public override int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                    throw new System.ArgumentNullException("val");

                // Stores whole milliseconds counted from the fixed tick value 621355968000000000,
                // and the integer division drops sub-millisecond ticks. Example: Ticks =
                // 621355968000000000 + 12,345,678 gives 12,345,678 / 10,000 = 1234; Decode
                // rebuilds 621355968000000000 + 12,340,000, so 5,678 ticks are lost. Kind is not
                // stored.
                ArrayUtil.WriteLong(frame, offset, (((DateTime)val).Ticks - 621355968000000000L)/TimeSpan.TicksPerMillisecond);
                return offset + 8;
            }
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                // Reverses the encoding. new DateTime(long) always gives Kind Unspecified, and a
                // stored long whose tick result falls outside DateTime's range makes the
                // constructor throw.
                return new DateTime(ArrayUtil.ReadLong(frame, offset) * TimeSpan.TicksPerMillisecond +  621355968000000000L);
            }
            public override System.Object Copy(System.Object val, int indirect)
            {
                return val;
            }
            private JSBaseTypes enclosingInstance;
        }
        
        private static JSCoder DateCoder = new JSDateCoder(null);
        
        /// <summary> Coder for BigInteger</summary>




        internal class JSBigIntegerCoder : AbstractJSCoder
        {
            public JSBigIntegerCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            internal void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public Impl.JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Sized from BitLength: BitLength / 8 + 1 payload bytes after the 4-byte prefix.
            /// BitLength 15 gives 4 + 1 + 1 = 6 bytes, and BitLength 16 gives 4 + 2 + 1 = 7.
            /// </summary>
            public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
            {
                BigInteger i = (BigInteger) val;
                // bitLength + sign bit + to get byte size
                return 4 + i.BitLength / 8 + 1;
            }
            public override System.Object Validate(System.Object val, int indirect)
            {
                if (val is BigInteger)
                    return val;
                if (val == null)
                    throw new JMFSchemaViolationException("BigInteger==null");
                throw new JMFSchemaViolationException(val.GetType().FullName);
            }
            /// <summary>
            /// The prefix written here is the length of the array from ToByteArray, not the figure
            /// from GetEncodedLength, and it is followed by exactly those bytes.
            /// </summary>
            public override int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                    throw new System.ArgumentNullException();

                BigInteger i = (BigInteger) val;
                // get the size of the bytearray.
                byte[] byteArray = i.ToByteArray();

                ArrayUtil.WriteInt(frame, offset, byteArray.Length);

                // copy the bytes
                ArrayUtil.WriteBytes(frame, offset + 4, byteArray);
                return offset + 4 + byteArray.Length;
            }
            /// <summary>
            /// No null marker here, so the prefix is always a byte count. Getting the same value
            /// back relies on the byte-array constructor reading the byte order that ToByteArray
            /// produced.
            /// </summary>
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                // get the size of the bytearray
                int len = ArrayUtil.ReadInt(frame, offset);
                JSListCoder.SanityCheck(len, frame, offset);

                // create a byteArray and fill it up
                byte[] byteArray = new byte[len];
                System.Array.Copy(frame, offset + 4, byteArray, 0, len);

                return new BigInteger(byteArray);
            }
            public override System.Object Copy(System.Object val, int indirect)
            {
                return val;
            }
            private JSBaseTypes enclosingInstance;
        }
        
        private static JSCoder BigIntegerCoder = new JSBigIntegerCoder(null);
        
        /// <summary>
        /// Coder for IDREF
        /// </summary>
        internal class JSIDREFCoder : AbstractJSCoder
        {
            public JSIDREFCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            internal void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public Impl.JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            /// <summary>
            /// An address travels as its Content byte array, so its size and layout are exactly the
            /// byte-array coder's: a prefix plus Content, or just the -1 prefix for null.
            /// </summary>
            public override int GetEncodedLength(System.Object value, int indirect, JMFMessage message)
            {
                if (value != null)
                    value = ((JMFAddress) value).Content;
                // Goes through the static ByteArrayCoder field, not baseTypes, so a coder
                // installed with SetCoder for byte arrays does not change how addresses are
                // written.
                return ByteArrayCoder.GetEncodedLength(value, indirect, message);
            }
            public override System.Object Validate(System.Object val, int indirect)
            {
                if (val is JMFAddress || val == null)
                    return val;
                throw new JMFSchemaViolationException(val.GetType().FullName);
            }
            public override int Encode(byte[] frame, int offset, System.Object value, int indirect, JMFMessage message)
            {
                if (value != null)
                    value = ((JMFAddress) value).Content;
                return ByteArrayCoder.Encode(frame, offset, value, indirect, message);
            }
            /// <summary>
            /// Decodes a plain byte array and wraps it in a new JMFAddress; the -1 marker comes
            /// back as null rather than as an address.
            /// </summary>
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                System.Object value = ByteArrayCoder.Decode(frame, offset, indirect, message);
                if (value != null)
                    value = new JMFAddress((byte[]) value);
                return value;
            }
            /// <summary>
            /// Builds a new JMFAddress from the existing one through its JMFAddress constructor,
            /// whereas most coders here return the same object.
            /// </summary>
            public override System.Object Copy(System.Object val, int indirect)
            {
                return new JMFAddress((JMFAddress) val);
            }
            private JSBaseTypes enclosingInstance;
        }
        
        private static JSBaseTypes.JSIDREFCoder IDREFCoder = new JSBaseTypes.JSIDREFCoder(null);
        
        /// <summary>
        /// Coder for a list of simple types
        /// </summary>
        internal class JSSimpleListCoder : AbstractJSCoder
        {
            public JSSimpleListCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            internal void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public Impl.JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;

                }
            }
            /// <summary>
            /// 8 bytes for the total-length and count fields, plus each item's tagged size from the
            /// any-simple-type coder. For the list ["ab"] that is 8 + (5 + 4 + 2) = 19.
            /// </summary>
            public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
            {
                int length = 8;
                IList alist = (IList) val;
                for (System.Collections.IEnumerator iter = alist.GetEnumerator(); iter.MoveNext(); )
                {
                    System.Object item = iter.Current;
                    length += AnySimpleTypeCoder.GetEncodedLength(item, indirect, message);
                }

                return length;
            }
            /// <summary>
            /// Checks only that the value is an IList. Items are checked when the any-simple-type
            /// coder looks up their type and throws for an unmapped one.
            /// </summary>
            public override System.Object Validate(System.Object val, int indirect)
            {
                if (val is IList)
                    return val;
                if (val == null)
                    throw new JMFSchemaViolationException("IList== null");
                throw new JMFSchemaViolationException(val.GetType().FullName);
            }
            /// <summary>
            /// Layout: a 4-byte length covering everything after itself, a 4-byte item count, then
            /// each item in the any-simple-type form (length, type byte, payload).
            /// </summary>
            public override int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
            {
                IList list = (IList) val;

                // The count goes in first and the total length is left for later, because the
                // length is known only after every item has been encoded.
                ArrayUtil.WriteInt(frame, offset + 4, list.Count);
                int itemOffset = offset + 8;

                for (System.Collections.IEnumerator iter = list.GetEnumerator(); iter.MoveNext(); )
                {
                    System.Object item = iter.Current;
                    itemOffset = AnySimpleTypeCoder.Encode(frame, itemOffset, item, indirect, message);
                }

                // Back-fills the length as the number of bytes after the prefix itself. For ["ab"]
                // the items end at offset + 19, so 19 - 4 = 15 is stored.
                ArrayUtil.WriteInt(frame, offset, itemOffset - offset - 4);

                return itemOffset;
            }
            /// <summary>
            /// Always returns a new ArrayList. Each item is decoded from its own length prefix, and
            /// every read is kept inside the span the list's length declares.
            /// </summary>
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                IList list = new ArrayList();
                int listLength = ArrayUtil.ReadInt(frame, offset);
                JSListCoder.SanityCheck(listLength, frame, offset);
                int end = offset + 4 + listLength;
                int count = ArrayUtil.ReadInt(frame, offset + 4);
                // Each item needs at least 5 bytes (a 4-byte length and a type byte), and the
                // count takes 4, so a list of listLength bytes holds at most (listLength - 4) / 5
                // items. With listLength 15 that is 2, so a count of 3 is rejected as corruption.
                if (listLength < 4 || count < 0 || count > (listLength - 4) / 5)
                    throw new JMFMessageCorruptionException("Bad count: " + count + " at offset " + offset);
                offset = offset + 8;
                for (int i = 0; i < count; i++)
                {
                    // Refuses to read an item header that would run past end.
                    if (end - offset < 5)
                        throw new JMFMessageCorruptionException("Bad length: " + " at offset " + offset);
                    int itemLength = ArrayUtil.ReadInt(frame, offset);
                    // The item length includes its type byte, so it must be at least 1 and fit in
                    // the bytes left after its own 4-byte prefix.
                    if (itemLength < 1 || itemLength > end - offset - 4)
                        throw new JMFMessageCorruptionException("Bad length: " + itemLength + " at offset " + offset);
                    list.Add(AnySimpleTypeCoder.Decode(frame, offset, indirect, message));
                    // Skips the prefix and the item. A tagged "ab" has item length 7, so the next
                    // item starts 11 bytes later.
                    offset += 4 + itemLength;
                }
                return list;
            }
            
            /// <summary>
            /// A new ArrayList holding the same element references; the elements themselves are not
            /// copied.
            /// </summary>
            public override System.Object Copy(System.Object val, int indirect)
            {
                return new ArrayList((ICollection) val);
            }
            private JSBaseTypes enclosingInstance;
        }
        
        private static JSCoder SimpleListCoder = new JSSimpleListCoder(null);
        
        /// <summary>
        /// AnySimpleTypeCoder
        /// </summary>
        internal class JSAnySimpleTypeCoder : AbstractJSCoder
        {
            public JSAnySimpleTypeCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            internal void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public Impl.JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;

                }
            }
            /// <summary>
            /// Picks the type code for a value from its runtime type. The code indexes baseTypes
            /// and is also written into the frame as the tag byte.
            /// </summary>
            private int GetTypeInfo(System.Object val)
            {
                // Null is treated as a string, so it travels as the string coder's -1 marker under
                // the string type code.
                if (val == null)
                    return (int) TypeCodeType.STRING;
                // Arrays implement IList, so byte[] is excluded here to reach its own classTypes
                // entry. Any other list or array, such as an int[], is encoded as a simple list.
                if (val is IList && val.GetType() != typeof(byte[]))
                    return (int) TypeCodeType.SIMPLELIST;
                System.Type type = val.GetType();
                // The lookup is by exact runtime type, so a subclass of a mapped type is not found
                // and is rejected below.
                System.Object objecttype = classTypes[type];
                if (objecttype == null)
                    throw new JMFSchemaViolationException(val.GetType().FullName);
                return ((System.Int32) objecttype);
            }
            /// <summary>
            /// 5 extra bytes: a 4-byte length and a 1-byte type code ahead of the inner coder's
            /// output. Inner coders get indirect 0 whatever indirect was passed in.
            /// </summary>
            public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
            {
                int type = GetTypeInfo(val);
                JSBaseTypes o = baseTypes[type];
                return 5 + o.coder.GetEncodedLength(val, 0, message);
            }
            public override System.Object Validate(System.Object val, int indirect)
            {
                int type = GetTypeInfo(val);
                JSBaseTypes o = baseTypes[type];
                return o.coder.Validate(val, 0);

            }
            public override int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
            {
                int type = GetTypeInfo(val);
                JSBaseTypes o = baseTypes[type];
                // The length prefix counts the type byte plus the payload, so a tagged "ab" stores
                // 1 + 6 = 7, and the payload starts at offset + 5.
                ArrayUtil.WriteInt(frame, offset, 1+o.coder.GetEncodedLength(val, 0, message));
                 frame[offset+4]=(byte) type;
                return o.coder.Encode(frame, offset + 5, val, 0, message);
            }
            /// <summary>
            /// Reads only the type byte at offset + 4 and ignores the 4-byte item length, so bounds
            /// checks on that length are left to callers such as the simple-list decoder.
            /// </summary>
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                // The tag is read as a signed byte, so stored values from 128 to 255 become
                // negative and fail the range check.
                int type = (sbyte) frame[offset+4];
                // Index 0 of baseTypes is null, so code 0 is rejected along with any code past the
                // end of the table.
                if (type < 1 || type >= baseTypes.Length)
                    throw new JMFMessageCorruptionException("Bad type: " + type + " at offset " + offset);
                return baseTypes[type].coder.Decode(frame, offset + 5, 0, message);
            }
            /// <summary>
            /// Delegates to the coder for the value's runtime type, so the copy is only as deep as
            /// that coder's Copy.
            /// </summary>
            public override System.Object Copy(System.Object val, int indirect)
            {
                int type = GetTypeInfo(val);
                JSBaseTypes o = baseTypes[type];
                return o.coder.Copy(val, 0);
            }
            private JSBaseTypes enclosingInstance;
        }
        
        private static JSCoder AnySimpleTypeCoder = new JSAnySimpleTypeCoder(null);

        /// <summary>
        /// Byte fixed length coders. Used to encode Byte8 and Byte12
        /// </summary>
        internal class JSByteFixedCoder : AbstractJSCoder
        {
            /// <summary>
            /// size_ is the exact payload length this instance accepts; the static instances use 8
            /// and 12.
            /// </summary>
            public JSByteFixedCoder(JSBaseTypes enclosingInstance, int size)
            {
                size_ = size;
                InitBlock(enclosingInstance);
            }
            internal void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public Impl.JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;

                }
            }
            /// <summary>
            /// Always one length byte plus size_ bytes, null included. The 8-byte coder therefore
            /// always takes 9 bytes, which matches the length column of its baseTypes row.
            /// </summary>
            public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
            {
                return size_ + 1;
            }
            /// <summary>
            /// Accepts null, or an array of exactly size_ bytes. A 7-byte array given to the 8-byte
            /// coder throws with the message "byte8 size: 7".
            /// </summary>
            public override System.Object Validate(System.Object val, int indirect)
            {
                if (val == null)
                    return val;
                if (val is byte[])
                {
                    if (((byte[])val).Length  == size_)
                        return val;
                    else
                    {
                        throw new JMFSchemaViolationException("byte" + size_ + " size: " + ((byte[]) val).Length);
                    }
                }

                throw new JMFSchemaViolationException(val.GetType().FullName);
            }
            public override int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
            {
                // Null writes a 0 length byte but still moves past the size_ payload bytes,
                // leaving them as they were in frame, so every value of this type takes the same
                // space.
                if (val == null)
                    frame[offset] = (byte) 0;
                else
                {
                    frame[offset] = (byte) size_;
                    System.Array.Copy((byte[]) val, 0, frame, offset + 1, size_);
                }
                return offset + 1 + size_;
            }
            /// <summary>
            /// The first byte must be 0 (null) or exactly size_; any other value is treated as
            /// corruption. A value is returned as a new array copied out of frame.
            /// </summary>
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int l=frame[offset];
                if (l == 0)
                    return null;
                if (l != size_)
                    throw new JMFMessageCorruptionException("Bad length: " + " at offset " + offset);
                byte[] byteArray = new byte[size_];
                System.Array.Copy(frame, offset + 1, byteArray, 0, size_);
                return byteArray;
            }
            public override System.Object Copy(System.Object val, int indirect)
            {
                return val;
            }
            private int size_;
            private JSBaseTypes enclosingInstance;
        }
        
        private static JSCoder Byte8Coder = new JSByteFixedCoder(null, 8);
        private static JSCoder Byte12Coder = new JSByteFixedCoder(null, 12);
        
        /// <summary>
        /// Coder for a QName. QName are presented as XMLQualifiedName
        /// </summary>
        internal sealed class JSQNameCoder : AbstractJSCoder
        {
            /// <summary>
            /// Size is three strings: namespace, local name and prefix, each a 4-byte prefix plus
            /// UTF-8 bytes, or -1 for null. A null QName therefore takes 12 bytes, and ns1:item in
            /// namespace urn takes (4+3) + (4+4) + (4+3) = 22.
            /// </summary>
            public override int GetEncodedLength(System.Object val, int indirect, JMFMessage msg)
            {
                System.String namespaceURI = null;
                System.String localName = null;
                System.String prefix = null;

                if (val != null)
                {
                    System.Xml.XmlQualifiedName qName = (System.Xml.XmlQualifiedName) val;
                    namespaceURI = qName.Namespace;
                    System.String name = qName.Name;
                    // A colon splits the name into prefix and local name: ns1:item gives prefix
                    // ns1 and local name item. Encode splits it the same way, so the two sizes
                    // agree.
                    if (name.IndexOf(':') > -1)
                    {
                        System.String[] splitText = name.Split(new char[] {':'});
                        prefix = splitText[0];
                        localName = splitText[1];
                    }
                    else
                    {
                        // no prefix: written as a null string, so that an empty prefix (a name
                        // starting with ':') still reads back with its colon
                        localName = name;
                        prefix = null;
                    }
                }

                return StringCoder.GetEncodedLength(namespaceURI, indirect, msg) + StringCoder.GetEncodedLength(localName, indirect, msg) + StringCoder.GetEncodedLength(prefix, indirect, msg);
            }
            public override System.Object Validate(System.Object val, int indirect)
            {
                if (val is System.Xml.XmlQualifiedName || val == null)
                    return val;
                throw new JMFSchemaViolationException(val.GetType().FullName);
            }
            /// <summary>
            /// Writes namespace, local name and prefix in that order. A null QName writes all three
            /// as null strings, and a name without a colon writes prefix as a null string.
            /// </summary>
            public override int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage msg)
            {
                System.String namespaceURI = null;
                System.String localName = null;
                System.String prefix = null;

                if (val != null)
                {
                    System.Xml.XmlQualifiedName qName = (System.Xml.XmlQualifiedName) val;
                    namespaceURI = qName.Namespace;
                    System.String name = qName.Name;
                    if (name.IndexOf(':') > -1)
                    {
                        System.String[] splitText = name.Split(new char[] {':'});
                        prefix = splitText[0];
                        localName = splitText[1];
                    }
                    else
                    {
                        // no prefix: written as a null string, so that an empty prefix (a name
                        // starting with ':') still reads back with its colon
                        localName = name;
                        prefix = null;
                    }
                }
                // This order must match Decode, which reads namespace, local name and prefix in
                // turn.
                offset = StringCoder.Encode(frame, offset, namespaceURI, indirect, msg);
                offset = StringCoder.Encode(frame, offset, localName, indirect, msg);
                offset = StringCoder.Encode(frame, offset, prefix, indirect, msg);
                return offset;
            }
            /// <summary>
            /// Finds where the second and third strings start by skipping each 4-byte prefix and,
            /// unless the prefix is -1, the bytes it counts. With namespace urn, the local name
            /// starts at offset + 7.
            /// </summary>
            public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage msg)
            {
                int o = offset;
                int lengthN = ArrayUtil.ReadInt(frame, o);
                int nextOffset = o + 4;
                if (lengthN != - 1)
                    nextOffset += lengthN;
                int lengthL = ArrayUtil.ReadInt(frame, nextOffset);
                int nextnextOffset = nextOffset + 4;
                if (lengthL != - 1)
                    nextnextOffset += lengthL;
                // All three strings are decoded even when the QName turns out to be null, and the
                // method returns the QName rather than an end offset.
                System.String namespaceURI = (System.String) StringCoder.Decode(frame, o, indirect, msg);
                System.String localName = (System.String) StringCoder.Decode(frame, nextOffset, indirect, msg);
                System.String prefix = (System.String) StringCoder.Decode(frame, nextnextOffset, indirect, msg);
                // A null local name means the whole QName was written as null, so the namespace
                // and prefix read are dropped.
                if (localName == null)
                    return null;
                // A null prefix yields the bare local name; otherwise the name is
                // rebuilt as prefix:local.
                System.String qualifiedName = (prefix == null) ? localName : prefix + ":" + localName;
                // XmlQualifiedName stores a null namespace as an empty string, so a QName written
                // with a null namespace comes back with Namespace equal to the empty string.
                return new System.Xml.XmlQualifiedName(qualifiedName, namespaceURI);
            }
            public override System.Object Copy(System.Object val, int indirect)
            {
                return val;
            }
        }
        private static JSBaseTypes.JSQNameCoder QNameCoder = new JSBaseTypes.JSQNameCoder();

        /// <summary>
        /// The runtime type a row stands for. classTypes is built from it, and several rows share
        /// byte[] or Object.
        /// </summary>
        internal System.Type type;
        /// <summary>
        /// Payload size for the fixed byte-array rows (8 and 12); -1 in every other row.
        /// </summary>
        internal int typeSize;
        /// <summary>
        /// Encoded size in bytes for fixed-size rows: 1 for bool and byte, 8 for long and DateTime,
        /// 9 and 13 for the fixed byte rows. It is -1 where the size depends on the value.
        /// </summary>
        internal int length;
        /// <summary>
        /// Not readonly, so SetCoder can swap it at run time, and code that reads the table picks
        /// up the change on its next call.
        /// </summary>
        internal JSCoder coder;
        /// <summary>
        /// One row of the baseTypes table, which is indexed by type code; index 0 of that table
        /// holds null, so no row has code 0.
        /// </summary>
        public JSBaseTypes(System.Type type, int typeSize, int length, JSCoder coder)
        {
            this.type = type;
            this.typeSize = typeSize;
            this.length = length;
            this.coder = coder;
        }
        
        /// <summary>
        /// Replaces the coder for one type code in the shared table and returns the previous one so
        /// that it can be put back. Every user of baseTypes sees the change, including the list and
        /// any-simple-type coders, but coders that call a static coder field directly do not: QName
        /// keeps the old string coder and IDREF keeps the old byte-array coder.
        /// </summary>
        public static JSCoder SetCoder(TypeCodeType type, JSCoder coder)
        {
            int t = (int)type;
            if (t < 0 || t >= baseTypes.Length)
                throw new System.ArgumentOutOfRangeException("type");
            if (coder == null)
                throw new System.ArgumentNullException("coder");
            JSCoder old = baseTypes[t].coder;
            baseTypes[t].coder = coder;
            return old;
        }
        /// <summary>  Main body of mapping table from typecodes to coders and to types/typesizes. </summary>
        internal static JSBaseTypes[] baseTypes = new JSBaseTypes[]{null, new JSBaseTypes(typeof(bool), - 1, 1, JSCoder_Fields.BOOLEAN), new JSBaseTypes(typeof(byte), - 1, 1, JSCoder_Fields.BYTE), new JSBaseTypes(typeof(short), - 1, 2, JSCoder_Fields.SHORT), new JSBaseTypes(typeof(char), - 1, 2, JSCoder_Fields.CHAR), new JSBaseTypes(typeof(int), - 1, 4, JSCoder_Fields.INT), new JSBaseTypes(typeof(long), - 1, 8, JSCoder_Fields.LONG), new JSBaseTypes(typeof(float), - 1, 4, JSCoder_Fields.FLOAT), new JSBaseTypes(typeof(double), - 1, 8, JSCoder_Fields.DOUBLE), new JSBaseTypes(typeof(System.String), - 1, - 1, StringCoder), new JSBaseTypes(typeof(BigDecimalHolder), - 1, - 1, DecimalCoder), new JSBaseTypes(typeof(System.DateTime), - 1, 8, DateCoder), new JSBaseTypes(typeof(byte[]), - 1, - 1, ByteArrayCoder), new JSBaseTypes(typeof(System.Object), - 1, - 1, AnySimpleTypeCoder), new JSBaseTypes(typeof(BigInteger), - 1, - 1, BigIntegerCoder), new JSBaseTypes(typeof(JMFAddress), - 1, - 1, IDREFCoder), new JSBaseTypes(typeof(IList), - 1, - 1, SimpleListCoder), new JSBaseTypes(typeof(byte[]), 8, 9, Byte8Coder), new JSBaseTypes(typeof(byte[]), 12, 13, Byte12Coder), new JSBaseTypes(typeof(System.Xml.XmlQualifiedName), - 1, - 1, QNameCoder), new JSBaseTypes(typeof(System.Object), - 1, - 1, ByteArrayCoder)};
        
        /// <summary>
        /// Maps XSD built-in type names to type codes. Keys are case-sensitive, and a name that is
        /// missing looks up as null.
        /// </summary>
        internal static System.Collections.Hashtable xsdTypeNames;
        /// <summary>
        /// Runs after every static field initializer, so baseTypes and all the coders already exist
        /// when classTypes is built from the table below.
        /// </summary>
        static JSBaseTypes()
        {
            xsdTypeNames = new System.Collections.Hashtable();
            {
                xsdTypeNames["boolean"] = TypeCodeType.BOOLEAN;
                xsdTypeNames["byte"] = TypeCodeType.BYTE;
                xsdTypeNames["short"] = TypeCodeType.SHORT;
                // unsignedShort has a 16-bit unsigned range, the same as char, so it uses the char
                // code.
                xsdTypeNames["unsignedShort"] = TypeCodeType.CHAR;
                xsdTypeNames["int"] = TypeCodeType.INT;
                xsdTypeNames["long"] = TypeCodeType.LONG;
                xsdTypeNames["float"] = TypeCodeType.FLOAT;
                xsdTypeNames["double"] = TypeCodeType.DOUBLE;
                xsdTypeNames["string"] = TypeCodeType.STRING;
                xsdTypeNames["decimal"] = TypeCodeType.DECIMAL;
                // The XSD date, time and duration names all share the one 8-byte DateTime code.
                xsdTypeNames["duration"] = TypeCodeType.DATETIME;
                xsdTypeNames["dateTime"] = TypeCodeType.DATETIME;
                xsdTypeNames["time"] = TypeCodeType.DATETIME;
                xsdTypeNames["date"] = TypeCodeType.DATETIME;
                xsdTypeNames["gYearMonth"] = TypeCodeType.DATETIME;
                xsdTypeNames["gYear"] = TypeCodeType.DATETIME;
                xsdTypeNames["gMonthDay"] = TypeCodeType.DATETIME;
                xsdTypeNames["gDay"] = TypeCodeType.DATETIME;
                xsdTypeNames["gMonth"] = TypeCodeType.DATETIME;
                xsdTypeNames["hexBinary"] = TypeCodeType.BINARY;
                xsdTypeNames["base64Binary"] = TypeCodeType.BINARY;
                xsdTypeNames["anyURI"] = TypeCodeType.STRING;
                xsdTypeNames["QName"] = TypeCodeType.QNAME;
                xsdTypeNames["object"] = TypeCodeType.OBJECT;
                xsdTypeNames["NOTATION"] = TypeCodeType.STRING;
                xsdTypeNames["normalizedString"] = TypeCodeType.STRING;
                xsdTypeNames["token"] = TypeCodeType.STRING;
                xsdTypeNames["language"] = TypeCodeType.STRING;
                xsdTypeNames["NMTOKEN"] = TypeCodeType.STRING;
                // The XSD list types NMTOKENS, IDREFS and ENTITIES use the simple-list coder.
                xsdTypeNames["NMTOKENS"] = TypeCodeType.SIMPLELIST;
                xsdTypeNames["Name"] = TypeCodeType.STRING;
                xsdTypeNames["NCName"] = TypeCodeType.STRING;
                xsdTypeNames["ID"] = TypeCodeType.STRING;
                xsdTypeNames["IDREF"] = TypeCodeType.IDREF;
                xsdTypeNames["IDREFS"] = TypeCodeType.SIMPLELIST;
                xsdTypeNames["ENTITY"] = TypeCodeType.STRING;
                xsdTypeNames["ENTITIES"] = TypeCodeType.SIMPLELIST;
                // Integer types with no fixed bound, and unsignedLong, whose top values exceed
                // long, use the BigInteger code.
                xsdTypeNames["integer"] = TypeCodeType.BIGINTEGER;
                xsdTypeNames["positiveInteger"] = TypeCodeType.BIGINTEGER;
                xsdTypeNames["nonPositiveInteger"] = TypeCodeType.BIGINTEGER;
                xsdTypeNames["negativeInteger"] = TypeCodeType.BIGINTEGER;
                xsdTypeNames["nonNegativeInteger"] = TypeCodeType.BIGINTEGER;
                xsdTypeNames["unsignedLong"] = TypeCodeType.BIGINTEGER;
                // unsignedInt can exceed int's maximum, so it is widened to long.
                xsdTypeNames["unsignedInt"] = TypeCodeType.LONG;
                xsdTypeNames["anySimpleType"] = TypeCodeType.ANYSIMPLETYPE;
                // byte8 and byte12 select the fixed 8- and 12-byte coders.
                xsdTypeNames["byte8"] = TypeCodeType.BYTE8;
                xsdTypeNames["byte12"] = TypeCodeType.BYTE12;
            }


            // Reverse map from runtime type to type code, read by the any-simple-type coder.
            classTypes = new System.Collections.Hashtable();
            // Walks the table from the end down to index 1, so that where rows share a type the
            // lowest index wins. byte[] ends at 12, the ByteArrayCoder row, rather than 17 or 18,
            // and Object ends at 13 rather than 20. Index 0 is null and is skipped.
            for (int i = baseTypes.Length - 1; i > 0; i--)
            {
                classTypes[baseTypes[i].type]= i;
            }
            // Replaces the loop's plain int indexes for the primitive types with the named type
            // codes.
            classTypes[typeof(bool)] = TypeCodeType.BOOLEAN;
            classTypes[typeof(byte)] = TypeCodeType.BYTE;
            classTypes[typeof(short)] = TypeCodeType.SHORT;
            classTypes[typeof(char)] = TypeCodeType.CHAR;
            classTypes[typeof(int)]= TypeCodeType.INT;
            classTypes[typeof(long)] = TypeCodeType.LONG;
            classTypes[typeof(float)] = TypeCodeType.FLOAT;
            classTypes[typeof(double)] = TypeCodeType.DOUBLE;

        }


        /// <summary>
        /// Filled only by the static constructor above; keys are exact System.Type objects.
        /// </summary>
        internal static System.Collections.Hashtable classTypes;
    }
}
