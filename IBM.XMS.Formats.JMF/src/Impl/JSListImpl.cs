/*
 * Keeps a list of values that all share one element field, either as an encoded byte region or as
 * a cache of decoded objects, and writes it back out. A list built from a collection takes each
 * element into the cache through SetValue. A list built from a buffer reads only the 8-byte header
 * (a length, then the element count), and its elements are decoded later by the base class when
 * first asked for. The IList members pass reads and writes through GetValue and SetValue, turning
 * missing elements and JMF errors into null or logged failures. The length getters refresh length
 * from the cache while the list is unassembled, and Encode writes the header followed by either
 * the stored bytes or an offset table and each element. The fixed-length subclass supplies the
 * width-based offset arithmetic.
 */
namespace IBM.XMS.Formats.JMF.Impl {
    using System;
    using System.Collections;
	using IBM.XMS.Util;

   /// <summary>
   /// Subclasses supply the offset arithmetic, the length computed from the cache and the offset
   /// table; this class owns the header layout and the element field that every index shares.
   /// </summary>
   internal abstract class JSListImpl : JSMessageData, JMFList, IList, ICollection, IEnumerable, JMFMessageData {
      internal int offset;       // Offset of data within buffered message.
      /// <summary>
      /// Byte count of the region after the 8-byte header; the header's first int stores this value
      /// plus 4 for the count int. While unassembled it is refreshed only by the two length
      /// getters.
      /// </summary>
      internal int length;

      internal JSField element;  // Element associated with this list.

      public JSListImpl(JSField element,int indirect,Object values) {
         this.element = element;
         this.indirect = indirect;

         // A null values argument leaves cacheSize at 0 and cache null, giving an empty list.
         if (values == null) {
            return;
         }

         // Each element that is not MISSING is taken in through SetValue and checked. MISSING
         // entries are skipped and leave their slots null.
         cacheSize = GetSize(values);
         // The cache is sized before SetValue runs because SetValue checks each index against
         // cacheSize; contents stays null, so the values are only cached and never encoded here.
         cache     = new Object[cacheSize];

         IEnumerator e = GetEnumerator(values);
         int i = 0;
         while (e.MoveNext()) {
            Object v = e.Current;
            if (v != JMFList_Fields.MISSING) {
               SetValue(i, v);
            }
            i++;
         }
      }

      // Decode a list.
      public JSListImpl(byte[] contents,int offset,JSField element,int indirect, Boolean isDMF) {
         // The caller's buffer is shared rather than copied, and nothing is decoded here.
         this.contents = contents;
         this.offset = offset + 8;
         this.element = element;
         this.indirect = indirect;

         // For a DMF list whose indirect value is 0 or less, no header is read, so length and
         // cacheSize stay 0 and no cache is made.
         if(!isDMF || indirect > 0) {
            length = ArrayUtil.ReadInt(contents,offset);
            JSListCoder.SanityCheck(length,contents,offset);

            // The stored length also counts the 4-byte count int; subtracting it leaves the size
            // of what follows the header, so a stored 20 gives 16.
            length -= 4;

            cacheSize = ArrayUtil.ReadInt(contents,offset + 4);

            // For example, a 16-byte body claiming 100 elements is rejected here, before a
            // 100-slot cache is allocated.
            if (cacheSize > length) { // Deal with corrupt list lengths.
               // the cache size cannot be larger than the estimated total lengths...
               // this is to defend against a corrupt message.
               throw new JMFMessageCorruptionException("List size: " + cacheSize);
            }

            // With a count of 0 the cache stays null; Count is then 0, so no index passes
            // CheckIndex and the cache is never read.
            if (cacheSize > 0) {
               cache = new Object[cacheSize];
            }
         }
      }

      /// <summary>
      /// Only the layout fields are copied; count, indirect, contents and cache are filled
      /// afterwards by LazyCopy, as GetCopyInternal does.
      /// </summary>
      public JSListImpl(JSListImpl original) {
         offset  = original.offset;
         length  = original.length;
         element = original.element;
      }

      public override int EncodedLength {
         // Computes length of this message if it is going to be encoded.
         get {
            // While assembled, length already matches the stored bytes; while unassembled it is
            // recomputed and stored, and Encode depends on that stored value. For example, three
            // 4-byte elements give length 12 and 20 here.
            if (contents == null) {
               length = ComputeLengthFromCache();
            }
            return length + 8;
         }
      } // EncodedLength


      public override int DMFEncodedLength {
         // Computes length of this message if it is going to be encoded.
         get {
            // Same rule as EncodedLength, using the DMF length from the cache, which EncodeDMF
            // depends on.
            if (contents == null) {
               length = ComputeDMFLengthFromCache();
            }
            // EncodeDMF here writes an 8-byte header.
            return length + 8;
         }
      } // DMFEncodedLength


      protected override JSField GetFieldDefInternal(int index,bool mustBePresent) {
         return element;
      }

      protected override bool AssembledForFieldInternal(int index) {
         return (contents != null);
      }

      /// <summary>
      /// Throws unless the element fields match under EquivFields and indir equals this list's
      /// indirect value.
      /// </summary>
      public virtual void CheckType(JSField elem,int indir) {
         if (!EquivFields(element,elem) || indir != indirect) {
            throw new JMFSchemaViolationException("Incorrect list element types.");
         }
      }

      /// <summary>
      /// Dynamic and enum fields match by kind alone, primitives also by type code, and variants
      /// and tuples by the ID of their boxed definition; any other pairing is not equivalent.
      /// </summary>
      private bool EquivFields(JSField one,JSField two) {
         if (one is JSDynamic) {
            return two is JSDynamic;
         }

         if (one is JSEnum) {
            return two is JSEnum;
         }

         if (one is JSPrimitive) {
            return two is JSPrimitive &&
                   ((JSPrimitive)one).TypeCode == ((JSPrimitive)two).TypeCode;
         }

         if (one is JSVariant) {
            return two is JSVariant && ((JSVariant)one).Boxed.ID == ((JSVariant)two).Boxed.ID;
         }

         return one is JSTuple && two is JSTuple && ((JSTuple)one).Boxed.ID == ((JSTuple)two).Boxed.ID;
      } // EquivFields

      //---------------------------------------------------------------------
      // IList interface.
      //---------------------------------------------------------------------

      public int Count {
         // Count is fixed when the list is built or copied; Insert and RemoveAt overwrite slots
         // and never change it.
         get {
            return cacheSize;
         }
      }

      // IList functions

      public int Add(Object Value) {
         throw new System.NotSupportedException();
      }

      public void Clear() {
         throw new System.NotSupportedException();
      }

      public bool Contains(Object Value) {
         throw new System.NotSupportedException();
      }

      public int IndexOf(Object Value) {
         throw new System.NotSupportedException();
      }

      public void Insert(int Index,Object Value) {
         // Overwrites the slot at Index through the indexer instead of shifting later elements.
         this[Index] = Value;
      }

      public void Remove(Object Value) {
         throw new System.NotSupportedException();
      }

      public void RemoveAt(int Index) {
         // Stores null in the slot through the indexer; the slot itself stays.
         this[Index] = null;
      }

      public bool IsFixedSize {
         get {
            throw new System.NotSupportedException();
         }
      }

      public bool IsReadOnly {
         get {
            throw new System.NotSupportedException();
         }
      }

      /// <summary>
      /// Walks indices 0 to Count-1 over the live list and reads each element through the indexer.
      /// </summary>
      private class ListImplEnum : IEnumerator {
         // IEnumerator

         JSListImpl List;

         public ListImplEnum (JSListImpl EnumList) {
            List = EnumList;
         }

         object IEnumerator.Current {
            get {
               // Reading before the first MoveNext, or after Reset, throws; past the end,
               // CheckIndex in the indexer throws IndexOutOfRangeException.
               if (Index < 0) {
                throw new InvalidOperationException ();
               }

               IList localList = List;
               return localList[Index];
            }
         }

         int Index = -1;

         bool IEnumerator.MoveNext () {
            if (++Index >= List.Count)
               return false;

            return true;
         }

         void IEnumerator.Reset () {
            Index = -1;
         }

      } // ListEnum

      // IList properties

      public object this[int index]
      {
         get
         {
            // A slot that was never set makes GetValue throw JMFUninitializedAccessException,
            // which becomes null; any other JMFException is recorded through FFDCFilter and also
            // yields null. An index out of range still throws, because IndexOutOfRangeException is
            // not caught.
            try
            {
               return GetValue(index);
            }
            catch (JMFUninitializedAccessException)
                  {}
            catch (JMFException jmfE) // Backwards compat with v1.1.1 return null not exception.
            {
               FFDCFilter.ProcessException(jmfE,
                  "IBM.XMS.Formats.JMF.Impl.JSListImpl[]",
                  "XMS_JMF_7", this, new object[]{index});
            }
            return null;
         }
         set
         {
            // A JMFException from validation or encoding is recorded and swallowed, but a bad
            // index still throws from CheckIndex.
            try
            {
               this.CheckIndex(index);
               this.SetValue(index, value);
            }
            catch (JMFException jmfE) // Backwards compat with v1.1.1 silently catch suppress not exception.
            {
               FFDCFilter.ProcessException(jmfE,
                  "IBM.XMS.Formats.JMF.Impl.JSListImpl[]",
                  "XMS_JMF_8", this, new object[]{index});
            }
         }
      }

      public bool IsSynchronized {
         get {
            return true;
         }
      }

      public object SyncRoot {
         get {
            return this;
         }
      }

      public void CopyTo(Array array,int index) {
         {
            int i = index;
            IEnumerator en = this.GetEnumerator();
            // Copying starts at array[index] and stops quietly at the end of the array or of the
            // list; five elements copied into a length-4 array at index 2 copy only the first two.
            while (i < array.Length && en.MoveNext ()) {
               array.SetValue (en.Current, i++);
            }
         }
      }

      public IEnumerator GetEnumerator() {
         return new ListImplEnum(this);
      }


      internal int ComputeLengthFromCache() { return ComputeLengthFromCacheInternal(); }
      protected abstract int ComputeLengthFromCacheInternal();

      internal int ComputeDMFLengthFromCache() { return ComputeDMFLengthFromCacheInternal(); }
      protected abstract int ComputeDMFLengthFromCacheInternal();

      internal int EncodeOffsetTable(byte[] frame,int next) { return EncodeOffsetTableInternal(frame,next); }
      protected abstract int EncodeOffsetTableInternal(byte[] frame,int next);

      /// <summary>
      /// Gives the list a private array holding only its own region and rebases offset to 0. The
      /// return value shifts fieldOffset by the same amount, so offset 108 and fieldOffset 116 give
      /// 8.
      /// </summary>
      protected override int ReallocateInternal(int fieldOffset) {
         byte[] existing = contents;
         int oldOffset   = offset;

         contents = new Byte[length];
         Array.Copy(existing,offset,contents,0,length);

         offset = 0;
         return fieldOffset - oldOffset;
      }

      protected internal override void ReallocatedInternal(byte[] newContents,int newOffset) {
         // contents and offset are updated before the children are told, so GetAbsoluteOffset(t)
         // below already points into the new frame.
         if (contents != null) {
            contents       = newContents;
            offset         = newOffset;
            sharedContents = false;
         }
         // Only an assembled list has its elements in the moved frame; an unassembled one has no
         // offsets to hand on.
         if (contents != null && cache != null) {
            // A JMFUninitializedAccessException from one slot is ignored, so the remaining
            // children are still moved.
            for (int t = 0; t < cache.Length; t++) {
               try {
                  Object val = cache[t];
                  if (val != null &&
                         val is JSMessageData) {
                     ((JSMessageData)val).ReallocatedInternal(newContents,GetAbsoluteOffset(t));
                  }
               } catch (JMFUninitializedAccessException) {}
            }
         }
      }

      /// <summary>
      /// Returns the frame index just past the list. The header uses the stored length, so for an
      /// unassembled list EncodedLength must be read first.
      /// </summary>
      public virtual int Encode(byte[] frame,int offset) {
         // 4 bytes Length of encoding | 4 bytes Cache size | N bytes Offset Table | M bytes elements
         ArrayUtil.WriteInt(frame,offset,length + 4);
         ArrayUtil.WriteInt(frame,offset + 4,cacheSize);

         // An assembled list copies its stored bytes unchanged.
         if (contents != null) {
            Array.Copy(contents,this.offset,frame,offset + 8,length);
            return offset + 8 + length;
         }

         int next = offset + 8;

         // The offset table, if the subclass has one, comes first, followed by each element in
         // index order.
         next = EncodeOffsetTable(frame,next);

         for (int t = 0; t < cacheSize; t++) {
            Object val = cache[t];
            // A slot that was never set, such as a MISSING input element, cannot be encoded and
            // stops the encoding.
            if (val == null) {
               throw new JMFUninitializedAccessException("List element " + t +
                     " is missing.");
            }

            // nullIndicator marks an explicit null, which is passed to the field encoder as null.
            if (val == JSMessageData.nullIndicator) {
               val = null;
            }

            next = element.EncodeValue(frame,next,val,indirect,master);
         }

         return next;
      }

      /// <summary>
      /// Same layout as Encode but with DMF element encoding; read DMFEncodedLength first for an
      /// unassembled list.
      /// </summary>
      public virtual int EncodeDMF(byte[] frame,int offset) {
         // 4 bytes Length of encoding | 4 bytes Cache size | N bytes Offset Table | M bytes elements
         ArrayUtil.WriteInt(frame,offset,length + 4);
         ArrayUtil.WriteInt(frame,offset + 4,cacheSize);

         if (contents != null) {
            Array.Copy(contents,this.offset,frame,offset + 8,length);
            return offset + 8 + length;
         }

         int next = offset + 8;

         next = EncodeOffsetTable(frame,next);

         for (int t = 0; t < cacheSize; t++) {
            Object val = cache[t];

            if (val == null) {
               throw new JMFUninitializedAccessException("List element " + t +
                     " is missing.");
            }

            if (val == JSMessageData.nullIndicator) {
               val = null;
            }

            next = element.EncodeDMFValue(frame,next,val,indirect,master);
         }

         return next;
      }

      /** get the real size of an aggregate **/
      internal static int GetSize(Object agg) {
         // Anything else throws a schema violation carrying the type name, or "null" for a null
         // argument.
         if (agg is ICollection) {
            return ((ICollection)agg).Count;
         } else if (agg is Object[]) {
            return ((Object[])agg).Length;
         } else {
            throw new JMFSchemaViolationException((agg == null) ? "null" : agg.GetType().FullName);
         }
      }

      /** get an enumerator for any aggregate **/
      internal static System.Collections.IEnumerator GetEnumerator(Object agg) {
         // The constructor calls GetSize first, so values must pass both checks.
         if (agg is IEnumerable) {
            return ((IEnumerable)agg).GetEnumerator();
         } else {
            throw new JMFSchemaViolationException((agg == null) ? "null" : agg.GetType().FullName);
         }
      }

      /// <summary>
      /// A change to any element is reported to the parent against the list's element field; a list
      /// with no parent records nothing.
      /// </summary>
      protected internal override void SetChanged() {
         if (parent != null) {
            parent.Changed(element);
         }
      }
   } // ListImpl

   /// <summary>
   /// Lays elements out back to back at one width, so their offsets are computed rather than read
   /// from a table.
   /// </summary>
   internal sealed class JSFixedListImpl : JSListImpl {
      /// <summary>
      /// Width of each encoded element: the primitive's length, or 4 for any other field.
      /// </summary>
      private int elemLen;

      /// <summary>
      /// Init runs after the base constructor, so elemLen is still 0 while the values are stored;
      /// no offset is computed then, because the list has no contents.
      /// </summary>
      public JSFixedListImpl(JSField element,Object values) :
            base(element,0,values) { Init(); }

      public JSFixedListImpl(byte[] contents,int offset,JSField element,Boolean isDMF) :
            base(contents,offset,element,0,isDMF) { Init(); }

      /// <summary>
      /// Init is not called here, so elemLen is copied directly.
      /// </summary>
      internal JSFixedListImpl(JSFixedListImpl original) : base(original) {
         elemLen = original.elemLen;
      }

      private void Init() {
         if (element is JSPrimitive) {
            elemLen = ((JSPrimitive)element).Length;
         } else {
            // anything else must be an indirect field
            // because we are in the Fixed Length List Case
            elemLen = 4;
         }
      } // Init

      protected override int GetAbsoluteOffsetInternal(int index) {
         // For example, offset 108, elemLen 8 and index 3 give 132.
         return offset + elemLen * index;
      }

      protected override bool IsFieldVaryingInternal(int index) {
         return false;   // Sequence in fixed list will be fixed length
      }
      protected override int ComputeLengthFromCacheInternal() {
         // For example, five 8-byte elements give 40, and EncodedLength then reports 48.
         return elemLen * cacheSize;
      }
      protected override int ComputeDMFLengthFromCacheInternal() {
         return elemLen * cacheSize;
      }
      protected override int EncodeOffsetTableInternal(byte[] frame,int next) {
         return next;   // Fixed list has no offset table!
      }
      protected override JSMessageData GetCopyInternal() {
         JSFixedListImpl replicant = new JSFixedListImpl(this);
         // LazyCopy shares either the original's bytes or its cache with the copy and marks both
         // sides as shared.
         replicant.LazyCopy(this);
         return replicant;
      }
   }
} // Namespace
