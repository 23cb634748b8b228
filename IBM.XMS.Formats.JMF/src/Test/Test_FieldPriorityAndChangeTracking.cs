/*
 * Checks that field b, declared as int(0), gets a lower accessor than a. It also checks that a
 * schema survives a round trip through its byte form, and that after decoding, changing b and
 * changing a set different change flags.
 */
using System;
using NUnit.Framework;
using IBM.XMS.Formats.JMF.Tools;
using System.IO;
using IBM.XMS.Formats.JMF.Impl;

namespace IBM.XMS.Formats.JMF.Test
{
	
	public class Test_FieldPriorityAndChangeTracking
	{
		private JMFRegistry registry_;
		
		[Test()]
		public void  Run()
		{
			string test0 = "s: [ a: int, b: int(0)]";
			JMFSchema schema = registry_.CreateJMFSchema(IBM.XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(test0)));
			registry_.Register(schema);
			bool x = schema.GetAccessor("b") < schema.GetAccessor("a");
			Assert.IsTrue(x, "accessors " + schema.GetAccessor("b") + " " + schema.GetAccessor("a"));
			// Tests that schema sharing works
			byte[] bs = schema.ToByteArray();
			// Rebuilding the schema from its serial bytes must give the same ID and reproduce the
			// same bytes.
			JMFSchema s = registry_.CreateJMFSchema(bs);
			Assert.AreEqual(s.ID, schema.ID);
			Assert.IsTrue(ByteCompare(bs, s.ToByteArray()));
			// The def at index 0 must have a greater sibling position than the def at index 1,
			// matching b's lower accessor even though b is declared second.
			Assert.IsTrue(s.GetFieldDef(0).SiblingPosition > s.GetFieldDef(1).SiblingPosition);
			JMFMessage m1 = registry_.NewMessage(schema);
			m1.SetInt(schema.GetAccessor("a"), 3);
			m1.SetInt(schema.GetAccessor("b"), 4);
			int len1 = m1.EncodedLength;
			bs = new byte[len1];
			int n = m1.ToByteArray(bs, 0, len1);
			// The test expects ToByteArray to report exactly 4 bytes fewer than EncodedLength.
			Assert.AreEqual(len1 - n, 4);
			JMFMessage m2 = registry_.Decode(s, bs, 0, len1);
			Assert.IsTrue(m2.OriginalFrame == len1 && !m2.IsChanged && !m2.ATypicalChanges);
			// Changing b marks the message changed without setting ATypicalChanges and keeps the
			// original frame length; changing a afterwards sets ATypicalChanges.
			m2.SetInt(schema.GetAccessor("b"), 7);
			Assert.IsTrue(m2.OriginalFrame == len1 && m2.IsChanged && !m2.ATypicalChanges);
			m2.SetInt(schema.GetAccessor("a"), 7);
			Assert.IsTrue(m2.OriginalFrame == len1 && m2.IsChanged && m2.ATypicalChanges);
		}
		
		private bool ByteCompare(byte[] frame, byte[] bs)
		{
			if (frame.Length != bs.Length)
				return false;
			for (int i = 0; i < bs.Length; i++)
			{
				if (bs[i] != frame[i])
					return false;
			}
			return true;
		}
		
		[TestFixtureSetUp()]
		public void  Setup()
		{
			registry_ = JMFRegistryFactory.Instance;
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
				return "Test+FieldPriorityAndChangeTracking";
			}
			
		}
	}
}
