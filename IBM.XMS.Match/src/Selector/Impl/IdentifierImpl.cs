/*
 * Holds one named field reference of a selector expression. It starts untyped (UNKNOWN) and counts
 * as one identifier, and OperatorImpl.AssignType may later fix its type through the Type setter.
 * Only the name travels in the binary form: EncodeSelf writes the IDENT tag and the name. The
 * reading constructor restores just the name, leaving accessor, ordinal position, schema id, case
 * link and domain at their defaults.
 */
using System.IO;
namespace IBM.XMS.Match.Selector.Impl
{
    sealed class IdentifierImpl : SelectorImpl, Identifier
    {
        public string name;
        public IValueAccessor accessor;
        public int ordinalPosition;
        public long schemaId;
        public Identifier caseOf;
        public int selectorDomain;

        public IdentifierImpl(string name)
            : base()
        {
            this.name = name;
            this.type = UNKNOWN;
            this.numIds = 1;
        }
        /// <summary>
        /// Expects SelectorImpl.DecodeSubtree to have consumed the IDENT tag already.
        /// </summary>
        public IdentifierImpl(BinaryReader buf)
            : base()
        {
            name = buf.ReadString();
            this.type = UNKNOWN;
            this.numIds = 1;
        }

        public IValueAccessor Accessor
        {
            get
            {
                return accessor;
            }
            set
            {
                accessor = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public override int Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public long SchemaId
        {
            get
            {
                return schemaId;
            }
        }

        public int OrdinalPosition
        {
            get
            {
                return ordinalPosition;
            }
            set
            {
                ordinalPosition = value;
            }
        }

        public Identifier CaseOf
        {
            get
            {
                return caseOf;
            }
            set
            {
                caseOf = value;
            }
        }

        public int SelectorDomain
        {
            get
            {
                return selectorDomain;
            }
            set
            {
                selectorDomain = value;
            }
        }

        public override void EncodeSelf(BinaryWriter buf)
        {
            buf.Write((byte)IDENT);
            buf.Write(name);
        }
        /// <summary>
        /// Equal identifiers must match the base type and identifier count, the name and the schema
        /// id. The hash uses only the name, which equal identifiers always share.
        /// </summary>
        public override bool Equals(object o)
        {
            return (o is Identifier) && base.Equals(o)
                && ((Identifier)o).Name.Equals(name)
                && ((Identifier)o).SchemaId == schemaId;
        }
        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Shallow copy: accessor and caseOf are shared with the original.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
