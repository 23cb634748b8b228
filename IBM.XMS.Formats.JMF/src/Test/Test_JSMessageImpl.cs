using System;
using System.IO;

using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Formats.JMF;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
	
	/// <summary> Junit test that verifies that <code>JMFVariantType</code> usage works as designed.
	/// 
	/// </summary>
    [TestFixture]
    public class Test_JSMessageImpl
    {

		private JMFRegistry registry_;

		/// <summary> Constructor.
		/// 
		/// </summary>
		public Test_JSMessageImpl()
		{
			return ;
		}

		[TestFixtureSetUp]
		public void Setup()
		{
			registry_ = JMFRegistryFactory.Instance;
		}
		
		[TestFixtureTearDown]
		public void TearDown()
		{
			registry_ = null;
		}

        public string Name
        {
            get
            {
                return "Test_JSMessageImpl";
            }
        }

		/// <summary> Test accessing between the cases of a variant.</summary>
		[Test]
		public void  TestVariantCases()
		{
			// create a schema with a variant
			System.String desc = "tester: [ variant: { choice1: int | choice2: long } ]";
			System.IO.StringReader stream = new StringReader(desc);
			JMFType tuple = JSParser.Parse(stream);
			JMFSchema schema = registry_.CreateJMFSchema(tuple);
			// Cases are addressed by a path of the variant name, a slash, then the case name.
			int c1 = schema.GetAccessor("variant/choice1");
			int c2 = schema.GetAccessor("variant/choice2");
			Assert.IsTrue(c1 != - 1);
			Assert.IsTrue(c2 != - 1);
			
			JMFMessage m = registry_.NewMessage(schema);
			// check setting case 1
			Assert.IsTrue(!m.IsPresent(c1));
			Assert.IsTrue(!m.IsPresent(c2));
			// Setting a case makes it present and leaves the other case absent.
			m.SetInt(c1, 1);
			Assert.IsTrue(m.IsPresent(c1));
			Assert.IsTrue(!m.IsPresent(c2));
			Assert.IsTrue(m.GetInt(c1) == 1);
			try
			{
				// Reading the case that is not set must throw JMFUninitializedAccessException, not
				// return a default.
				m.GetValue(c2);
				Assert.Fail("Got unitialized value");
			}
			catch (IBM.XMS.Formats.JMF.JMFUninitializedAccessException)
			{
			}
			
			// check setting case 2
			m.SetLong(c2, 2L);
			Assert.IsTrue(!m.IsPresent(c1));
			Assert.IsTrue(m.IsPresent(c2));
			Assert.IsTrue(m.GetLong(c2) == 2L);
			try
			{
				m.GetValue(c1);
				Assert.Fail("Got unitialized value");
			}
			catch (IBM.XMS.Formats.JMF.JMFUninitializedAccessException)
			{
			}
			
			// encode and decode message
			int len = m.EncodedLength;
			byte[] data = new byte[len];
			m.ToByteArray(data, 0, len);
			// The decoded message must keep the case that was set last.
			JMFMessage m2 = registry_.Decode(schema, data, 0, data.Length);
			
			// verify decoded
			Assert.IsTrue(!m2.IsPresent(c1));
			Assert.IsTrue(m2.IsPresent(c2));
			Assert.IsTrue(m2.GetLong(c2) == 2L);
			try
			{
				m2.GetValue(c1);
				Assert.Fail("Got unitialized value");
			}
			catch (IBM.XMS.Formats.JMF.JMFUninitializedAccessException)
			{
			}
			
			// check setting the other way around
			m2.SetInt(c1, 3);
			Assert.IsTrue(m2.IsPresent(c1));
			Assert.IsTrue(!m2.IsPresent(c2));
			Assert.IsTrue(m2.GetInt(c1) == 3);
			try
			{
				m2.GetValue(c2);
				Assert.Fail("Got unitialized value");
			}
			catch (IBM.XMS.Formats.JMF.JMFUninitializedAccessException)
			{
			}
		}


        /// <summary>Test that variants with different case sizes can be used. </summary>
		[Test]
		public void  TestReallocateVaryingField()
		{
			// format a schema for testing variable length field replacement
			System.String schemaDesc = "test: [ f1: int, v1: string, f2: int, d1: Dynamic ]";
			System.IO.StringReader sr = new StringReader(schemaDesc);
			JMFSchema schema = registry_.CreateJMFSchema(JSParser.Parse(sr));

			// format another schema for the dynamic field
			System.String body = "body: [ f1: int ]";
			System.IO.StringReader shr = new StringReader(body);
			JMFSchema h1 = registry_.CreateJMFSchema(JSParser.Parse(shr));

			// register the schemas
			registry_.Register(schema);
			registry_.Register(h1);

			// get the field accessors
			int fa1 = schema.GetAccessor("f1");
			int fa2 = schema.GetAccessor("f2");
			int va1 = schema.GetAccessor("v1");
			int da1 = schema.GetAccessor("d1");
			int ba = h1.GetAccessor("f1");
			Assert.IsTrue(fa1 != - 1);
			Assert.IsTrue(fa2 != - 1);
			Assert.IsTrue(va1 != - 1);
			Assert.IsTrue(ba != - 1);
			
			// create a message and set the fields
			JMFMessage msg = registry_.NewMessage(schema);
			System.String s1 = "a";
			msg.SetInt(fa1, 1);
			msg.SetInt(fa2, 2);
			msg.SetValue(va1, s1);
			JMFMessage body1 = registry_.NewMessage(h1);
			body1.SetInt(ba, 1000);
			msg.SetValue(da1, body1);


			// encode the message
			int len = msg.EncodedLength;
			byte[] data = new byte[len];
			// Encoding here fixes the layout with the short string before it is made longer.
			msg.ToByteArray(data, 0, len);


			// set a very long value into the varying length field
			System.String s2 = "aaaaaaaa";
			// A longer string no longer fits the space of the old one; the ints on either side of
			// it must keep their values.
			msg.SetValue(va1, s2);
			
			Assert.IsTrue(msg.GetInt(fa1) == 1);
			Assert.IsTrue(msg.GetInt(fa2) == 2);
			Assert.IsTrue(msg.GetValue(va1).Equals(s2));
			
			// encode and verify fields
			len = msg.EncodedLength;
			data = new byte[len];
			msg.ToByteArray(data, 0, len);
			
			JMFMessage m2 = registry_.Decode(schema, data, 0, len);
			Assert.IsTrue(m2.GetInt(fa1) == 1);
			Assert.IsTrue(m2.GetInt(fa2) == 2);
			Assert.IsTrue(m2.GetValue(va1).Equals(s2));
		}


        /// <summary> One of the JUnit test cases.
		/// 
		///  4) Test when an int/String variant has set then unassember is called twice. 
		///  (log defect CMVC 182294)
		/// </summary>
		[Test]
		public void  TestUnassembleTwice()
		{
			// format a schema for testing
			System.String schemaDesc = "test: [ v1: { i1: int | s1: string } ]";
			System.IO.StringReader sr = new StringReader(schemaDesc);
			JMFSchema schema = registry_.CreateJMFSchema(JSParser.Parse(sr));
			registry_.Register(schema);
			
			// get the field accessor
			int v1 = schema.GetAccessor("v1");
			int i1 = schema.GetAccessor("v1/i1");
			int s1 = schema.GetAccessor("v1/s1");
          
			
			Assert.IsTrue(v1 != (- 1) && i1 != (- 1) && s1 != (- 1));
			
			// GetCaseIndex gives a case's index in the variant, which is the value the variant's
			// accessor holds.
			int co_i = schema.GetCaseIndex(v1, "i1");
			int co_s = schema.GetCaseIndex(v1, "s1");
			Assert.IsTrue(co_i != (- 1) && co_s != (- 1));
			
			// set the integer and get the variant value it should be 0 for i1
			JMFMessage msg = registry_.NewMessage(schema);
			msg.SetInt(i1, 1);
			// Reading the variant accessor as an int gives the index of the case that is set.
			Assert.IsTrue(msg.GetInt(v1) == co_i);
			
			// encode and verify fields
			int len = msg.EncodedLength;
			byte[] b1 = new byte[len];
			msg.ToByteArray(b1, 0, len);
			JMFMessage m2 = registry_.Decode(schema, b1, 0, len);
			// A message made by Decode has an original frame; -1 means it has none.
			Assert.IsTrue(m2.OriginalFrame != - 1);
			Assert.IsTrue(m2.GetInt(v1) == co_i);
        
			// unassemble it twice, nothing should happen on the second try (previously it threw NPE)
            
			m2.Unassemble();
			Assert.IsTrue(m2.OriginalFrame == - 1);
            
			Assert.IsTrue(m2.GetInt(v1) == co_i);
			
			// A second Unassemble on a message with no frame must do nothing and not throw.
			m2.Unassemble();
			Assert.IsTrue(m2.OriginalFrame == - 1);
			Assert.IsTrue(m2.GetInt(v1) == co_i);
		}


		/// <summary> One of the JUnit test cases.
		/// 
		///  5) Test assertion that encoded length is unaffected by field state. 
		/// </summary>
		[Test]
		public void  TestEncodedLengthChange()
		{
			// format a schema for testing
			System.String schemaDesc = "test: [ i1: int, s1: string, v1: { e2: [] | i2: int | s2: string } ]";
			System.IO.StringReader sr = new StringReader(schemaDesc);
			JMFSchema schema = registry_.CreateJMFSchema(JSParser.Parse(sr));
			registry_.Register(schema);
			
			int i1 = schema.GetAccessor("i1");
			int s1 = schema.GetAccessor("s1");
			int v1 = schema.GetAccessor("v1");
			
			Assert.IsTrue(i1 != - 1 && s1 != - 1 && v1 != - 1);
			
			int i2 = schema.GetAccessor("v1/i2");
			int s2 = schema.GetAccessor("v1/s2");
			// e2 has no accessor of its own, so it is reached by case index.
			int e2 = schema.GetCaseIndex(v1, "e2");
			
			Assert.IsTrue(i2 != - 1 && s2 != - 1 && e2 != - 1);
			
			// set the fields for the schema
			JMFMessage msg = registry_.NewMessage(schema);
			msg.SetInt(i1, 1);
			msg.SetValue(s1, "a");
			msg.SetInt(i2, 2);
			int len = msg.EncodedLength;
			
			// set the integer to a larger value
			msg.SetInt(i1, 10);
			Assert.IsTrue(msg.EncodedLength == len);
			
			// set the integer to a larger value
			msg.SetInt(i2, 20);
			Assert.IsTrue(msg.EncodedLength == len);
			
			// change the string
			msg.SetValue(s1, "aa");
			Assert.IsTrue(msg.EncodedLength > len);
			int s1Setlen = msg.EncodedLength;
			
			// set the variant string
			msg.SetValue(s2, "b");
			int s2Setlen = msg.EncodedLength;
			
			// set the variant string again
			msg.SetValue(s2, "bb");
			Assert.IsTrue(msg.EncodedLength > s2Setlen);
			
			// set the variant int again
			msg.SetInt(i2, 200);
			Assert.IsTrue(msg.EncodedLength == s1Setlen);
			
			// switch to void case
			msg.SetInt(v1, e2);
			Assert.IsTrue(msg.EncodedLength < s1Setlen);
		}
	} // end class Test_JSMessageImpl

}
