/*
 * Checks that each base field type in a parsed schema can be written into a message, read back
 * unchanged, and still read back after encoding and decoding. A static table pairs field names
 * with sample values. Setup parses SCHEMA_DEF into the schema shared by Run. Run writes each
 * sample into its own field, then writes each one in turn into the anySimpleType field. It then
 * encodes the message, decodes it with the same schema, and checks the typed fields again.
 * CheckField does the set, get and compare for each step.
 */
using System;
using System.IO;

using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Util;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
	{
	
	/// <summary> JUnit tests of message data accessing.
	/// 
	/// </summary>
    public class Test_JSMessageData
    {
		/// <summary>
		/// Pairs a schema field name with a sample value whose runtime type that field must hand
		/// back.
		/// </summary>
		private class TypeInfo
		{
			internal System.String fieldName;
			internal System.Object fieldValue;
			
			public TypeInfo(System.String fieldName, System.Object fieldValue)
			{
				this.fieldName = fieldName;
				this.fieldValue = fieldValue;
			}
		}
		private JMFRegistry registry_;
		private JMFSchema schema_;
		/// <summary>
		/// Filled once by the static constructor and read by every pass in Run.
		/// </summary>
		private static TypeInfo[] allTypes_;
		/// <summary>
		/// Run looks up accessors by the names in allTypes_, so these field names must match those
		/// entries. fAny has no table entry; it takes every sample in turn.
		/// </summary>
		private const System.String SCHEMA_DEF = "tester: ["
                                            + "fBinary: hexBinary,"
                                            + "fBoolean: boolean,"
                                            + "fByte: byte,"
                                            + "fChar: unsignedShort,"
                                            + "fDate: dateTime,"
                                            + "fDecimal: decimal,"
                                            + "fDouble: double,"
                                            + "fFloat: float,"
                                            + "fInt: int,"
                                            + "fLong: long,"
                                            + "fShort: short,"
                                            + "fString: string,"
                                            + "fByte8: byte8,"
                                            + "fByte12: byte12,"
                                            + "fAny: anySimpleType]";
		
		static Test_JSMessageData()
		{
            // The fByte8 and fByte12 samples hold 8 and 12 bytes, matching the numbers in their
            // type names.
            byte[] allTypes1 = { (byte)1 };
            byte[] allTypes2 = { (byte)1, (byte)2, (byte)3, (byte)4, (byte)5, (byte)6, (byte)7, (byte)8 };
            byte[] allTypes3 = { (byte)1, (byte)2, (byte)3, (byte)4, (byte)5, (byte)6, (byte)7, (byte)8, (byte)9,
                    (byte)10, (byte)11, (byte)12 };
            // fChar stores a char in an unsignedShort field, and fDecimal is wrapped in
            // BigDecimalHolder. fDate is taken once when the class is first used, so it stays the
            // same throughout a run.
            Test_JSMessageData.TypeInfo[] ti = { new TypeInfo("fBinary", allTypes1),
                                         new TypeInfo("fBoolean", (System.Boolean)true),
                                         new TypeInfo("fByte", (System.Byte)1),
                                         new TypeInfo("fByte8", allTypes2),
                                         new TypeInfo("fByte12", allTypes3),
                                         new TypeInfo("fChar", 'a'),
                                         new TypeInfo("fDate", System.DateTime.Now),
                                         new TypeInfo("fDecimal", new BigDecimalHolder(new Decimal(1))),
                                         new TypeInfo("fDouble", (System.Double)1.0),
                                         new TypeInfo("fFloat", (System.Single)1.0),
                                         new TypeInfo("fInt", (System.Int32)1),
                                         new TypeInfo("fLong", (System.Int64)1),
                                         new TypeInfo("fShort", (System.Int16)1),
                                         new TypeInfo("fString", "a")};
			allTypes_ = ti;
		}

		/// <summary> Constructor.
		/// 
		/// </summary>
		public Test_JSMessageData()
		{
		}

		/// <summary> Quick verification that set/get does as expected.
		/// 
		/// </summary>
		/// <param name="name">the name of the value being accessed
		/// </param>
		/// <param name="msg">the <code>JMFMessage</code> to access
		/// </param>
		/// <param name="accessor">the field accessor for the value
		/// </param>
		/// <param name="value">the value to use with the accessors
		/// </param>
		/// <exception cref="JMFException">Error message
		/// </exception>
		private void  CheckField(System.String name, JMFMessage msg, int accessor, System.Object value)
		{
			// -1 means the schema has no field by that name.
			Assert.IsTrue(accessor != - 1, name);
			msg.SetValue(accessor, value);
			System.Object o = msg.GetValue(accessor);
			// Types are compared first, so a value returned as a different CLR type fails even
			// when it is numerically equal.
			Assert.AreEqual(o.GetType(), value.GetType(), name);
            if (!o.GetType().IsArray)
            {
				Assert.AreEqual(o, value, name);
            }
			else
            {
                // For arrays, only element 0 is compared; for fByte8 that is 1 on both sides.
                Assert.AreEqual(((System.Array) o).GetValue(0), ((System.Array) value).GetValue(0), name);
            }
		} // end checkField


		/// <summary> One of the JUnit test cases.
		/// 
		/// Test basic types against a created message.
		/// 
		/// </summary>
        /// <exception cref="Exception">any problem</exception>
		[Test]
        public void  Run()
		{
			// create an initialized message
			JMFMessage msg = registry_.NewMessage(schema_);
			
			// check the getter/setter with the created message
			int a = 0;
			for (int i = 0; i < allTypes_.Length; i++)
			{
				TypeInfo t = allTypes_[i];
				a = schema_.GetAccessor(t.fieldName);
				CheckField(t.fieldName, msg, a, t.fieldValue);
            }
			// Each sample overwrites the previous one in fAny, so after the loop fAny holds the
			// last table entry, "a".
			int any = schema_.GetAccessor("fAny");

            for (int i = 0; i < allTypes_.Length; i++)
			{
				TypeInfo t = allTypes_[i];
				CheckField(t.fieldName, msg, any, t.fieldValue);
			}


			// verify that encode/decode yield the same data
			int len = msg.EncodedLength;
			// The buffer is exactly EncodedLength bytes, and ToByteArray fills it from offset 0.
			byte[] data = new byte[len];
			msg.ToByteArray(data, 0, len);
			// After decoding, only the typed fields are checked again; fAny is not read back from
			// newMsg.
			JMFMessage newMsg = registry_.Decode(schema_, data, 0, len);
			
			for (int i = 0; i < allTypes_.Length; i++)
			{
				TypeInfo t = allTypes_[i];

				// The accessor is looked up again because a still holds the value from the first
				// loop.
				a = schema_.GetAccessor(t.fieldName);
 				CheckField(t.fieldName, newMsg, a, t.fieldValue);
			}
		}


		[TestFixtureSetUp]
		public void Setup()
		{
			// The schema is parsed once per fixture and shared by Run.
			registry_ = JMFRegistryFactory.Instance;
			schema_ = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(SCHEMA_DEF)));
		}
        
        [TestFixtureTearDown]
		public void TearDown()
		{
			registry_ = null;
            schema_ = null;
        }

        public string Name
        {
            get
            {
                return "Test_JSMessageData";
            }
        }
	} // end class Test_JSMessageData
}
