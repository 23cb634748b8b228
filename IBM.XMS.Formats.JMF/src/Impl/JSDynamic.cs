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
    /// Type definition for a dynamic node.
    /// </summary>
    /// 
    internal sealed class JSDynamic
        : JSField, JMFDynamicType, JMFFieldDef
    {
        /// <summary>
        /// Model id meaning the payload is a schema-described message: after it come an 8-byte
        /// schema id and the message bytes.
        /// </summary>
        private const int SCHEMA_MODEL = 0;

        //
        // *** JMFDynamicType IMPLEMENTATION
        //

        /// <summary>
        /// Get or set the expected schema type of dynamically included objects.
        /// </summary>
        public JMFType ExpectedType
        {
            get
            {
                return expectedType;
            }
            set
            {
                expectedType = (JSType)value;
            }
        }

        public JMFSchema ExpectedSchema
        {
            get { return expectedSchema; }
        }

        /// <summary>
        /// Retrieve the known schema for this dynamic type, if any.
        /// </summary>
        public Formats.JMF.Impl.JSchema GetExpectedSchema(System.Collections.IDictionary context, bool isDMF)
        {
            // Is it already set?
            if (expectedSchema != null)
                return expectedSchema;

            // Not if we're supposed to resolve the expected type yet.
            if (expectedType == null)
                return null;

            // See if we have this in the context
            expectedSchema = (JSchema)context[expectedType];
            if (expectedSchema != null)
                return expectedSchema;

            // No; build the schema for it.
            expectedSchema = new JSchema(expectedType, context, isDMF);
            return expectedSchema;
        }


        public override void Format(StringBuilder fmt,
                                      Hashtable done,
                                      Hashtable toDo,
                                      int indent)
        {
            FormatName(fmt, indent);

            if (expectedType == null)
            {
                fmt.Append("Dynamic");
            }
            else
            {
                String name = expectedType.FeatureName;
                fmt.Append("<").Append(name).Append(">");

                if (!done.Contains(name))
                {
                    toDo[name] = expectedType;
                }
            }
            FormatPriority(fmt);
        }



        //
        // *** JMFFieldDef IMPLEMENTATION
        //

        /// <summary>
        /// Calculate encoded length of val, not including 4 byte tag.
        /// </summary>
        public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
        {
            // Schema message: 4-byte length, 4-byte model, 8-byte schema id, then the body. The
            // leading length word is counted in the total.
            JSMessageImpl msg = val as JSMessageImpl;
            if (msg != null)
            {
                return 4                 // length
                  + 4                 // encapsulation
                  + 8 + msg.EncodedLength;  // model, schema, +len
            }
            else
            {
                return 4                 // length
                  + 4                 // encapsulation
                  + ((JMFEncapsulation)val).GetEncapsulatedLength(message);  // model, schema, +len
            }
        }


        public override int GetDMFEncodedLength(Object val, int indirect, JMFMessage message)
        {
            // DMF: 4-byte length, 2-byte version, 8-byte schema id, then the body. Anything that
            // is not a JSMessageImpl is given length 0.
            JSMessageImpl msg = val as JSMessageImpl;
            if (msg != null)
            {
                return 4  // length
                  + 2  // DMF encoding version
                  + 8  // schema
                  + msg.DMFEncodedLength;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Validate val.
        /// </summary>
        public override Object Validate(Object val, int indirect)
        {
            // Any JMFPart passes unchanged. Anything else, including null, throws
            // JMFSchemaViolationException.
            if (val is JMFPart)
                return val;
            else
                throw new JMFSchemaViolationException();
        }

        /// <summary>
        /// Encode val for output to network.
        /// </summary>
        public override int Encode(byte[] frame, int offset,
                                     Object val, int indirect, JMFMessage message)
        {
            // Frame layout: offset holds the length without its own 4 bytes, offset+4 the model,
            // then either the schema id and body at offset+16, or the encapsulated bytes at
            // offset+8.
            JMFPart msg = (JMFPart)val;
            int length = GetEncodedLength(val, 0, message);

            // 0-length encodings use model 0, self-describing.  Otherwise there are
            // some undefined (magic) bytes at top of frame with  well-defined
            // contents.

            ArrayUtil.WriteInt(frame, offset + 4, msg.ModelID);

            JSMessageImpl schemaMsg = msg as JSMessageImpl;
            if (schemaMsg != null)
            {
                ArrayUtil.WriteLong(frame, offset + 8, msg.JMFSchema.ID);
                schemaMsg.ToByteArray(frame, offset + 16, length - 16);
            }
            else
            {
                JMFEncapsulation layeredMsg = (JMFEncapsulation)msg;
                // The encapsulation reports the bytes it actually wrote, so the length is
                // recomputed before the header is written.
                length = 8 + layeredMsg.Encapsulate(frame, offset + 8,
                                                     length - 8, message);
            }

            // The length is written last because the encapsulation branch can change it.
            ArrayUtil.WriteInt(frame, offset, length - 4);

            return offset + length;
        }


        /// <summary>
        /// Encode val for output to network.
        /// </summary>
        public override int EncodeDMF(byte[] frame, int offset,
                                        Object val, int indirect, JMFMessage message)
        {
            // Layout: length at offset, version at offset+4, schema id at offset+6, body at
            // offset+14. The total is 14 bytes plus the body.
            JMFPart msg = (JMFPart)val;
            int length = GetDMFEncodedLength(val, 0, message);

            ArrayUtil.WriteInt(frame, offset, length - 4);
            ArrayUtil.WriteShort(frame, offset + 4, message.JMFEncodingVersion);

            JSMessageImpl schemaMsg = msg as JSMessageImpl;
            ArrayUtil.WriteLong(frame, offset + 6, msg.JMFSchema.ID);
            schemaMsg.ToDMFByteArray(frame, offset + 14, length - 14);

            return offset + length;
        }


        /// <summary>
        /// Decode an encoded value.
        /// </summary>
        public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            // The stored length excludes its own 4 bytes. Subtracting 12 (model and schema id)
            // leaves the body length that starts at offset+16.
            int length = ArrayUtil.ReadInt(frame, offset);
            JSListCoder.SanityCheck(length, frame, offset);

            int model = ArrayUtil.ReadInt(frame, offset + 4);
            if (model == SCHEMA_MODEL)
            {
                length -= 12;

                long schemaID = ArrayUtil.ReadLong(frame, offset + 8);
                // The schema id must already be in the registry, or decoding throws.
                JSchema schema = (JSchema)JMFRegistryFactory.Instance.Retrieve(schemaID);
                if (schema == null)
                    throw new JMFSchemaViolationException("No schema: " + schemaID);

                return new JSMessageImpl(schema, frame, offset + 16, length, false);
            }
            else
            {
                // Any other model is looked up in the registry as an encapsulation manager. The
                // manager gets the data from offset+8 and the stored length less the 4-byte
                // model word.
                JMFEncapsulationManager emanager =
                  JMFRegistryFactory.Instance.Retrieve(model);
                if (emanager == null)
                    throw new JMFModelNotImplementedException("No encapsulation manager for model: " + model);

                return emanager.Deencapsulate(frame, offset + 8, length - 4, message);
            }
        }


        /// <summary>
        /// Decode an encoded value.
        /// </summary>
        public override Object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            // Reads the version-and-id layout that EncodeDMF writes: version at offset+4,
            // schema id at offset+6, body at offset+14.
            int length = ArrayUtil.ReadInt(frame, offset);
            JSListCoder.SanityCheck(length, frame, offset);

            length -= 10;

            long schemaID = ArrayUtil.ReadLong(frame, offset + 6);
            JSchema schema = (JSchema)JMFRegistryFactory.Instance.Retrieve(schemaID);
            if (schema == null)
                throw new JMFSchemaViolationException("No schema: " + schemaID);

            return new JSMessageImpl(schema, frame, offset + 14, length, false);
        }


        /// <summary>
        /// A message is copied with GetCopy; anything else must be a JMFEncapsulation, or the cast
        /// throws.
        /// </summary>
        public override Object Copy(Object val, int indirect)
        {
            JSMessageImpl msg = val as JSMessageImpl;
            if (msg != null)
                return msg.GetCopy();

            // val is an encapsulation
            return ((JMFEncapsulation)val).Copy();
        }


        public override int EncodedTypeLength()
        {
            return 1 + PriorityLength;
        }

        public override void EncodeType(byte[] frame, int[] limits)
        {
            EncodePriority(frame, limits);
            // The priority goes before the type code, matching how CreateJSType reads them.
            SetByte(frame, limits, (byte)JMF.Impl.JSType.DYNAMIC);
        }

        public override int EncodedDMFTypeLength()
        {
            return 1 + DMFPriorityLength;
        }

        public override void EncodeDMFType(byte[] frame, int[] limits)
        {
            EncodeDMFPriority(frame, limits);
            // DMF code for a dynamic field is 255, not DYNAMIC.
            SetByte(frame, limits, (byte)255);
        }


        //
        // *** IMPLEMENTATION INTERNALS
        //

#pragma warning disable 649
		private JSType expectedType = null;
		private JSchema expectedSchema = null;
#pragma warning restore 649
    }
}
