using System;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
	/// <summary>
	/// Summary description for Implementation of JSVarying lists
	/// </summary>
	/// 
	#region JSVarying List
	///--------------------------------------------------------------------------
	/// <summary>
	/// Implementation of a list of JMF messages.
	/// The size of the objects inside the list vary due to one of two reasons (not both. -
	/// Reason 1: inlined:false, countMode:variant and length = "auto"(default as described in schema)
	/// Reason 2: inlined:true, indirect != 0
	/// indirect = 0 The list consists of items and not pointers to items. Thus 
	/// all elements fill the same amount of space in the list. However, the 
	/// items of lists and tuples do change in size, depending on the size 
	/// of their lists. Because of this, the offsets within the elments of 
	/// the this list may change
	/// indirect >= 1. The list consists of pointers to containers which
	/// consists of items or pointers to items. The size of these containers
	/// may vary. Offsets of these containers also vary</summary>
	///--------------------------------------------------------------------------

	internal sealed class JSVaryingListImpl : JSListImpl, JSVaryingList
	{
		/// <summary>
		/// </summary>
		public JSVaryingListImpl(JSField element, int indirect, Object values)
			: base(element, indirect, values)
		{
        }

        /// <summary>
        /// </summary>
        public JSVaryingListImpl(byte[] contents,
                                   int offset,
                                   JSField element,
                                   int indirect,
                                   bool isDMF,
                                   JSMessageData parent)
            : base(contents, offset, element, indirect, isDMF)
        {
            // Only the DMF form is decoded here; for any other form the base constructor alone
            // reads the contents, and parent is not used.
            if (isDMF) DecodeDMF(contents, offset, element, indirect, parent);
        }

        /// <summary>
        /// Builds an empty list shaped by shape; each level of indirection takes one level of
        /// nesting from shape.
        /// </summary>
        public JSVaryingListImpl(JSVariant variant, Object shape, int indirect, JSMessageData parent)
            : base(variant, indirect, null)
        {
            // Parent is set before any element is built, so nested lists created below can refer
            // back to this list.
            Parent = parent;

            // The cache length comes from shape; every slot starts as null and must be filled
            // before encoding, or encoding throws.
            this.cacheSize = GetSize(shape);
            this.cache = new Object[cacheSize];

            // At indirection zero each slot holds a box message of the boxed schema; at higher
            // levels each slot holds a nested list one level shallower.
            if (indirect == 0)
            {
                JSchema boxed = (JSchema)variant.Boxed;
                for (int i = 0; i < cacheSize; i++)
                {
                    JSMessageImpl box = new JSMessageImpl(boxed);
                    box.IsBox = true;
                    SetValue(i, box);
                }
            }
            else
            {
                // Slots whose shape entry is MISSING stay null, but i still advances so that later
                // entries keep their positions.
                IEnumerator ienum = GetEnumerator(shape);
                int i = 0;
                while (ienum.MoveNext())
                {
                    Object obj = ienum.Current;
                    if (obj != JMFList_Fields.MISSING)
                    {
                        SetValue(i, new JSVaryingListImpl(variant, obj, indirect - 1, this));
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Same construction as the variant form, but the boxed schema and the nested element type
        /// come from the tuple.
        /// </summary>
        public JSVaryingListImpl(JSTuple tuple, Object shape, int indirect, JSMessageData parent)
            : base(tuple, indirect, null)
        {
            Parent = parent;

            this.cacheSize = GetSize(shape);
            this.cache = new Object[cacheSize];

            if (indirect == 0)
            {
                JSchema boxed = (JSchema)tuple.Boxed;
                for (int i = 0; i < cacheSize; i++)
                {
                    JSMessageImpl box = new JSMessageImpl(boxed);
                    box.IsBox = true;
                    SetValue(i, box);
                }
            }
            else
            {
                IEnumerator ienum = GetEnumerator(shape);
                int i = 0;
                while (ienum.MoveNext())
                {
                    Object obj = ienum.Current;
                    if (obj != JMFList_Fields.MISSING)
                    {
                        SetValue(i, new JSVaryingListImpl(tuple, obj, indirect - 1, this));
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Copy constructor; GetCopyInternal relies on it and then calls LazyCopy to share the
        /// contents.
        /// </summary>
        internal JSVaryingListImpl(JSVaryingListImpl original)
            : base(original) { }

        /// <summary>
        /// The offset table holds one 4-byte entry per item, and each entry is relative to the
        /// start of the list. For example, offset 100 with table entry 12 at index 2 gives absolute
        /// offset 112.
        /// </summary>
        protected override int GetAbsoluteOffsetInternal(int index)
        {
            return offset + ArrayUtil.ReadInt(contents, offset + index * 4);
        }

        /// <summary>
        /// Items here never have a fixed size, so every index is treated as varying.
        /// </summary>
        protected override bool IsFieldVaryingInternal(int index)
        {
            return true;
        }


        /// <summary>
        /// The first item starts right after the table, at 4 * cacheSize. Each later entry adds the
        /// encoded length of the item before it. With 3 items of lengths 5, 7 and 2, the entries
        /// are 12, 17 and 24.
        /// </summary>
        protected override int EncodeOffsetTableInternal(byte[] frame, int next)
        {
            int offset = 4 * cacheSize;
            for (int i = 0; i < cacheSize; i++)
            {
                Object curValue = cache[i];
                if (curValue == null)
                {
                    // A slot that was never set makes it impossible to compute the offsets that
                    // follow it, so encoding stops here.
                    throw new JMFUninitializedAccessException("Value at accessor " + i + " is missing.");
                }

                ArrayUtil.WriteInt(frame, next, offset);
                // nullIndicator marks an explicit null, as opposed to a missing value; the element
                // length calculation receives a real null.
                if (curValue == JSMessageData.nullIndicator) curValue = null;
                offset += element.GetEncodedValueLength(curValue, indirect, master);
                next += 4;
            }
            return next;
        }

        /// <summary>
        /// The total is the 4-byte offset table plus the sum of the item lengths, and it must agree
        /// with the offsets written by EncodeOffsetTableInternal.
        /// </summary>
        protected override int ComputeLengthFromCacheInternal()
        {
            int resultLength = 0;
            resultLength = 4 * cacheSize;
            for (int i = 0; i < cacheSize; i++)
            {
                Object curValue = cache[i];
                if (curValue == null)
                {
                    throw new JMFUninitializedAccessException("Value at accessor " + i + 
                        " is missing");
                }
                if (curValue == JSMessageData.nullIndicator) curValue = null;
                resultLength += element.GetEncodedValueLength(curValue, indirect, master);
            }
            return resultLength;
        }

        /// <summary>
        /// The extra 8 bytes are for the terminating frame that EncodeDMF writes (the length 8
        /// followed by a zero long).
        /// </summary>
        protected override int ComputeDMFLengthFromCacheInternal()
        {
            int resultLength = 0;
            for (int i = 0; i < cacheSize; i++)
            {
                Object curValue = cache[i];
                if (curValue == null)
                {
                    throw new JMFUninitializedAccessException("Value at accessor " + i +
                        " is missing");
                }
                if (curValue == JSMessageData.nullIndicator) curValue = null;
                resultLength += element.GetDMFEncodedValueLength(curValue, indirect, master);
            }
            return resultLength + 8;
        }

        /// <summary>
        /// EncodeDMF below writes the length and then length bytes.
        /// </summary>
        public override int DMFEncodedLength
        {
            get
            {
                if (contents == null)
                {
                    length = ComputeDMFLengthFromCache();
                }
                return length + 4;
            }
        }

        public override int EncodeDMF(byte[] frame, int offset)
        {
            // We always encode the length in front
            ArrayUtil.WriteInt(frame, offset, length);
            // If the original encoded bytes are still held, they are copied unchanged, using
            // length from the earlier decode.
            if (contents != null)
            {
                Array.Copy(contents, this.offset, frame, offset + 4, length);
                return offset + 4 + length;
            }

            int next;
            if (indirect == 0)
            {
                /*
                 * The container consists of nested frames. Each frame
                 * has a size count (INT4), a count of the #subframes in
                 * this frame (INT4) and possibly some other fields. The
                 * last part of the container should be:
                 *
                 *  nSubFrames = 0 (INT4)
                 *  Count of PCs in the list or FF FF FFFF (INT4)
                 *
                 * Consider encoding the following container:
                 *
                 * A = {{ B[] }*[5:PC] or {Int4 }*[PC];
                 *   where B = { Int2 * Int2[PC];
                 *               Int2[PC] * Int2 }.
                 *
                 * We could make room for this container by allocating the
                 * following bytes.
                 *
                 *     1)  C1                          4 bytes
                 *         Int4 = 1                    4 bytes
                 *      2) C2                          4 bytes
                 *         Int4 = 0xffffffff           4 bytes
                 *      3)  C3                         4 bytes
                 *      4)  C4                         4 bytes
                 *      5) C5                          4 bytes
                 *      6)      C6                     4 bytes
                 *          Int4 = 0xffffffff          4 bytes
                 *      7)      C7                     4 bytes
                 *      8)      C8                     4 bytes
                 *      9)          C9                 4 bytes
                 *     10)          C10                4 bytes
                 *     11) I1                          4 bytes
                 *     12) I2                          4 bytes
                 *
                 *  The sizes of the items having label 'C' are set to
                 *  0xffffffff. As the list is encoded and the length
                 *  of each B are determined this length is placed into
                 *  the associated C ints. Similarly I1 and I2 determine
                 *  the Int4 = 1 and 0XFFFFFFFF respectively. If this were
                 *  to consume more room than what we have, 4 bytes at a
                 *  time, we could start again in the JmfByteArray. But
                 *  this is not necessary because the last 12 bytes have
                 *  not been written yet. This includes the sum of the
                 *  C's which we use to determine JmfByteArray.getLength
                 */

                // Allocate memory for C10, C20, I2
                next = offset;
                // Items are written in reverse order, from the last cache index to the first,
                // which is the order DecodeDMF reverses on read. cpos records where each size slot
                // is so it can be filled in once all the lengths are known.
                int[] innerLength = new int[cacheSize];
                int[] cpos = new int[cacheSize];
                int k = cacheSize - 1;
                int j = 0;
                while (k >= 0)
                {
                    cpos[j] = next;
                    /*
                     * Cnn = 0xffffffff can not be placed yet. We place it
                     * after the group since we may merge the group with the
                     * following PC.
                     */
                    next += 4;
                    // At indirection zero every cached value is assumed to be a JSMessageImpl box;
                    // a null slot or nullIndicator here would fail the cast or the call.
                    JSMessageImpl curValue = (JSMessageImpl)GetValue(k);
                    curValue.ToDMFByteArray(frame, next, length);
                    next += curValue.OriginalFrame;
                    innerLength[j] = curValue.OriginalFrame; // length at C9, C19
                    k--;
                    j++;
                }
                // Write the placements
                ArrayUtil.WriteInt(frame, next, 8); // I2
                // The terminating frame is the length 8 followed by 8 zero bytes, 12 bytes in all.
                // DecodeDMF stops when it reads a length of 8.
                ArrayUtil.WriteLong(frame, next + 4, 0);  // Set nSubFrames and nCount in I2
                next += 12;
                // Compute offset to next frame, i.e. C20=length, C10 = length+l(I2)
                int integratedCnnElements = 8;
                // Each size slot holds the running total from its own frame to the end. For
                // example, with frames of 10 and 20 bytes written in that order, the slots get
                // 8+20+4=32 and 32+10+4=46.
                for (int i = cacheSize - 1; i >= 0; i--)
                {
                    integratedCnnElements += innerLength[i] + 4;
                    ArrayUtil.WriteInt(frame, cpos[i], integratedCnnElements); // Cnn
                }
            }
            else
            {
                // Starts at offset + 4 because the length prefix was already written at offset.
                next = offset + 4;
                for (int i = 0; i < cacheSize; i++)
                {
                    Object curValue = cache[i];
                    if (curValue == null)
                    {
                        throw new JMFUninitializedAccessException("List element " + i +
                            " is missing.");
                    }
                    if (curValue == JSMessageData.nullIndicator) curValue = null;
                    next = element.EncodeDMFValue(frame, next, curValue, indirect, master);
                }
            }

            return next;
        }

        /// <summary>
        /// Reads frames until it finds a frame length of 8, which marks the terminator. The element
        /// must be a JSTuple, or the cast throws.
        /// </summary>
        private void DecodeDMF(byte[] contents,
                               int offset,
                               JSField element,
                               int indirect,
                               JSMessageData parent)
        {
            this.offset = offset;
            JSTuple tuple = (JSTuple)element;

            length = 0;
            ArrayList list = new ArrayList();

            while (offset < contents.Length)
            {
                length = ArrayUtil.ReadInt(contents, offset);
                if (length == 8)
                {
                    break;
                }
                offset += 4;

                JSMessageImpl box = new JSMessageImpl((JSchema)tuple.Boxed, contents, offset, length,
                    false, true);
                box.IsBox = true;
                list.Add(box);
                box.Unassemble();
                box.Parent = parent;
                offset += box.DMFEncodedLength;

                // Each frame must leave room for at least one more 4-byte length; running past the
                // end means the data is corrupt.
                if (offset > (contents.Length - 4))
                {
                    throw new JMFMessageCorruptionException("List size: " + this.cacheSize);
                }
            }

            // ok, reverse the order of what we have.
            this.cacheSize = list.Count;
            this.cache = new Object[cacheSize];
            // Frames are stored last item first, so they are reversed here to restore the index
            // order.
            for (int i = 0; i < list.Count; i++) cache[list.Count - i - 1] = list[i];

            // Every element is now decoded into the cache, so the list no longer reads from the
            // frame: its length and encoding are computed from the cache.
            this.contents = null;
        }

        protected override JSMessageData GetCopyInternal()
        {
            JSVaryingListImpl returnValue = new JSVaryingListImpl(this);
            returnValue.LazyCopy(this);
            return returnValue;
        }

        public int Indirection
        {
            get
            {
                return indirect;
            }
        }

        public JSField ElementType
        {
            get
            {
                return element;
            }
        }
    }
    #endregion
}
