using System;
using System.Collections;
using System.Text;

namespace IBM.XMS.Formats.JMF.Impl
{
    //
    // *** PUBLIC INTERFACE
    //

    /// <summary>
    /// Type definition for a repeated node. It is not a field: the schema numbers its item type
    /// instead, whose values then become lists.
    /// </summary>
    internal sealed class JSRepeated : JSType, JMFRepeatedType
    {
        /// <summary>
        /// The maximum that means no upper bound.
        /// </summary>
        private const int UNBOUNDED = -1;

        private JSType itemType;
        private int minOccurs = 0;
        private int maxOccurs = UNBOUNDED;
        private int priority = -1;

        public JSRepeated()
          : base()
        {
        }

        /// <summary>
        /// Reads the item type that follows the ARRAY code.
        /// </summary>
        internal JSRepeated(byte[] frame, int[] limits, bool isDMF)
          : base()
        {
            ItemType = CreateJSType(frame, limits, isDMF);
        }

        //
        // *** JMFRepeatedType IMPLEMENTATION
        //

        public int MinOccurs
        {
            get { return minOccurs; }
        }

        public int MaxOccurs
        {
            get { return maxOccurs; }
        }

        public JMFType ItemType
        {
            get { return itemType; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                itemType = (JSType)value;
                itemType.parent = this;
                itemType.siblingPosition = 0;
                if (priority != -1)
                    itemType.SetPriority(priority);
            }
        }

        /// <summary>
        /// Sets the bounds; a maximum of -1 (or 0x7fffffff) means no upper bound.
        /// </summary>
        public void SetBounds(int minOccurs, int maxOccurs)
        {
            if (minOccurs < 0)
                throw new ArgumentException("MinOccurs cannot be negative: " + minOccurs);
            if (maxOccurs < UNBOUNDED)
                throw new ArgumentException("MaxOccurs cannot be negative: " + maxOccurs);
            if (maxOccurs != UNBOUNDED && minOccurs > maxOccurs)
                throw new ArgumentException("MinOccurs " + minOccurs + " exceeds MaxOccurs " + maxOccurs);

            this.minOccurs = minOccurs;
            this.maxOccurs = maxOccurs;
        }

        /// <summary>
        /// A repeated node carries no priority of its own: the priority belongs to the item type,
        /// which is what the schema numbers as a field (an item type set later takes it too).
        /// </summary>
        public override void SetPriority(int newPriority)
        {
            priority = newPriority;
            if (itemType != null)
                itemType.SetPriority(newPriority);
        }

        public override void UpdateAssociations(JMFType type)
        {
            base.UpdateAssociations(type);
            if (itemType != null)
                itemType.UpdateAssociations(((JSRepeated)type).ItemType);
        }

        //
        // *** Schema encoding
        //

        public override int EncodedTypeLength()
        {
            return 1 + itemType.EncodedTypeLength();
        }

        public override void EncodeType(byte[] frame, int[] limits)
        {
            SetByte(frame, limits, (byte)JMF.Impl.JSType.ARRAY);
            itemType.EncodeType(frame, limits);
        }

        public override int EncodedDMFTypeLength()
        {
            return 1 + itemType.EncodedDMFTypeLength();
        }

        public override void EncodeDMFType(byte[] frame, int[] limits)
        {
            SetByte(frame, limits, (byte)JMF.Impl.JSType.ARRAY);
            itemType.EncodeDMFType(frame, limits);
        }

        //
        // *** JMF.IMPL.JMFType IMPLEMENTATION
        //

        /// <summary>
        /// JMF text form: "name: *( item )*". In DMF text a repeated tuple is the tuple followed by
        /// '*', and the tuple carries the name.
        /// </summary>
        public override void Format(StringBuilder format,
                                    Hashtable done,
                                    Hashtable toDo,
                                    int indent)
        {
            if (IsDMF)
            {
                itemType.Format(format, done, toDo, indent);
                format.Append("*");
                return;
            }

            FormatName(format, indent);
            format.Append("*(\n");
            itemType.Format(format, done, toDo, indent + 1);
            format.Append("\n");
            Indent(format, indent);
            format.Append(")*");
        }
    }
}
