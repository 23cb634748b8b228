using System;
using System.Collections;
using System.Text;

namespace IBM.XMS.Formats.JMF.Impl
{
    //
    // *** PUBLIC INTERFACE
    //

    /// <summary>
    /// Type definition for a primitive field. The type code selects the row of JSBaseTypes that
    /// gives the value's class, size and coder.
    /// </summary>
    internal sealed class JSPrimitive
      : JSField, JMFPrimitiveType, JMFFieldDef
    {
        /// <summary>
        /// Names printed by Format, by type code, for the JMF text form; each is a name that
        /// JSParser reads back to the same code.
        /// </summary>
        private static readonly string[] jmfNames = {
            null, "boolean", "byte", "short", "char", "int", "long", "float", "double", "string",
            "decimal", "dateTime", "hexBinary", "anySimpleType", "integer", "IDREF", "NMTOKENS",
            "byte8", "byte12", "QName", "object"
        };

        private TypeCodeType typeCode;
        private string xsdTypeName;

        public JSPrimitive()
          : base()
        {
        }

        /// <summary>
        /// Reads the one type code byte that EncodeType writes after the PRIMITIVE code.
        /// </summary>
        internal JSPrimitive(byte[] frame, int[] limits)
          : base()
        {
            typeCode = (TypeCodeType)JSType.GetByte(frame, limits);
        }

        //
        // *** JMFPrimitiveType IMPLEMENTATION
        //

        /// <summary>
        /// Get or set the type code; only the codes with a JSBaseTypes row are accepted.
        /// </summary>
        public TypeCodeType TypeCode
        {
            get { return typeCode; }
            set
            {
                if ((int)value < 1 || (int)value >= JSBaseTypes.baseTypes.Length)
                    throw new ArgumentException("Invalid type code: " + (int)value);

                typeCode = value;
                xsdTypeName = null;
            }
        }

        /// <summary>
        /// Get or set the XML schema type name; setting it sets the type code it maps to. Until a
        /// name is set, the name of the type code is returned.
        /// </summary>
        public string XSDTypeName
        {
            get
            {
                if (xsdTypeName != null)
                    return xsdTypeName;
                return JmfName;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                object code = JSBaseTypes.xsdTypeNames[value];
                if (code == null)
                    throw new ArgumentException("Unknown XSD type name: " + value);

                TypeCode = (TypeCodeType)code;
                xsdTypeName = value;
            }
        }

        public Type JavaClass
        {
            get { return BaseType.type; }
        }

        public int JavaClassSize
        {
            get { return BaseType.typeSize; }
        }

        /// <summary>
        /// The encoded length of a value, or -1 when the length varies.
        /// </summary>
        internal int Length
        {
            get { return BaseType.length; }
        }

        private JSBaseTypes BaseType
        {
            get { return JSBaseTypes.baseTypes[(int)typeCode]; }
        }

        private string JmfName
        {
            get
            {
                int code = (int)typeCode;
                return (code > 0 && code < jmfNames.Length) ? jmfNames[code] : null;
            }
        }

        //
        // *** JMFFieldDef IMPLEMENTATION
        //

        public override Object Validate(Object val, int indirect)
        {
            return BaseType.coder.Validate(val, 0);
        }

        public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
        {
            return BaseType.coder.GetEncodedLength(val, 0, message);
        }

        public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
        {
            return BaseType.coder.Encode(frame, offset, val, 0, message);
        }

        public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            return BaseType.coder.Decode(frame, offset, 0, message);
        }

        public override Object Copy(Object val, int indirect)
        {
            return BaseType.coder.Copy(val, 0);
        }

        public override int GetDMFEncodedLength(Object val, int indirect, JMFMessage message)
        {
            return BaseType.coder.GetDMFEncodedLength(val, 0, message);
        }

        public override int EncodeDMF(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
        {
            return BaseType.coder.EncodeDMF(frame, offset, val, 0, message);
        }

        public override Object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            return BaseType.coder.DecodeDMF(frame, offset, 0, message);
        }

        //
        // *** Schema encoding
        //

        public override int EncodedTypeLength()
        {
            return 1 + 1 + PriorityLength;
        }

        public override void EncodeType(byte[] frame, int[] limits)
        {
            EncodePriority(frame, limits);
            SetByte(frame, limits, (byte)JMF.Impl.JSType.PRIMITIVE);
            SetByte(frame, limits, (byte)typeCode);
        }

        public override int EncodedDMFTypeLength()
        {
            return 1 + DMFPriorityLength;
        }

        public override void EncodeDMFType(byte[] frame, int[] limits)
        {
            EncodeDMFPriority(frame, limits);
            SetByte(frame, limits, unchecked((byte)DMFUtils.DMFTypeCode(typeCode)));
        }

        //
        // *** JMF.IMPL.JMFType IMPLEMENTATION
        //

        public override void Format(StringBuilder format,
                                    Hashtable done,
                                    Hashtable toDo,
                                    int indent)
        {
            FormatName(format, indent);
            format.Append(IsDMF ? DMFName : JmfName);
            FormatPriority(format);
        }

        /// <summary>
        /// The name DMFParser reads for the DMF type of this code.
        /// </summary>
        private string DMFName
        {
            get
            {
                switch (DMFUtils.DMFTypeCode(typeCode))
                {
                    case DMFTypeCodeType.STRING:
                        return "String";
                    case DMFTypeCodeType.BYTEARRAY:
                        return "ByteArray";
                    case DMFTypeCodeType.OBJECT:
                        return "Object";
                    default:
                        return JmfName;
                }
            }
        }
    }
}
