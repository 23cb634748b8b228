/*
 * Round-trips a message through its encoded frame, using a schema with an int leaf and a choice
 * between an int and a string. It checks that an empty message cannot be encoded and that decoded
 * values match. It also checks that OriginalFrame keeps the decoded length after leaf0 is changed
 * but drops to -1 once the choice switches case.
 */
using System;
using NUnit.Framework;
using IBM.XMS.Formats.JMF.Tools;
using System.IO;

namespace IBM.XMS.Formats.JMF.Test
{
	
	[TestFixture()]
	public class Test_JMFMessage
	{
		private JMFRegistry registry_;
		private JMFSchema schema_;
		
		[TestFixtureSetUp()]
		public void  Setup()
		{
			registry_ = JMFRegistryFactory.Instance;
			// The schema is built once for the whole fixture and is never registered.
			schema_ = MakeSchema();
		}
		
		[TestFixtureTearDown()]
		public void  TearDown()
		{
			registry_ = null;
		}
		
		public System.String Name
		{
			get
			{
				return "Test_JMFMessage";
			}
			
		}
		
		//--------------------------------------------------------------------------
		// Main Program
		//--------------------------------------------------------------------------
		
		private JMFSchema MakeSchema()
		{
			string test0 = "test0: [  leaf0: int,  choice0: {    leaf1: int |    leaf2: string  }]";
			JMFType type = IBM.XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(test0));
			JMFSchema schema = registry_.CreateJMFSchema(type);
			
			return schema;
		}
		
		[Test()]
		public void  Run()
		{
			JMFMessage m1 = registry_.NewMessage(schema_);
			Assert.AreEqual((int) m1.JMFEncodingVersion, JMFRegistryFactory.JMFEncodingVersion, "m1.JMFEncodingVersion != JMFRegistryFactory.JMFEncodingVersion");
			// A message that was not decoded has OriginalFrame -1.
			Assert.AreEqual(m1.OriginalFrame, - 1);
			JMFSchema[] s1 = m1.Schemata;
			Assert.AreEqual(s1.Length, 1, "s1.Length != 1");
			Assert.AreEqual(s1[0], schema_, "s1[0].Equals(schema_) is FALSE");
			
			int len;
			byte[] frame;

			// No fields are set yet, so encoding must throw JMFUninitializedAccessException before
			// Assert.Fail is reached.
			try {
				len = m1.EncodedLength;
				frame = new byte[len];
				m1.ToByteArray(frame, 0, len);
				Assert.Fail("Encoded an empty message!");
			} catch (JMFUninitializedAccessException) {
			}

			int leaf0 = schema_.GetAccessor("leaf0");
			// Cases of the choice are addressed by a path under the choice's name.
			int leaf1 = schema_.GetAccessor("choice0/leaf1");
			int leaf2 = schema_.GetAccessor("choice0/leaf2");
			m1.SetInt(leaf0, 10);
			// Setting leaf1 selects the int case of choice0.
			m1.SetInt(leaf1, 20);
			
			len = m1.EncodedLength;
			frame = new byte[len];
			m1.ToByteArray(frame, 0, len);
			
			JMFMessage m2 = registry_.Decode(schema_, frame, 0, len);
			Assert.AreEqual(m2.OriginalFrame, len, "m2.OriginalFrame != len");
			JMFSchema[] s2 = m2.Schemata;
			Assert.IsTrue(s2.Length == 1, "s2.Length != 1");
			Assert.AreEqual(s2[0], schema_, "s2[0].Equals(schema_) returned FALSE");
			
			Assert.AreEqual(m2.GetInt(leaf0), m1.GetInt(leaf0), "m2.GetInt(leaf0) != m1.GetInt(leaf0)");
			Assert.AreEqual(m2.GetInt(leaf1), m1.GetInt(leaf1), "m2.GetInt(leaf1) != m1.GetInt(leaf1)");
			
			// Changing leaf0's value keeps OriginalFrame at the decoded length.
			m2.SetInt(leaf0, 30);
			Assert.AreEqual(m2.OriginalFrame, len, "m2.OriginalFrame != len");
			
			// Setting leaf2 switches choice0 to its string case, after which OriginalFrame must be
			// -1.
			m2.SetValue(leaf2, "foo");
			Assert.AreEqual(m2.OriginalFrame, - 1, "m2.OriginalFrame != -1");
		}
	}
}
