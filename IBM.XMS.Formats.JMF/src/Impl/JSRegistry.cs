using System;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// The JMFRegistry implementation: schemata by id and by the association of their type tree,
    /// encapsulation managers by model id, and the factory for types, schemata and messages.
    /// </summary>
    public sealed class JSRegistry : JMFRegistry
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(JSRegistry), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

        private readonly object lock_ = new object();
        private Hashtable schemata = new Hashtable();
        private Hashtable associations = new Hashtable();
        private Hashtable managers = new Hashtable();
        private readonly JSchemaInterpreter interpreter = new JSchemaInterpreterImpl();

        /// <summary>
        /// The registry every caller shares (the one JMFRegistryFactory hands out).
        /// </summary>
        internal static JMFRegistry Instance
        {
            get { return JMFRegistryFactory.Instance; }
        }

        public int JMFEncodingVersion
        {
            get { return JMFRegistryFactory.JMFEncodingVersion; }
        }

        //
        // *** Encapsulation managers
        //

        public void Register(JMFEncapsulationManager mgr, int id)
        {
            lock (lock_)
            {
                managers[id] = mgr;
            }
        }

        public JMFEncapsulationManager Retrieve(int id)
        {
            lock (lock_)
            {
                return (JMFEncapsulationManager)managers[id];
            }
        }

        //
        // *** Schemata
        //

        /// <summary>
        /// Registers a schema under its id. A schema equal to the one already registered under that
        /// id is accepted, and its type tree's associations are copied onto the registered one; a
        /// different schema with the same id is a conflict.
        /// </summary>
        public void Register(JMFSchema schema)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Register", schema);
            lock (lock_)
            {
                JMFSchema existing = (JMFSchema)schemata[schema.ID];
                if (existing == null)
                {
                    schemata[schema.ID] = schema;
                    AddAssociation(schema);
                }
                else if (existing != schema)
                {
                    if (!existing.Equals(schema))
                        throw new JMFSchemaIdException("Schema id " + schema.ID + " is already registered for a different schema");

                    if (schema.JMFType.Association != null)
                    {
                        existing.JMFType.UpdateAssociations(schema.JMFType);
                        AddAssociation(existing);
                    }
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Register");
        }

        private void AddAssociation(JMFSchema schema)
        {
            object association = schema.JMFType.Association;
            if (association != null)
                associations[association] = schema;
        }

        /// <summary>
        /// Registers the schema and, through every dynamic field of its type tree, the schemata
        /// those fields expect, and theirs in turn.
        /// </summary>
        public void RegisterAll(JMFSchema schema)
        {
            RegisterAll(schema, new Hashtable());
        }

        private void RegisterAll(JMFSchema schema, Hashtable seen)
        {
            if (seen.ContainsKey(schema.ID))
                return;
            seen[schema.ID] = schema;
            Register(schema);
            RegisterExpected(schema.JMFType, seen);
        }

        private void RegisterExpected(JMFType type, Hashtable seen)
        {
            if (type is JMFDynamicType)
            {
                JMFSchema expected = ((JMFDynamicType)type).ExpectedSchema;
                if (expected != null)
                    RegisterAll(expected, seen);
            }
            else if (type is JMFTupleType)
            {
                JMFTupleType tuple = (JMFTupleType)type;
                for (int i = 0; i < tuple.FieldCount; i++)
                    RegisterExpected(tuple.GetField(i), seen);
            }
            else if (type is JMFVariantType)
            {
                JMFVariantType variant = (JMFVariantType)type;
                for (int i = 0; i < variant.CaseCount; i++)
                    RegisterExpected(variant.GetCase(i), seen);
            }
            else if (type is JMFRepeatedType)
            {
                RegisterExpected(((JMFRepeatedType)type).ItemType, seen);
            }
        }

        public JMFSchema Retrieve(long id)
        {
            lock (lock_)
            {
                return (JMFSchema)schemata[id];
            }
        }

        public JMFSchema Retrieve(object association)
        {
            lock (lock_)
            {
                return (JMFSchema)associations[association];
            }
        }

        public JMFSchema[] RetrieveAll()
        {
            lock (lock_)
            {
                JMFSchema[] all = new JMFSchema[schemata.Count];
                schemata.Values.CopyTo(all, 0);
                return all;
            }
        }

        /// <summary>
        /// Removes the schema registered under the id, with its association.
        /// </summary>
        public void Remove(long id)
        {
            lock (lock_)
            {
                JMFSchema schema = (JMFSchema)schemata[id];
                if (schema == null)
                    return;
                schemata.Remove(id);
                object association = schema.JMFType.Association;
                if (association != null && associations[association] == schema)
                    associations.Remove(association);
            }
        }

        /// <summary>
        /// Forgets every schema and encapsulation manager.
        /// </summary>
        public void Clear()
        {
            lock (lock_)
            {
                schemata = new Hashtable();
                associations = new Hashtable();
                managers = new Hashtable();
            }
        }

        //
        // *** Messages
        //

        public JMFMessage NewMessage(JMFSchema schema)
        {
            return interpreter.NewMessage((JSchema)schema);
        }

        public JMFNativePart NewNativePart(JMFSchema schema)
        {
            return new JSMessageImpl((JSchema)schema);
        }

        public JMFMessage Decode(JMFSchema schema, byte[] contents, int offset, int length)
        {
            return interpreter.Decode((JSchema)schema, contents, offset, length);
        }

        /// <summary>
        /// Decodes a message encoded with the schema of id encoding. When that is not the access
        /// schema, the encoding schema must be registered, and the message is read through the
        /// access schema by a compatibility view.
        /// </summary>
        public JMFMessage Decode(JMFSchema access, short version, long encoding, byte[] contents, int offset, int length)
        {
            if (access.ID == encoding)
                return interpreter.Decode((JSchema)access, contents, offset, length);

            JMFSchema encSchema = Retrieve(encoding);
            if (encSchema == null)
                throw new JMFSchemaIdException("No schema registered for id " + encoding);

            JMFMessage message = interpreter.Decode((JSchema)encSchema, contents, offset, length);
            return new JSCompatibleMessageImpl((JSchema)access, message);
        }

        public long[] CheckSchemata(short version, byte[] contents, int offset)
        {
            return interpreter.CheckSchemata(contents, offset);
        }

        //
        // *** Types and schemata
        //

        public JMFPrimitiveType CreateJMFPrimitiveType()
        {
            return new JSPrimitive();
        }

        public JMFEnumType CreateJMFEnumType()
        {
            return new JSEnum();
        }

        public JMFDynamicType CreateJMFDynamicType()
        {
            return new JSDynamic();
        }

        public JMFVariantType CreateJMFVariantType()
        {
            return new JSVariant();
        }

        public JMFRepeatedType CreateJMFRepeatedType()
        {
            return new JSRepeated();
        }

        public JMFTupleType CreateJMFTupleType()
        {
            return new JSTuple();
        }

        public JMFSchema CreateJMFSchema(JMFType typeTree)
        {
            return new JSchema((JSType)typeTree, false);
        }

        public JMFSchema CreateDMFSchema(JMFType typeTree)
        {
            return new JSchema((JSType)typeTree, true);
        }

        public JMFSchema CreateJMFSchema(byte[] frame)
        {
            return new JSchema(frame, false);
        }

        public JMFSchema CreateJMFSchema(byte[] frame, int offset, int length)
        {
            return new JSchema(frame, offset, length, false);
        }

        /// <summary>
        /// The type code whose values are of the given class, or -1 when there is none.
        /// </summary>
        public int GetTypeCode(Type type)
        {
            object code = JSBaseTypes.classTypes[type];
            if (code == null)
                return -1;
            return Convert.ToInt32(code);
        }

        public void Copy(JMFNativePart source, JMFNativePart target, bool deep)
        {
            new JSNativePartCopier().Copy(source, target, deep);
        }
    }
}
