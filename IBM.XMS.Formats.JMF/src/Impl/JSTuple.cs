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
    /// Type definition for a tuple node: an ordered group of fields. A tuple that is the item of a
    /// repeated type in a DMF schema is itself a field, whose values are lists of boxes: messages
    /// of the tuple's own schema (its box).
    /// </summary>
    internal sealed class JSTuple
      : JSBoxedField, JMFTupleType, JMFFieldDef
    {
        private ArrayList fields = new ArrayList();
        private JSVariant[] dominatedVariants;

        public JSTuple()
          : base()
        {
        }

        /// <summary>
        /// Reads the field count and then each field type, as EncodeType writes them.
        /// </summary>
        internal JSTuple(byte[] frame, int[] limits, bool isDMF)
          : base()
        {
            int count = JSType.GetCount(frame, limits, isDMF);
            for (int i = 0; i < count; i++)
            {
                AddField(JSType.CreateJSType(frame, limits, isDMF));
            }
        }

        //
        // *** JMFTupleType IMPLEMENTATION
        //

        public int FieldCount
        {
            get { return fields.Count; }
        }

        public JMFType GetField(int position)
        {
            if (position < 0 || position >= fields.Count)
                throw new ArgumentOutOfRangeException("position", position, "No such field");
            return (JMFType)fields[position];
        }

        public void AddField(JMFType newField)
        {
            if (newField == null)
                throw new ArgumentNullException("newField");

            JSType field = (JSType)newField;
            field.parent = this;
            field.siblingPosition = fields.Count;
            fields.Add(field);
            dominatedVariants = null;
        }

        /// <summary>
        /// The schema of this tuple's box, once the tuple has been boxed; null before.
        /// </summary>
        public JMFSchema Boxed
        {
            get { return boxed; }
        }

        /// <summary>
        /// Boxes this tuple: its box is a schema whose root is this tuple, so the fields of one list
        /// element are numbered there. The box is made once and kept.
        /// </summary>
        internal JSchema Box(IDictionary context)
        {
            if (boxed == null)
                boxed = new JSchema(this, context, IsDMF);
            return boxed;
        }

        /// <summary>
        /// The variants whose choices this tuple's multiChoice code combines: each variant field,
        /// and those of each nested tuple field, in field order. Repeated fields contribute none;
        /// their variants are coded inside their boxes.
        /// </summary>
        internal JSVariant[] DominatedVariants
        {
            get
            {
                if (dominatedVariants == null)
                {
                    ArrayList found = new ArrayList();
                    CollectDominatedVariants(found);
                    dominatedVariants = (JSVariant[])found.ToArray(typeof(JSVariant));
                }
                return dominatedVariants;
            }
        }

        private void CollectDominatedVariants(ArrayList found)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                object field = fields[i];
                if (field is JSVariant)
                    found.Add(field);
                else if (field is JSTuple)
                    ((JSTuple)field).CollectDominatedVariants(found);
            }
        }

        /// <summary>
        /// The number of choice combinations: the product of the counts of the fields (a variant
        /// counts the sum over its cases; every other field counts one).
        /// </summary>
        protected override BigInteger SetMultiChoiceCountInternal()
        {
            BigInteger count = BigInteger.One;
            for (int i = 0; i < fields.Count; i++)
            {
                count = count * ((JSType)fields[i]).SetMultiChoiceCount();
            }
            multiChoiceCount = count;
            return count;
        }

        public override void UpdateAssociations(JMFType type)
        {
            base.UpdateAssociations(type);
            JSTuple other = (JSTuple)type;
            for (int i = 0; i < fields.Count && i < other.FieldCount; i++)
            {
                ((JSType)fields[i]).UpdateAssociations(other.GetField(i));
            }
        }

        //
        // *** Schema encoding
        //

        public override int EncodedTypeLength()
        {
            int length = 1 + 2 + PriorityLength;
            for (int i = 0; i < fields.Count; i++)
                length += ((JSType)fields[i]).EncodedTypeLength();
            return length;
        }

        public override void EncodeType(byte[] frame, int[] limits)
        {
            EncodePriority(frame, limits);
            SetByte(frame, limits, (byte)JMF.Impl.JSType.TUPLE);
            SetCount(frame, limits, fields.Count);
            for (int i = 0; i < fields.Count; i++)
                ((JSType)fields[i]).EncodeType(frame, limits);
        }

        public override int EncodedDMFTypeLength()
        {
            int length = 1 + DMFCountLength(fields.Count) + DMFPriorityLength;
            for (int i = 0; i < fields.Count; i++)
                length += ((JSType)fields[i]).EncodedDMFTypeLength();
            return length;
        }

        public override void EncodeDMFType(byte[] frame, int[] limits)
        {
            EncodeDMFPriority(frame, limits);
            SetByte(frame, limits, (byte)JMF.Impl.JSType.TUPLE);
            SetDMFCount(frame, limits, fields.Count);
            for (int i = 0; i < fields.Count; i++)
                ((JSType)fields[i]).EncodeDMFType(frame, limits);
        }

        /// <summary>
        /// The number of bytes SetDMFCount writes for count.
        /// </summary>
        internal static int DMFCountLength(int count)
        {
            if (count < (1 << 7))
                return 1;
            if (count < (1 << 14))
                return 2;
            if (count < (1 << 21))
                return 3;
            return 4;
        }

        //
        // *** JMF.IMPL.JMFType IMPLEMENTATION
        //

        /// <summary>
        /// "name: [ f1, f2 ]" in JMF text; "name [ f1 f2 ]" in DMF text.
        /// </summary>
        public override void Format(StringBuilder format,
                                    Hashtable done,
                                    Hashtable toDo,
                                    int indent)
        {
            FormatName(format, indent);
            format.Append("[");
            for (int i = 0; i < fields.Count; i++)
            {
                if (i > 0 && !IsDMF)
                    format.Append(",");
                format.Append("\n");
                ((JSType)fields[i]).Format(format, done, toDo, indent + 1);
            }
            if (fields.Count > 0)
            {
                format.Append("\n");
                Indent(format, indent);
            }
            format.Append("]");
            FormatPriority(format);
        }
    }
}
