using System;
using System.IO;
using System.Xml;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Util;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
    /// <summary>
    /// The multiChoice code of variant choices, list elements (boxes) and the paths that re-encode
    /// a decoded message.
    /// </summary>
    [TestFixture]
    public class Test_ChoicesAndBoxes
    {
        private const string CHOICES =
            "m: { t [ a: { x [] y [ v: { p [] q [] } ] z [] } b: { u [] w [] } ] }";

        private const string TABLE =
            "m: { t [ a: int  b: { absent [] present [ s: String ] }" +
            "  l [ n: String  v: { i [ x: int ] s [ y: String ] } ]*  z: boolean ] }";

        private JMFRegistry registry_;

        [TestFixtureSetUp]
        public void Setup()
        {
            registry_ = JMFRegistryFactory.Instance;
        }

        private JMFSchema DMFSchema(string text)
        {
            JMFSchema schema = registry_.CreateDMFSchema(DMFParser.Parse(new StringReader(text)));
            registry_.Register(schema);
            return schema;
        }

        private static byte[] EncodeDMF(JMFMessage message)
        {
            int length = message.DMFEncodedLength;
            byte[] frame = new byte[length];
            message.ToDMFByteArray(frame, 0, length);
            return frame;
        }

        private JMFMessage TableMessage(JMFSchema schema)
        {
            JMFMessage message = registry_.NewMessage(schema);
            message.SetInt(schema.GetAccessor("t/a"), 7);
            message.SetValue(schema.GetAccessor("t/b/present/s"), "hello");
            message.SetBoolean(schema.GetAccessor("t/z"), true);
            JMFList list = message.CreateTupleBox(schema.GetAccessor("t/l"), new object[2]);
            for (int i = 0; i < list.Count; i++)
            {
                JMFNativePart box = (JMFNativePart)list[i];
                JMFSchema boxSchema = box.JMFSchema;
                box.SetValue(boxSchema.GetAccessor("n"), "name" + i);
                if (i == 0)
                    box.SetInt(boxSchema.GetAccessor("v/i/x"), 42);
                else
                    box.SetValue(boxSchema.GetAccessor("v/s/y"), "why");
            }
            return message;
        }

        private static void CheckTable(JMFSchema schema, JMFMessage message)
        {
            JMFList list = (JMFList)message.GetValue(schema.GetAccessor("t/l"));
            Assert.AreEqual(2, list.Count);
            JMFNativePart box0 = (JMFNativePart)list[0];
            JMFNativePart box1 = (JMFNativePart)list[1];
            JMFSchema boxSchema = box0.JMFSchema;
            Assert.AreEqual("name0", box0.GetValue(boxSchema.GetAccessor("n")));
            Assert.AreEqual(42, box0.GetInt(boxSchema.GetAccessor("v/i/x")));
            Assert.AreEqual("name1", box1.GetValue(boxSchema.GetAccessor("n")));
            Assert.AreEqual("why", box1.GetValue(boxSchema.GetAccessor("v/s/y")));
        }

        /// <summary>
        /// A variant's code is the counts of the cases before the chosen one plus the chosen case's
        /// code; a tuple combines its variants' codes with the last one least significant. Here
        /// a = y (1 + q = 2) and b = w (1) give 2 * 2 + 1 = 5.
        /// </summary>
        [Test]
        public void MultiChoiceCodeCombinesTheChoices()
        {
            JMFSchema schema = DMFSchema(CHOICES);
            int a = schema.GetAccessor("t/a");
            int v = schema.GetAccessor("t/a/y/v");
            int b = schema.GetAccessor("t/b");

            JMFMessage message = registry_.NewMessage(schema);
            message.SetInt(v, 1);
            message.SetInt(b, 1);
            byte[] frame = EncodeDMF(message);

            Assert.AreEqual(5L, ArrayUtil.ReadLong(frame, 2));
            JMFMessage decoded = registry_.Decode(schema, frame, 0, frame.Length);
            Assert.AreEqual(1, decoded.GetInt(a));
            Assert.AreEqual(1, decoded.GetInt(v));
            Assert.AreEqual(1, decoded.GetInt(b));
        }

        /// <summary>
        /// Changing a choice of a decoded message unassembles it; its decoded list must then encode
        /// its elements again, not the frame it was read from.
        /// </summary>
        [Test]
        public void DecodedListEncodesAgainAfterAChoiceChanges()
        {
            JMFSchema schema = DMFSchema(TABLE);
            byte[] frame = EncodeDMF(TableMessage(schema));
            JMFMessage decoded = registry_.Decode(schema, frame, 0, frame.Length);
            CheckTable(schema, decoded);

            decoded.SetInt(schema.GetAccessor("t/b"), 0);
            byte[] again = EncodeDMF(decoded);
            JMFMessage redecoded = registry_.Decode(schema, again, 0, again.Length);
            Assert.AreEqual(0, redecoded.GetInt(schema.GetAccessor("t/b")));
            CheckTable(schema, redecoded);
        }

        /// <summary>
        /// List elements copied with their message keep the box coding (code plus one).
        /// </summary>
        [Test]
        public void CopiedListElementsEncodeAsBoxes()
        {
            JMFSchema schema = DMFSchema(TABLE);
            byte[] frame = EncodeDMF(TableMessage(schema));
            JMFMessage decoded = registry_.Decode(schema, frame, 0, frame.Length);
            decoded.SetInt(schema.GetAccessor("t/b"), 0);

            byte[] copied = EncodeDMF(decoded.Copy());
            CheckTable(schema, registry_.Decode(schema, copied, 0, copied.Length));
        }

        /// <summary>
        /// An accessor past the fields and variants names a field of a list element: after the 4
        /// fields (a, s, l, z) and 2 variants (the root, b) come the element's accessors (n, x, y,
        /// v), so y is 6 + 2.
        /// </summary>
        [Test]
        public void BoxedAccessorsNameTheFieldsOfListElements()
        {
            JMFSchema schema = DMFSchema(TABLE);

            Assert.AreEqual(10, schema.AccessorCount);
            Assert.AreEqual("t/l/v/s/y", schema.GetPathName(8));
            Assert.AreEqual("y", schema.GetFieldDef(8).FeatureName);
        }

        /// <summary>
        /// Boxes of a repeated variant carry their choice in the frame: a schema built anew from the
        /// same text reads them back.
        /// </summary>
        [Test]
        public void BoxedVariantListDecodesWithAnEqualSchema()
        {
            string text = "b: [ l: *( v: { i: int | s: string } )* ]";
            JMFSchema writer = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(text)));
            JMFSchema reader = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(text)));
            JMFMessage message = registry_.NewMessage(writer);
            message.SetValue(writer.GetAccessor("v/i"), new object[] { 1, JMFList_Fields.MISSING });
            message.SetValue(writer.GetAccessor("v/s"), new object[] { JMFList_Fields.MISSING, "two" });
            int length = message.EncodedLength;
            byte[] frame = new byte[length];
            message.ToByteArray(frame, 0, length);

            JMFMessage decoded = registry_.Decode(reader, frame, 0, length);
            JMFList ints = (JMFList)decoded.GetValue(reader.GetAccessor("v/i"));
            JMFList strings = (JMFList)decoded.GetValue(reader.GetAccessor("v/s"));
            Assert.AreEqual(1, ints[0]);
            Assert.IsNull(ints[1]);
            Assert.IsNull(strings[0]);
            Assert.AreEqual("two", strings[1]);
        }

        /// <summary>
        /// A tuple-box map and an ordinary map asked for with the same choices are distinct: only
        /// the box writes its code plus one.
        /// </summary>
        [Test]
        public void TupleBoxAndOrdinaryMapsOfTheSameChoicesDiffer()
        {
            JSchema schema = (JSchema)registry_.CreateJMFSchema(JSParser.Parse(new StringReader("b: [ n: string ]")));
            MessageMap box = JSchemaInterpreterImpl.GetMessageMap(schema, new int[0], true);
            MessageMap plain = JSchemaInterpreterImpl.GetMessageMap(schema, new int[0], false);
            Assert.AreEqual(1L, box.MultiChoice);
            Assert.AreEqual(0L, plain.MultiChoice);
        }

        /// <summary>
        /// A message held in a Dynamic field of a DMF schema reads back from the DMF encoding.
        /// </summary>
        [Test]
        public void DynamicFieldOfADMFSchemaRoundTrips()
        {
            JMFSchema schema = DMFSchema("m: { t [ a: int  d: Dynamic ] }");
            JMFSchema inner = DMFSchema("n: { u [ i: int ] }");
            JMFMessage message = registry_.NewMessage(schema);
            message.SetInt(schema.GetAccessor("t/a"), 7);
            JMFNativePart part = message.NewNativePart(inner);
            part.SetInt(inner.GetAccessor("u/i"), 42);
            message.SetValue(schema.GetAccessor("t/d"), part);
            byte[] frame = EncodeDMF(message);

            JMFMessage decoded = registry_.Decode(schema, frame, 0, frame.Length);
            Assert.AreEqual(42, ((JMFNativePart)decoded.GetValue(schema.GetAccessor("t/d"))).GetInt(inner.GetAccessor("u/i")));
        }

        /// <summary>
        /// A MISSING entry keeps its slot, so the elements after it stay at their indexes and the
        /// slot can be filled in later.
        /// </summary>
        [Test]
        public void ListWithAMissingEntryKeepsTheIndexes()
        {
            JMFSchema schema = registry_.CreateJMFSchema(JSParser.Parse(new StringReader("b: [ l: *( i: int )* ]")));
            JMFMessage message = registry_.NewMessage(schema);
            message.SetValue(0, new object[] { JMFList_Fields.MISSING, 2 });
            ((JMFList)message.GetValue(0))[0] = 1;
            int length = message.EncodedLength;
            byte[] frame = new byte[length];
            message.ToByteArray(frame, 0, length);

            JMFList decoded = (JMFList)registry_.Decode(schema, frame, 0, length).GetValue(0);
            Assert.AreEqual(1, decoded[0]);
            Assert.AreEqual(2, decoded[1]);
        }

        /// <summary>
        /// A qualified name whose prefix is empty keeps its colon.
        /// </summary>
        [Test]
        public void QNameWithEmptyPrefixRoundTrips()
        {
            JMFSchema schema = registry_.CreateJMFSchema(JSParser.Parse(new StringReader("q: [ n: QName ]")));
            XmlQualifiedName name = new XmlQualifiedName(":local", "urn:x");
            JMFMessage message = registry_.NewMessage(schema);
            message.SetValue(0, name);
            int length = message.EncodedLength;
            byte[] frame = new byte[length];
            message.ToByteArray(frame, 0, length);

            Assert.AreEqual(name, registry_.Decode(schema, frame, 0, length).GetValue(0));
        }

        /// <summary>
        /// A null qualified name reads back as null.
        /// </summary>
        [Test]
        public void NullQNameRoundTrips()
        {
            JMFSchema schema = registry_.CreateJMFSchema(JSParser.Parse(new StringReader("q: [ n: QName ]")));
            JMFMessage message = registry_.NewMessage(schema);
            message.SetValue(0, null);
            int length = message.EncodedLength;
            byte[] frame = new byte[length];
            message.ToByteArray(frame, 0, length);

            Assert.IsNull(registry_.Decode(schema, frame, 0, length).GetValue(0));
        }
    }
}
