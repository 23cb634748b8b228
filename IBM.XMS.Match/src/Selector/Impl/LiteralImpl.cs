/*
 * Holds a constant value of a selector expression together with a type code from ObjectType. The
 * binary form is the type code byte followed by the value in BinaryWriter's encoding for that
 * type. The reading constructor reads the code and picks the matching BinaryReader call.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace IBM.XMS.Match.Selector.Impl
{
    sealed class LiteralImpl : SelectorImpl, ILiteral
    {
        public object thisValue;
        public LiteralImpl(object thisValue)
        {
            this.thisValue = thisValue;
            type = ObjectType(thisValue);
        }

        public LiteralImpl(BinaryReader handle)
        {
            // The byte is sign-extended through sbyte, so codes compare as signed values. A code
            // with no case leaves thisValue null and marks the literal INCOMPATIBLE. A JAVA_OBJECT
            // code throws, since such values cannot be read back.
            type = (sbyte)handle.ReadByte();
            switch (type)
            {
                case FLOAT:
                    thisValue = handle.ReadSingle();
                    break;
                case DOUBLE:
                    thisValue = handle.ReadDouble();
                    break;
                case INT:
                    thisValue = handle.ReadInt32();
                    break;
                case LONG:
                    thisValue = handle.ReadInt64();
                    break;
                case STRING:
                    thisValue = handle.ReadString();
                    break;
                case BOOLEAN:
                    thisValue = handle.ReadBoolean();
                    break;
                case JAVA_OBJECT:
                    throw new InvalidOperationException();
                default:
                    type = INCOMPATIBLE;
                    break;
            }
        }
        /// <summary>
        /// Boolean is tested before ValueType because a bool is also a value type. Other value
        /// types get EvaluatorImpl's code offset by INT, other ISerializable values become
        /// JAVA_OBJECT, and anything else is INCOMPATIBLE.
        /// </summary>
        internal static int ObjectType(object thisValue)
        {
            if (thisValue is String) return STRING;
            if (thisValue is Boolean) return BOOLEAN;
            if (thisValue is ValueType) return EvaluatorImpl.GetType((ValueType)thisValue) + INT;
            if (thisValue is ISerializable) return JAVA_OBJECT;
            return INCOMPATIBLE;
        }

        public object Value
        {
            get
            {
                return thisValue;
            }
        }

        public override void EncodeSelf(BinaryWriter buf)
        {
            // Each cast below unboxes, which needs the boxed value to be exactly the named type,
            // so type must agree with what thisValue holds.
            buf.Write((byte)type);
            switch (type)
            {
                case STRING:
                    buf.Write((String)thisValue);
                    break;
                case LONG:
                    buf.Write((long)thisValue);
                    break;
                case DOUBLE:
                    buf.Write((double)thisValue);
                    break;
                case INT:
                    buf.Write((int)thisValue);
                    break;
                case FLOAT:
                    buf.Write((float)thisValue);
                    break;
                case BOOLEAN:
                    buf.Write((bool)thisValue);
                    break;
                case JAVA_OBJECT:
                    IFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(buf.BaseStream, thisValue);
                    throw new InvalidOperationException();
                default:
                    throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Needs an equal type code and identifier count from the base check, then boxed equality
        /// of the two values.
        /// </summary>
        public override bool Equals(object o)
        {
            return (o is ILiteral) && base.Equals(o) && ((ILiteral)o).Value.Equals(thisValue);
        }

        public override int GetHashCode()
        {
            return thisValue.GetHashCode();
        }

        public override string ToString()
        {
            // Only strings are wrapped in single quotes; numbers and booleans print as their own
            // ToString.
            if (type == STRING) return "'" + thisValue + "'";
            else return thisValue.ToString();
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
