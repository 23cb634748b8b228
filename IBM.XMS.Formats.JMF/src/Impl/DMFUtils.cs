using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// Summary description for DMFUtils.
    /// </summary>
    internal class DMFUtils {
    
        public static DMFTypeCodeType DMFTypeCode(TypeCodeType typeCode) {
            // Both BYTE and BYTE8 map to the DMF BYTE, so this mapping cannot be reversed one to
            // one.
            switch (typeCode) {
            case TypeCodeType.BINARY:
                return DMFTypeCodeType.BYTEARRAY;
            case TypeCodeType.BOOLEAN:
                return DMFTypeCodeType.BOOLEAN;
            case TypeCodeType.BYTE:
                return DMFTypeCodeType.BYTE;
            case TypeCodeType.BYTE8:
                return DMFTypeCodeType.BYTE;
            case TypeCodeType.CHAR:
                return DMFTypeCodeType.CHAR;
            case TypeCodeType.DOUBLE:
                return DMFTypeCodeType.DOUBLE;
            case TypeCodeType.FLOAT:
                return DMFTypeCodeType.FLOAT;
            case TypeCodeType.INT:
                return DMFTypeCodeType.INT;
            case TypeCodeType.LONG:
                return DMFTypeCodeType.LONG;
            case TypeCodeType.SHORT:
                return DMFTypeCodeType.SHORT;
            case TypeCodeType.STRING:
                return DMFTypeCodeType.STRING;
            case TypeCodeType.OBJECT:
                return DMFTypeCodeType.OBJECT;
            default:
                // Any type code without a DMF counterpart throws here instead of being mapped to a
                // default.
                throw new System.NotSupportedException("Typecode " + typeCode);
            }
        }

        /// <summary>
        /// Indexed by the encoded priority. Only 0 to 4 are valid; any other value throws
        /// IndexOutOfRangeException. Codes 0 and 1 both map to 0.
        /// </summary>
        static private readonly int[] dmfPriorities= {
            0,
            0,
            -110,
            -101,
            -100
            };
            

        /// <summary>
        /// Must stay the same length as dmfPriorities, because both tables are read with the same
        /// index.
        /// </summary>
        static private readonly char[] dmfPriorityCode= {
            '\0',
            '\0',
            ' ',
            'a',
            'h'
            };


        /// <summary>
        ///
        /// <param name="priority">the (Java) JMS priority (encoding)</param>
        /// <return>the (C#) DMF priority</return>
        /// Utility method to convert encoding to DMF integer.
        ///</summary>
        public static int DMFPriority(int priority) {
            return dmfPriorities[priority];
        }
        
        /// <summary>
        ///
        /// <param name="priority">the (Java) JMS priority (encoding)</param>
        /// <return>the (C#) DMF priority</return>
        /// Utility method to convert encoding to DMF character code.
        ///</summary>
        public static char DMFPriorityCode(int priority) {
            return dmfPriorityCode[priority];
        }
    }
}
