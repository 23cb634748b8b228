using System;
using System.Text;
using System.Collections;

namespace IBM.XMS.Formats.JMF.Impl
{

    //
    // *** PUBLIC INTERFACE
    //

    /// <summary>
    /// Type definition for an enumerated (fixnum) type node.
    /// </summary>
    internal sealed class JSEnum
      : JSField, JMFEnumType, JMFFieldDef
    {
        private string[] enumerators;
        private int enumeratorCount;

        public JSEnum()
          : base()
        {
        }

        //
        // *** JMFEnumType IMPLEMENTATION
        //

        /// <summary>
        /// Get or set the strings corresponding to enumeration inhabitants,
        /// providing user-readable text for document type definition purposes.
        /// May return null if user didn't specify strings.
        /// </summary>
        public string[] Enumerators
        {
            get { return enumerators; }
            set
            {
                this.enumerators = value;
                // Setting names also sets the count to the number of names; null sets it to 0.
                this.enumeratorCount = (value == null) ? 0 : value.Length;
            }
        }

        /// <summary>
        /// For type generation purposes, the number of inhabitants of this
        /// enumeration in the target language.
        /// </summary>
        public int EnumeratorCount
        {
            get { return this.enumeratorCount; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("Enumerator count cannot be negative.");

                this.enumeratorCount = value;
                // Setting the count drops any names, so the two cannot disagree.
                this.enumerators = null;
            }
        }

        //
        // *** JMFFieldDef IMPLEMENTATION
        //

        public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
        {
            // Enum values are coded exactly as INT values; the enumerator count is not checked
            // here.
            return JSCoder_Fields.INT.GetEncodedLength(val, 0, message);
        }

        public override int GetDMFEncodedLength(Object val, int indirect, JMFMessage message)
        {
            return JSCoder_Fields.INT.GetDMFEncodedLength(val, 0, message);
        }

        /// <summary>
        /// Validate val.
        /// </summary>
        public override Object Validate(Object val, int indirect)
        {
            return JSCoder_Fields.INT.Validate(val, 0);
        }

        /// <summary>
        /// Encode val for output to network.
        /// </summary>
        public override int Encode(byte[] frame,
                                     int offset,
                                     Object val,
                                     int indirect,
                                     JMFMessage message)
        {
            return JSCoder_Fields.INT.Encode(frame, offset, val, 0, message);
        }

        /// <summary>
        /// Encode val for output to network.
        /// </summary>
        public override int EncodeDMF(byte[] frame,
                                        int offset,
                                        Object val,
                                        int indirect,
                                        JMFMessage message)
        {
            return JSCoder_Fields.INT.EncodeDMF(frame, offset, val, 0, message);
        }

        /// <summary>
        /// Decode an encoded value.
        /// </summary>
        public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            return JSCoder_Fields.INT.Decode(frame, offset, 0, message);
        }


        /// <summary>
        /// Decode an encoded value.
        /// </summary>
        public override Object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            return JSCoder_Fields.INT.DecodeDMF(frame, offset, 0, message);
        }


        public override Object Copy(Object val, int indirect)
        {
            return JSCoder_Fields.INT.Copy(val, 0);
        }


        /// <summary>
        /// Reads the enumerator count in the standard or DMF count form; enumerator names are never
        /// read from the frame.
        /// </summary>
        internal JSEnum(byte[] frame, int[] limits, bool isDMF)
          : base()
        {
            this.enumeratorCount = JSType.GetCount(frame, limits, isDMF);
        }

        public override int EncodedTypeLength()
        {
            // One type byte plus the two-byte count from SetCount, plus any priority bytes.
            return 1 + 2 + PriorityLength;
        }

        public override void EncodeType(byte[] frame, int[] limits)
        {
            EncodePriority(frame, limits);
            SetByte(frame, limits, (byte)JMF.Impl.JSType.ENUM);
            SetCount(frame, limits, enumeratorCount);
        }

        public override int EncodedDMFTypeLength()
        {
            // One type byte plus the one to four bytes SetDMFCount writes, plus any priority byte.
            return 1 + JSTuple.DMFCountLength(enumeratorCount) + DMFPriorityLength;
        }

        public override void EncodeDMFType(byte[] frame, int[] limits)
        {
            EncodeDMFPriority(frame, limits);
            SetByte(frame, limits, (byte)JMF.Impl.JSType.ENUM);
            SetDMFCount(frame, limits, enumeratorCount);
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
            format.Append("Enum");


            if (enumerators != null)
            {
                // The names are printed between literal double braces, because Append is not a
                // format call.
                format.Append("{{");

                String delim = "";
                for (int i = 0; i < enumerators.Length; i++)
                {
                    format.Append(delim).Append(enumerators[i]);
                    delim = ",";
                }
                format.Append("}}");
            }

            FormatPriority(format);
        }


    }
}
