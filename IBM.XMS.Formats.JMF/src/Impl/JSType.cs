using System;
using System.Text;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    public abstract class JSType : JMFType
    {
        /// <summary>
        /// Type codes written as the first byte of each encoded type; CreateJSType switches on
        /// them, so their values are part of the wire format.
        /// </summary>
        internal const int DYNAMIC = 1;
        internal const int PRIMITIVE = 2;
        internal const int TUPLE = 3;
        internal const int VARIANT = 4;
        internal const int ARRAY = 5;
        internal const int ENUM = 6;

        /// <summary>
        /// Prefix marker for a field that carries a non-normal priority, written as the byte 0xFF;
        /// CreateJSType reads type codes as signed bytes, so it reads the marker back as -1.
        /// </summary>
        internal const int PRIORITY = -1;

        // Optional name in tuple
        private string featureName = null;

        // Set at schema creation (resolution) time, when we walk the type tree
        internal JSType parent = null;
        /// <summary>
        /// Stays -1 until the type tree is walked at schema resolution time; -1 means no parent
        /// position has been assigned.
        /// </summary>
        internal int siblingPosition = -1;

        // Set by user.
        private Object association = null;
        /// <summary>
        /// Copied across by UpdateAssociations together with the association and feature name.
        /// </summary>
        private bool referenceable = false;

        // There are some minor changes to the toString representation when we are marshaling a
        // DMF.
        private bool isDMF = false;

        public abstract void SetPriority(int NewPriority);

        public abstract void Format(StringBuilder fmt,
                                    Hashtable done,
                                    Hashtable toDo,
                                    int indent);

        public abstract void EncodeType(byte[] frame, int[] limits);

        public abstract int EncodedTypeLength();

        public abstract void EncodeDMFType(byte[] frame, int[] limits);

        public abstract int EncodedDMFTypeLength();

        //
        // *** Public interface
        //

        /// <summary>
        /// Get Field name for this type. Null if unnamed.
        /// </summary>

        public virtual String FeatureName
        {
            get { return this.featureName; }
            set { this.featureName = value; }
        }

        /// <summary>
        /// For nested type definitions, the parent nested type, null otherwise.
        /// </summary>

        public virtual JMFType Parent
        {
            get { return this.parent; }
        }

        /// <summary>
        /// For a nested type, the position of this type within its parent.
        /// </summary>

        public virtual int SiblingPosition
        {
            get { return this.siblingPosition; }
        }

        /// <summary>
        /// Get or set the association value. For example, in C++, this might be an
        /// integer expressing the offset into a data object in Java this might be a
        /// java.lang.reflect.Field.
        /// </summary>

        public virtual Object Association
        {
            get { return this.association; }
            set { this.association = value; }
        }

        /// <summary>
        /// Mark the type as referenceable.
        /// </summary>
        public virtual bool Referenceable
        {
            get { return this.referenceable; }
            set { this.referenceable = value; }
        }

        /// <summary>
        /// Access isDMF.
        /// </summary>
        public bool IsDMF
        {
            get { return this.isDMF; }
            set { this.isDMF = value; }
        }

        /// <summary>
        /// Copies the user-set association, feature name and referenceable flag from another type.
        /// Throws InvalidOperationException unless both are exactly the same runtime class; a
        /// subclass does not match.
        /// </summary>
        public virtual void UpdateAssociations( JMFType type )
        {
            if ( type.GetType() != GetType() )
                throw new System.InvalidOperationException();

            association = type.Association;
            featureName = type.FeatureName;
            referenceable = type.Referenceable;
        }



        /// <summary>
        /// Get the number of distinct values this type can hold.
        /// </summary>
        public virtual BigInteger MultiChoiceCount
        {
            get { return this.multiChoiceCount; }
        }

        /// <summary>
        /// Recomputes the count through the virtual hook, so nested types can derive it from their
        /// children. The base version returns the stored value, which starts at one.
        /// </summary>
        internal BigInteger SetMultiChoiceCount()
        {
            return SetMultiChoiceCountInternal();
        }

        public override string ToString()
        {

            StringBuilder format = new StringBuilder();
            Hashtable oldToDo = new Hashtable();
            Hashtable done = new Hashtable();

            // Do formatting
            done.Add(this, null);
            // This type goes into done first, so a reference back to it is never queued.
            Format(format, done, oldToDo, 0);

            while (oldToDo.Count != 0)
            {
                // Types found while printing this round go into a fresh table. Adding to oldToDo
                // while enumerating it would invalidate the enumerator.
                Hashtable newToDo = new Hashtable();

                IDictionaryEnumerator iterator = oldToDo.GetEnumerator();

                while (iterator.MoveNext())
                {
                    JSType jsType = (JSType)iterator.Key;

                    if (jsType != null)
                    {

                        // do the separator
                        if (!isDMF)
                        {
                            format.Append(",");
                        }
                        format.Append("\n");

                        // Hashtable.Add throws if the key is already present, so the same type
                        // must not be queued under two keys in one pass.
                        done.Add(jsType, null);
                        jsType.Format(format, done, newToDo, 0);

                    }
                }
                // The loop ends when a whole round queues nothing new.
                oldToDo = newToDo;
            }

            return format.ToString();
        }

        protected virtual void FormatName(StringBuilder fmt, int indentLevel)
        {
            Indent(fmt, indentLevel);
            String featureName = this.FeatureName;
            if ((featureName != null) && (featureName.Length > 0))
            {
                fmt.Append(featureName);
                // In DMF output, tuple and repeated names are followed by a space; every other
                // case uses ": ".
                if (isDMF && ((this is JMF.Impl.JSTuple) || (this is JMF.Impl.JSRepeated)))
                    fmt.Append(" ");
                else
                    fmt.Append(": ");
            }
        }

        protected virtual void Indent(StringBuilder fmt, int indentLevel)
        {
            // 1 space per level of indenting
            for (int i = 0; i < indentLevel; i++)
            {
                fmt.Append(" ");
            }
        }


        //
        // *** Schema creation internal interface
        //

        /// <summary>
        /// Create a type that corresponds  to the data at the current limits index.
        /// Update the index as necessary.
        /// </summary>

        internal static JSType CreateJSType(byte[] frame, int[] limits, bool isDMF)
        {

            int typeCode = (sbyte)GetByte(frame, limits);

            JSType jsType = null;

            switch (typeCode)
            {
                case PRIMITIVE:
                    jsType = new JSPrimitive(frame, limits);
                    break;
                case DYNAMIC:
                    jsType = new JSDynamic();
                    break;
                case ARRAY:
                    jsType = new JSRepeated(frame, limits, isDMF);
                    break;
                case TUPLE:
                    jsType = new JSTuple(frame, limits, isDMF);
                    break;
                case VARIANT:
                    jsType = new JSVariant(frame, limits, isDMF);
                    break;
                case ENUM:
                    jsType = new JSEnum(frame, limits, isDMF);
                    break;
                // A priority prefix is followed by the priority byte and then a complete nested
                // type, which gets that priority.
                case PRIORITY:
                    // See if we have a priority
                    int priority = GetByte(frame, limits);
                    jsType = CreateJSType(frame, limits, isDMF);
                    jsType.SetPriority(priority);
                    break;
                default:
                    // Error
                    return null;
            }

            // The DMF flag is set on the outer type only; nested types get it through the isDMF
            // passed to their constructors.
            if (jsType != null)
            {
                jsType.IsDMF = isDMF;
            }
            return jsType;
        }

        /// <summary>
        /// Reads frame[limits[0]] and moves the cursor forward. Throws InvalidOperationException at
        /// limits[1] rather than reading past the end.
        /// </summary>
        internal static byte GetByte(byte[] frame, int[] limits)
        {

            if (limits[0] < limits[1])
            {
                // We're less.
                return frame[limits[0]++];
            }
            else
            {
                // EOF.
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Reads a count. Standard form: two bytes, big-endian, high byte sign-extended. For
        /// example, 0x01 0x2C gives 300, and 0xFF 0xFF gives -1.
        /// </summary>
        public static int GetCount(byte[] frame, int[] limits, bool isDMF)
        {
            if (!isDMF)
            {
                // Should only occur with enums.
                int nch;

                nch = (((sbyte)GetByte(frame, limits)) << 8);
                nch |= (GetByte(frame, limits) & 0xFF);

                return nch;
            }
            else
            {
                int nch;
                // DMF form: a first byte from 0x00 to 0x7F is the count itself, and 0xFF gives -1.
                // Any other negative byte starts a multi-byte count, with the prefix bits saying
                // how many bytes follow.
                nch = (sbyte)(GetByte(frame, limits) & 0xFF);
                if (nch < -1)
                {
                    // After the sbyte cast, nch is sign-extended to 32 bits. These masks test only
                    // the low byte, so a prefix of 10 means one more byte. For example, 0x81 0x2C
                    // gives 300.
                    if ((nch & 0xc0) == 0x80)
                    {
                        nch = ((nch & 0x3f) << 8) | (GetByte(frame, limits) & 0xff);
                    }
                    else if ((nch & 0xe0) == 0xc0)
                    {
                        // Prefix 110: two more bytes, 21 value bits.
                        nch = ((nch & 0x1f) << 16) | ((GetByte(frame, limits) & 0xff) << 8) | (GetByte(frame, limits) & 0xff);
                    }
                    else if ((nch & 0xf0) == 0xe0)
                    {
                        // Prefix 1110: three more bytes, 28 value bits.
                        nch = ((nch & 0x0f) << 24) | ((GetByte(frame, limits) & 0xff) << 16) | ((GetByte(frame, limits) & 0xff) << 8) | (GetByte(frame, limits) & 0xff);
                    }
                    else
                    {
                        // Prefix 1111 other than 0xFF is not a valid count.
                        throw new System.ArgumentException("frame");
                    }
                }
                return nch;
            }
        }

        /// <summary>
        /// Emit a byte.
        /// </summary>
        internal static void SetByte(byte[] frame, int[] limits, byte val)
        {

            if (limits[0] < limits[1])
            {
                // We're less.
                frame[limits[0]++] = val;
            }
            else
            {
                // EOF.
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Standard count: two bytes, big-endian. Only the low 16 bits of count are written; higher
        /// bits are dropped.
        /// </summary>
        public static void SetCount(byte[] frame, int[] limits, int count)
        {
            SetByte(frame, limits, (byte)(count >> 8));
            SetByte(frame, limits, (byte)(count));
        }

        /// <summary>
        /// DMF count, 1 to 4 bytes, readable by GetCount. For example, 100 is written as 0x64; 300
        /// as 0x81 0x2C; 20000 as 0xC0 0x4E 0x20. A negative count becomes a large uint and is
        /// rejected.
        /// </summary>
        public static void SetDMFCount(byte[] frame, int[] limits, int count)
        {
            uint ucount = (uint)count;
            // A uint is never below zero; only the 28-bit upper limit can reject a value here.
            if (ucount < 0 || ucount > 0x0FFFFFFF)
            {
                throw new System.ArgumentException("ucount = " + ucount);
            }
            else if (ucount < (1 << 7))
            {
                SetByte(frame, limits, (byte)ucount);
            }
            else if (ucount < (1 << 14))
            {
                // Sets bit 15, giving the 10 prefix on the first of two bytes.
                ucount |= (1 << 15);
                SetByte(frame, limits, (byte)(ucount >> 8));
                SetByte(frame, limits, (byte)(ucount));
            }
            else if (ucount < (1 << 21))
            {
                // Sets bits 22 and 23, giving the 110 prefix on the first of three bytes.
                ucount |= (3 << 22);
                SetByte(frame, limits, (byte)(ucount >> 16));
                SetByte(frame, limits, (byte)(ucount >> 8));
                SetByte(frame, limits, (byte)(ucount));
            }
            else
            {
                // Sets the top three bits, giving the 1110 prefix on the first of four bytes.
                ucount |= (7u << 29);
                SetByte(frame, limits, (byte)(ucount >> 24));
                SetByte(frame, limits, (byte)(ucount >> 16));
                SetByte(frame, limits, (byte)(ucount >> 8));
                SetByte(frame, limits, (byte)(ucount));
            }
        }

        //
        // *** Internal protocol
        //

        protected virtual BigInteger SetMultiChoiceCountInternal()
        {
            return multiChoiceCount;
        }


        /// <summary>
        /// One until a subclass recomputes it through SetMultiChoiceCountInternal.
        /// </summary>
        internal BigInteger multiChoiceCount = BigInteger.One;
    }

    //
    // *** JMF IMPLEMENTATIONS
    //

    /*
     * The interface that JSPrimitive, JSEnum, and JSDynamic have in common
     */
    internal abstract class JSField : JSType, JMFFieldDef, JSCoder
    {
        /// <summary>
        /// Fields at this priority write no priority bytes and print no priority suffix.
        /// </summary>
        private const int NORMAL_PRIORITY = 2;

        private FieldAccessor accessor = null;
        private JSCoder coder = null;


        protected internal JSField()
            : base()
        {
            // By default the field codes its own values; SetCoderInternal can swap in another
            // coder for indirected values.
            coder = this;
        }

        public override void SetPriority(int newPriority)
        {
            priority = newPriority;
        }

        /// <summary>
        /// Appends "(p)" only when the priority is not normal. DMF output shows the code from
        /// DMFUtils instead of the raw number.
        /// </summary>
        internal void FormatPriority(StringBuilder format)
        {
            if (priority != NORMAL_PRIORITY)
            {
                object val;
                if (!IsDMF)
                {
                    val = priority;
                }
                else
                {
                    val = DMFUtils.DMFPriorityCode(priority);
                }

                format.Append('(').Append(val).Append(')');
            }
        }

        /// <summary>
        /// Must match EncodePriority: a marker byte plus a priority byte when the priority is not
        /// normal, otherwise nothing.
        /// </summary>
        internal int PriorityLength
        {
            get
            {
                if (priority != NORMAL_PRIORITY)
                    return (1 + 1);
                else
                    return (0);
            }
        }

        internal void EncodePriority(Byte[] frame, int[] limits)
        {
            // Only emit priority if non-normal. E.g., it always defaults to normal.
            if (priority == NORMAL_PRIORITY)
                return;

            // The priority marker and its value must come before the field's own type code;
            // CreateJSType reads them in that order.
            SetByte(frame, limits, unchecked((byte)PRIORITY));
            SetByte(frame, limits, (byte)priority);
        }

        /// <summary>
        /// DMF form is a single byte with no marker, so it must match EncodeDMFPriority.
        /// </summary>
        internal int DMFPriorityLength
        {
            get
            {
                if (priority != NORMAL_PRIORITY)
                    return 1;
                else
                    return 0;
            }
        }

        internal void EncodeDMFPriority(Byte[] frame, int[] limits)
        {
            // Only emit priority if non-normal. E.g., it always defaults to normal.
            if (priority == NORMAL_PRIORITY)
                return;

            SetByte(frame, limits, (byte)DMFUtils.DMFPriority(priority));
        }

        //
        // *** JMFFieldDef IMPLEMENTATION
        //

        /// <summary>
        /// Access field accessor.
        /// </summary>
        /// <returns>-1 if accessor is not associated with a schema.</returns>
        public virtual int Accessor
        {
            // Gives the accessor of the schema added most recently; GetAccessor looks one up by
            // schema.
            get { return (this.accessor == null) ? -1 : accessor.accessor; }
        }

        /// <summary>
        /// Access field priority.
        /// </summary>
        public virtual int Priority
        {
            get { return this.priority; }
        }

        internal virtual JSCoder Coder
        {
            get { return this.coder; }
        }

        public virtual int Indirection
        {
            // -1 unless the coder is a list coder.
            get { return (coder is JSListCoder) ? ((JSListCoder)coder).indirect : -1; }
        }


        /// <summary>
        /// Walks the accessor chain, newest first, comparing schemas by reference. Returns -1 if
        /// none matches.
        /// </summary>
        public virtual int GetAccessor(JMFSchema schema)
        {
            FieldAccessor cur = accessor;
            while (cur != null)
            {
                if (schema == cur.schema)
                {
                    return cur.accessor;
                }
                cur = cur.next;
            }
            return -1;
        }

        internal void SetAccessor(int newAccessor, JMFSchema schema)
        {
            SetAccessorInternal(newAccessor, schema);
        }


        /// <summary>
        /// Generic validation and conversion hook.
        /// </summary>
        /// <param name="val">to validate</param>
        /// <param name="indirect">indirection level</param>
        /// <returns></returns>
        public abstract Object Validate(Object val, int indirect);

        /// <summary>
        /// Calculate encoded length, not including 4-byte tag.
        /// </summary>
        /// <param name="val">(validated) value to encode.</param>
        /// <param name="indirect">level of indirection </param>
        /// <returns></returns>
        public abstract int GetEncodedLength(Object val, int indirect,
                                               JMFMessage message);


        /// <summary>
        /// Encode a value.  Remember to write tag; use this.Accessor.  Begin with
        /// message length which is known in advance since this method always gets
        /// called by a message or a list.
        /// </summary>
        /// <param name="val">(validated) value to encode.</param>
        /// <param name="indirect">indirection level</param>
        /// <returns></returns>
        public abstract int Encode(Byte[] frame, int offset, Object val,
                                     int indirect, JMFMessage message);


        /// <summary>
        /// Decode a value. Remember to check the tag when appropriate; use this.Accessor.
        /// </summary>
        /// <param name="indirect">indirection level</param>
        /// <returns>the decoded value</returns>
        public abstract Object Decode(Byte[] frame, int offset, int indirect,
                                        JMFMessage message);


        /// <summary>
        /// Make a copy of val, if called for.
        /// </summary>
        /// <param name="val">to copy</param>
        /// <param name="indirect">Indirection level</param>
        /// <returns>The copy</returns>
        public abstract Object Copy(Object val, int indirect);


        /// <summary>
        /// Calculate encoded length, not including 4-byte tag.
        /// </summary>
        /// <param name="val">(validated) value to encode.</param>
        /// <param name="indirect">level of indirection </param>
        /// <returns>encoded length</returns>
        public abstract int GetDMFEncodedLength(Object val, int indirect,
                                                  JMFMessage message);


        /// <summary>
        /// Encode a value.
        /// </summary>
        /// <param name="val">(validated) value to encode.</param>
        /// <param name="indirect">indirection level</param>
        /// <returns>offset of byte after the encoding</returns>
        public abstract int EncodeDMF(Byte[] frame, int offset, Object val,
                                        int indirect, JMFMessage message);


        /// <summary>
        /// Decode a value.
        /// </summary>
        /// <param name="indirect">indirection level</param>
        /// <returns>the decoded value</returns>
        public abstract Object DecodeDMF(Byte[] frame, int offset, int indirect,
                                           JMFMessage message);


        /// <summary>
        /// This will be sent to this.coder with indirect-1 as its argument
        /// when indirection is in effect.
        /// </summary>
        public virtual int GetEncodedValueLength(Object val, int indirect,
                                                   JMFMessage message)
        {
            // Level 0 is coded by this field itself; any deeper level is handed to the coder one
            // level lower. The methods below follow the same rule.
            return (indirect == 0)
                     ? GetEncodedLength(val, 0, message)
                     : coder.GetEncodedLength(val, indirect - 1, message);
        }

        public virtual int GetDMFEncodedValueLength(Object val, int indirect,
                                                      JMFMessage message)
        {
            return (indirect == 0)
                     ? GetDMFEncodedLength(val, 0, message)
                     : coder.GetDMFEncodedLength(val, (indirect > 0) ? indirect - 1 : indirect, message);
        }

        /// <summary>
        /// This will be sent to this.coder with indirect-1 as its argument
        /// when indirection is in effect.
        /// </summary>
        public virtual Object ValidateValue(Object val, int indirect)
        {
            return (indirect == 0)
                     ? Validate(val, 0)
                     : coder.Validate(val, indirect - 1);
        }

        /// <summary>
        /// This will be sent to this.coder with indirect-1 as its argument
        /// when indirection is in effect.
        /// </summary>
        public virtual int EncodeValue(Byte[] frame, int offset, Object val,
                                         int indirect, JMFMessage message)
        {
            return (indirect == 0)
                     ? Encode(frame, offset, val, 0, message)
                     : coder.Encode(frame, offset, val, indirect - 1, message);
        }

        public virtual int EncodeDMFValue(Byte[] frame, int offset, Object val,
                                            int indirect, JMFMessage message)
        {
            return (indirect == 0)
                     ? EncodeDMF(frame, offset, val, 0, message)
                     : coder.EncodeDMF(frame, offset, val, indirect - 1, message);
        }

        /// <summary>
        /// This will be sent to this.coder with indirect-1 as its argument
        /// when indirection is in effect.
        /// </summary>
        public virtual Object DecodeValue(Byte[] frame, int offset, int indirect, JMFMessage message)
        {
            // Decoding picks the standard or DMF form from the field's DMF flag, not from a
            // parameter.
            if (!IsDMF)
            {
                return (indirect == 0)
                         ? Decode(frame, offset, 0, message)
                         : coder.Decode(frame, offset, indirect - 1, message);
            }
            else
            {
                return (indirect == 0)
                         ? DecodeDMF(frame, offset, 0, message)
                         : coder.DecodeDMF(frame, offset, indirect - 1, message);
            }
        }

        /// <summary>
        /// This will be sent to this.coder with indirect-1 as its argument
        /// when indirection is in effect.
        /// </summary>
        public virtual Object CopyValue(Object val, int indirect)
        {
            return (indirect == 0)
                     ? Copy(val, 0)
                     : coder.Copy(val, indirect - 1);
        }

        //
        // *** IMPLEMENTATION INTERNALS
        //

        internal void SetCoder(JSCoder newCoder)
        {
            SetCoderInternal(newCoder);
        }

        //
        // *** JMF.IMPL.INTERNAL 
        //

        internal class FieldAccessor
        {
            internal int accessor;
            internal JMFSchema schema;
            internal FieldAccessor next;

            internal FieldAccessor(int accessor, JMFSchema schema, FieldAccessor next)
            {
                this.accessor = accessor;
                this.schema = schema;
                this.next = next;
            }
        }

        //
        // *** PROTOCOLS
        //

        /*
         * Add a schema to this accessor's schema list. It is expected that the
         * encoding procedure will handle this.
         */
        protected virtual void SetAccessorInternal(int accessor, JMFSchema schema)
        {
            // Pushes onto the front of the chain, so an earlier entry for the same schema stays
            // but is hidden.
            this.accessor = new FieldAccessor(accessor, schema, this.accessor);
        }

        internal virtual void SetCoderInternal(JSCoder newCoder)
        {
            coder = newCoder;
        }

        private int priority = NORMAL_PRIORITY;
    }
}
