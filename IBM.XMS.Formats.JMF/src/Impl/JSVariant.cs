using System;
using System.Collections;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    //
    // *** PUBLIC INTERFACE
    //

    /// <summary>
    /// Type definition for a variant node: exactly one of its cases is present.
    /// </summary>
    /// <remarks>
    /// A schema numbers each variant (Index, and an accessor after the fields) and walks its
    /// cases. A variant under a repeated type cannot be numbered that way, because every list
    /// element may choose another case; it is a boxed field instead. Its box is a schema of its own
    /// whose root is a stand-in variant with the same cases (BoxedBy leads back to the boxed
    /// field), and each list element is a message of that box schema.
    /// </remarks>
    internal sealed class JSVariant
      : JSBoxedField, JMFVariantType, JMFFieldDef
    {
        private ArrayList cases = new ArrayList();
        private int index = -1;
        private JSVariant boxedBy;
        private BoxAccessorEntry boxAccessor;
        private JSVariant[][] dominatedVariants;

        public JSVariant()
          : base()
        {
        }

        /// <summary>
        /// Reads the case count and then each case type, as EncodeType writes them.
        /// </summary>
        internal JSVariant(byte[] frame, int[] limits, bool isDMF)
          : base()
        {
            int count = JSType.GetCount(frame, limits, isDMF);
            for (int i = 0; i < count; i++)
            {
                AddCase(JSType.CreateJSType(frame, limits, isDMF));
            }
        }

        //
        // *** JMFVariantType IMPLEMENTATION
        //

        public int CaseCount
        {
            get { return cases.Count; }
        }

        public JSType GetCase(int position)
        {
            if (position < 0 || position >= cases.Count)
                throw new ArgumentOutOfRangeException("position", position, "No such case");
            return (JSType)cases[position];
        }

        JMFType JMFVariantType.GetCase(int position)
        {
            return GetCase(position);
        }

        public void AddCase(JMFType newCase)
        {
            if (newCase == null)
                throw new ArgumentNullException("newCase");

            JSType type = (JSType)newCase;
            type.parent = this;
            type.siblingPosition = cases.Count;
            cases.Add(type);
            dominatedVariants = null;
        }

        /// <summary>
        /// True for the optional pattern: two cases, the first an empty tuple (absent) and the
        /// second the data (present).
        /// </summary>
        public bool IsOptionalData()
        {
            if (cases.Count != 2)
                return false;
            JSTuple first = cases[0] as JSTuple;
            return first != null && first.FieldCount == 0;
        }

        /// <summary>
        /// The box schema of this variant, once it has been boxed; null before.
        /// </summary>
        public JMFSchema Boxed
        {
            get { return boxed; }
        }

        /// <summary>
        /// For the root of a box schema, the boxed field it stands for; null for other variants.
        /// </summary>
        internal JSVariant BoxedBy
        {
            get { return boxedBy; }
        }

        /// <summary>
        /// Boxes this variant (made once and kept). The box root is a new variant holding the same
        /// cases, with no parent, so that choices inside a box never reach past the box.
        /// </summary>
        internal JSchema Box(IDictionary context)
        {
            if (boxed == null)
            {
                JSVariant root = new JSVariant();
                root.boxedBy = this;
                root.FeatureName = FeatureName;
                root.IsDMF = IsDMF;
                for (int i = 0; i < cases.Count; i++)
                {
                    root.AddCase((JMFType)cases[i]);
                }
                boxed = new JSchema(root, context, IsDMF);
            }
            return boxed;
        }

        /// <summary>
        /// The position of this variant among the variants of the schema that numbers it; it
        /// indexes the choice tables of that schema's messages.
        /// </summary>
        internal int Index
        {
            get { return index; }
        }

        internal void SetIndex(int newIndex)
        {
            index = newIndex;
        }

        /// <summary>
        /// The accessor, in the given schema, of the field that holds this boxed variant's lists;
        /// -1 if this variant is not boxed in that schema.
        /// </summary>
        public int GetBoxAccessor(JMFSchema schema)
        {
            for (BoxAccessorEntry cur = boxAccessor; cur != null; cur = cur.next)
            {
                if (cur.schema == schema)
                    return cur.accessor;
            }
            return -1;
        }

        /// <summary>
        /// The box accessor set most recently; -1 if this variant has not been boxed.
        /// </summary>
        public int BoxAccessor
        {
            get { return (boxAccessor == null) ? -1 : boxAccessor.accessor; }
        }

        internal void SetBoxAccessor(int accessor, JMFSchema schema)
        {
            boxAccessor = new BoxAccessorEntry(accessor, schema, boxAccessor);
        }

        /// <summary>
        /// The variants whose choices follow case i's choice in the multiChoice code: the case
        /// itself when it is a variant, a tuple case's dominated variants, none otherwise.
        /// </summary>
        internal JSVariant[] GetDominatedVariants(int i)
        {
            if (dominatedVariants == null)
                dominatedVariants = new JSVariant[cases.Count][];
            if (dominatedVariants[i] == null)
            {
                object type = cases[i];
                if (type is JSVariant)
                    dominatedVariants[i] = new JSVariant[] { (JSVariant)type };
                else if (type is JSTuple)
                    dominatedVariants[i] = ((JSTuple)type).DominatedVariants;
                else
                    dominatedVariants[i] = new JSVariant[0];
            }
            return dominatedVariants[i];
        }

        /// <summary>
        /// The number of choice combinations: the sum of the counts of the cases.
        /// </summary>
        protected override BigInteger SetMultiChoiceCountInternal()
        {
            BigInteger count = BigInteger.Zero;
            for (int i = 0; i < cases.Count; i++)
            {
                count = count + ((JSType)cases[i]).SetMultiChoiceCount();
            }
            multiChoiceCount = count;
            return count;
        }

        public override void UpdateAssociations(JMFType type)
        {
            base.UpdateAssociations(type);
            JSVariant other = (JSVariant)type;
            for (int i = 0; i < cases.Count && i < other.CaseCount; i++)
            {
                ((JSType)cases[i]).UpdateAssociations(other.GetCase(i));
            }
        }

        //
        // *** Schema encoding
        //

        public override int EncodedTypeLength()
        {
            int length = 1 + 2 + PriorityLength;
            for (int i = 0; i < cases.Count; i++)
                length += ((JSType)cases[i]).EncodedTypeLength();
            return length;
        }

        public override void EncodeType(byte[] frame, int[] limits)
        {
            EncodePriority(frame, limits);
            SetByte(frame, limits, (byte)JMF.Impl.JSType.VARIANT);
            SetCount(frame, limits, cases.Count);
            for (int i = 0; i < cases.Count; i++)
                ((JSType)cases[i]).EncodeType(frame, limits);
        }

        public override int EncodedDMFTypeLength()
        {
            int length = 1 + JSTuple.DMFCountLength(cases.Count) + DMFPriorityLength;
            for (int i = 0; i < cases.Count; i++)
                length += ((JSType)cases[i]).EncodedDMFTypeLength();
            return length;
        }

        public override void EncodeDMFType(byte[] frame, int[] limits)
        {
            EncodeDMFPriority(frame, limits);
            SetByte(frame, limits, (byte)JMF.Impl.JSType.VARIANT);
            SetDMFCount(frame, limits, cases.Count);
            for (int i = 0; i < cases.Count; i++)
                ((JSType)cases[i]).EncodeDMFType(frame, limits);
        }

        //
        // *** JMF.IMPL.JMFType IMPLEMENTATION
        //

        /// <summary>
        /// "name: { c1 | c2 }" in JMF text; "name: { c1 c2 }" in DMF text.
        /// </summary>
        public override void Format(StringBuilder format,
                                    Hashtable done,
                                    Hashtable toDo,
                                    int indent)
        {
            FormatName(format, indent);
            format.Append("{");
            for (int i = 0; i < cases.Count; i++)
            {
                if (i > 0 && !IsDMF)
                    format.Append(" |");
                format.Append("\n");
                ((JSType)cases[i]).Format(format, done, toDo, indent + 1);
            }
            format.Append("\n");
            Indent(format, indent);
            format.Append("}");
            FormatPriority(format);
        }

        //
        // *** IMPLEMENTATION INTERNALS
        //

        /// <summary>
        /// One box accessor per schema the variant is boxed in, newest first, as for field
        /// accessors.
        /// </summary>
        private sealed class BoxAccessorEntry
        {
            internal int accessor;
            internal JMFSchema schema;
            internal BoxAccessorEntry next;

            internal BoxAccessorEntry(int accessor, JMFSchema schema, BoxAccessorEntry next)
            {
                this.accessor = accessor;
                this.schema = schema;
                this.next = next;
            }
        }
    }
}
