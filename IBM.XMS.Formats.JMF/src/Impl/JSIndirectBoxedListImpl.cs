/*
 * Presents a list whose elements are themselves varying lists as a list of boxed lists, where
 * entry i is a JSBoxedListImpl built over the i-th sub-list of subList with the shared
 * subAccessor. Entries live in boxedCache, which is sized once from subList.Count. The value
 * constructor fills the cache eagerly and also creates and stores any sub-list that subList lacks,
 * while GetValue fills an empty slot lazily on first access. SetValue replaces a slot with a new
 * boxed list over the existing sub-list. The generic list accessors route through GetValue and
 * SetValue, while each typed scalar accessor throws.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
    using System.Collections;
    using IBM.XMS.Util;

    internal sealed class JSIndirectBoxedListImpl : JSBoxedListImpl
    {
        /// <summary>
        /// One slot per subList element, null until built; Count reports its length, so the list
        /// size never changes after construction.
        /// </summary>
        private JSBoxedListImpl[] boxedCache;

        internal JSIndirectBoxedListImpl(JMFList subList, int subAccessor)
            : base(subList, subAccessor)
        {
            // Size is taken once here, so an accessor at or beyond this length is rejected by
            // GetValue even if subList later reports more elements.
            boxedCache = new JSBoxedListImpl[subList.Count];
        }

        internal JSIndirectBoxedListImpl(
            JSVaryingList subList, int subAccessor,
            object val)
            : this(subList, subAccessor)
        {
            // The value must supply exactly one element per sub-list; for example, a subList of 3
            // with a 2-element value throws before anything is built.
            int size = JSListImpl.GetSize(val);
            if (size != subList.Count)
                throw new JMFSchemaViolationException("List value does not match expected box size.");

            IEnumerator eachElement = JSListImpl.GetEnumerator(val);
            for (int i = 0; i < size; ++i)
            {
                eachElement.MoveNext();
                object element = eachElement.Current;

                // Skip MISSING placeholders, which are only relevant for decode.
                if (element != JMFList_Fields.MISSING)
                {
                    JSVaryingList wrappedSubList;
                    // Reuse the sub-list already stored at i; only an absent position gets a new
                    // one built from the element.
                    if (subList.IsPresent(i))
                        wrappedSubList = (JSVaryingList)subList.GetValue(i);
                    else
                    {
                        // The as-cast yields null when subList is not JSMessageData, and that null
                        // is passed on to the new sub-list.
                        JSMessageData messageData = subList as JSMessageData;
                        // The new sub-list sits one indirection level below subList, so a list at
                        // indirection 2 creates sub-lists at indirection 1.
                        wrappedSubList = new JSVaryingListImpl(
                  (JSVariant) subList.ElementType,
                  element,
                  subList.Indirection - 1,
                  messageData);
                        // Storing the new sub-list back into subList makes it visible to later
                        // GetValue and SetValue calls, which read sub-lists only from subList.
                        subList.SetValue(i, wrappedSubList);
                    }
                    boxedCache[i] = JSBoxedListImpl.Create(wrappedSubList, subAccessor, element);
                }
            }
        }

        // JMFNamedData
        public override object GetValue(int accessor)
        {
            // The bounds check is against the cache, not subList, so the valid range is 0 to the
            // construction-time count minus one.
            if (accessor < 0 || accessor >= boxedCache.Length)
                throw new System.IndexOutOfRangeException();

            // A cached entry is returned as the same instance on every call, so changes made
            // through it persist between reads.
            JSBoxedListImpl val = boxedCache[accessor];
            if (val != null)
                return val;

            // Recursive case -- create boxed value from the underlying type.
            boxedCache[accessor] = val =
                JSBoxedListImpl.Create((JSVaryingList)subList.GetValue(accessor),
                                       subAccessor);
            // The freshly built entry was stored in the cache above, so later reads of this
            // accessor skip creation.
            return val;
        }

        public override bool IsPresent(int accessor)
        {
            return subList.IsPresent(accessor);
        }

        public override void SetValue(int accessor, object val)
        {
            // The previous entry is discarded, not updated; the new one wraps whatever sub-list
            // subList holds at accessor, which the cast requires to be a JSVaryingListImpl.
            boxedCache[accessor] = JSBoxedListImpl.Create(
                                       (JSVaryingListImpl)subList.GetValue(accessor),
                                       subAccessor,
                                       val);
        }

        // AbstractJSList
        protected override object GetListValue(int index)
        {
            try
            {
                // Only JMFException is caught below; the IndexOutOfRangeException from GetValue is
                // a system exception and propagates to the caller.
                return this.GetValue(index);
            }
            catch (JMFException e)
            {
                // The failure is reported with the probe id and index, and the caller receives
                // null instead of an exception.
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSIndirectBoxedListImpl.GetListValue", "XMS_JMF_6", this, new object[] { index });
                return null;
            }
        }

        protected override void SetListValue(int index, object value)
        {
            try
            {
                // A JMFException here is caught and dropped with no report, and because the
                // assignment in SetValue never runs, the old cache entry stays in place.
                this.SetValue(index, value);
            }
            catch (JMFException)
            {
            }
        }

        // Disabled operations from JSList

        public override int Count
        {
            get
            {
                // Fixed at construction time; see the boxedCache size.
                return this.boxedCache.Length;
            }
        }

        /// <summary>
        /// Elements are boxed lists, so every typed scalar getter and setter below throws rather
        /// than converting.
        /// </summary>
        public override bool GetBoolean(int accessor)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override byte GetByte(int accessor)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override short GetShort(int accessor)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override char GetChar(int accessor)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override int GetInt(int accessor)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override long GetLong(int accessor)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override float GetFloat(int accessor)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override double GetDouble(int accessor)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override void SetBoolean(int accessor, bool val)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override void SetByte(int accessor, byte val)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override void SetShort(int accessor, short val)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override void SetChar(int accessor, char val)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override void SetInt(int accessor, int val)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override void SetLong(int accessor, long val)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override void SetFloat(int accessor, float val)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override void SetDouble(int accessor, double val)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        /// <summary>
        /// GetNativePart and GetEncapsulation also throw, but they are declared without override.
        /// </summary>
        public JMFNativePart GetNativePart(int accessor, JSchema schema)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public JMFEncapsulation GetEncapsulation(int accessor, int modelID, JSchema schema)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override int GetModelID(int accessor)
        {
            throw new JMFSchemaViolationException(
                  "Operation not supported for boxed variants.");
        }

        public override void Unassemble()
        {
            // Unlike the accessors, which throw a schema violation, this throws
            // NotSupportedException.
            throw new System.NotSupportedException();
        }
    }
}
