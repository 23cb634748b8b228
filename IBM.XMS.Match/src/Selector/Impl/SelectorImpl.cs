/*
 * Supplies the state and behaviour shared by selector tree nodes. That state is a type code, the
 * number of identifiers in the subtree, and an id and reference count used while the node sits in
 * an intern table. It also decodes trees: Decode checks the version byte, DecodeSubtree picks the
 * node class from a tag byte, and each class reads its own fields.
 */
using System;
using System.IO;
using IBM.XMS.Util;

namespace IBM.XMS.Match.Selector.Impl
{
    abstract class SelectorImpl : SelectorConstants, ISelector, ICloneable
    {
        public int type;
        public int uniqueId;
        private int refCount;
        public int numIds;

        public abstract void EncodeSelf(BinaryWriter buf);
        public virtual int NumIds
        {
            get
            {
                return numIds;
            }
        }
        public virtual int RefCount
        {
            get
            {
                return refCount;
            }
        }
        public virtual int Type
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
        public virtual int UniqueId
        {
            get
            {
                return uniqueId;
            }
            set
            {
                uniqueId = value;
            }
        }
        /// <summary>
        /// Each MayBe check on an UNKNOWN node fixes its type to the one asked about and then
        /// answers true; a known type answers true only on a match.
        /// </summary>
        public virtual bool MayBeBoolean
        {
            get
            {
                if (type == UNKNOWN) type = BOOLEAN;
                return type == BOOLEAN;
            }
        }
        public virtual bool MayBeString
        {
            get
            {
                if (type == UNKNOWN) type = STRING;
                return type == STRING;
            }
        }
        public virtual bool MayBeNumeric
        {
            get
            {
                // Numeric covers NATIVE_INT and every code from INT to DOUBLE.
                if (type == UNKNOWN) type = NATIVE_INT;
                return type == NATIVE_INT || (type >= INT && type <= DOUBLE);
            }
        }
        public virtual bool MayBeObject
        {
            get
            {
                if (type == UNKNOWN) type = JAVA_OBJECT;
                return type == JAVA_OBJECT;
            }
        }

        /// <summary>
        /// Keeps one shared node per equal subtree. If the table already holds an equal node, its
        /// count is raised and it is returned for the caller to use instead of this one. Otherwise
        /// this node takes the table's next id, raises its own count and becomes the entry.
        /// </summary>
        public virtual ISelector Intern(IInternTable table)
        {
            ISelector t = (ISelector)table[this];
            if (t != null)
            {
                t.IncRefCount();
                return t;
            }
            else
            {
                uniqueId = table.NextUniqueId;
                refCount++;
                table.Add(this, this);
                return this;
            }
        }

        public virtual void Unintern(IInternTable table)
        {
            // Each Unintern undoes one Intern; going below zero throws, and reaching zero drops
            // the node from the table.
            refCount--;
            if (refCount < 0) throw new InvalidOperationException();
            if (refCount == 0) table.Remove(this);
        }
        public static ISelector Decode(BinaryReader buf)
        {
            // A version mismatch throws IOException before the try, so only failures inside the
            // tree are reported through FFDCFilter and wrapped in ArgumentException.
            if (((sbyte)buf.ReadByte()) != WIRE_FORMAT_VERSION) throw new IOException();
            try
            {
                return DecodeSubtree(buf);
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e, "IBM.XMS.Match.Selector.Impl.SelectorImpl.Decode", "XMS_MATCH_6", buf);
                throw new ArgumentException("Decode", e);
            }
        }
        internal static ISelector DecodeSubtree(BinaryReader buf)
        {
            // Negative tags mean literals, IDENT an identifier, LIKE a LIKE operator, and any
            // other tag a general operator.
            int tag = ((sbyte)buf.ReadByte());
            if (tag < 0) return new LiteralImpl(buf);
            else if (tag == IDENT) return new IdentifierImpl(buf);
            else if (tag == LIKE) return new LikeOperatorImpl(buf);
            else return new OperatorImpl(buf);
        }
        public virtual void Encode(System.IO.BinaryWriter buf)
        {
            buf.Write(WIRE_FORMAT_VERSION);
            EncodeSelf(buf);
        }

        public override bool Equals(Object o)
        {
            if (o is ISelector)
            {
                ISelector val = (ISelector)o;
                // Base equality compares only the type code and identifier count; subclasses add
                // their own checks on top.
                return (type == val.Type) && (numIds == val.NumIds);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Identity hash; each subclass shown overrides it with a value-based one.
            return base.GetHashCode();
        }

        public virtual Object Clone()
        {
            try
            {
                // Shallow copy; OperatorImpl deepens it for its operands.
                return this.MemberwiseClone();
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e, "IBM.XMS.Match.Selector.Impl.SelectorImpl.Clone", "XMS_MATCH_7", this);
                throw new InvalidOperationException();
            }
        }
        public virtual void IncRefCount()
        {
            refCount++;
        }
    }
}
