/*
 * Exercises JMFEnumType's count and enumerator properties, and checks that a DMF schema can be
 * built for a tuple holding a 200-value enum followed by an int.
 */
using System;
using NUnit.Framework;
namespace IBM.XMS.Formats.JMF.Test
{
	
	
	/// <summary> 
	/// This is a simple smoke test of all the JMFEnumType methods.
	/// </summary>
	[TestFixture()]
	public class Test_JMFEnumType
	{
		private JMFRegistry registry_;
		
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
				return "Test_JMFEnumType";
			}
			
		}
		
		//--------------------------------------------------------------------------
		// Main Program
		//--------------------------------------------------------------------------
		
		/// <seealso cref="IBM.XMS.Formats.JMF.JMFEnumType">
		/// </seealso>
		[Test()]
		public void  Run()
		{
			JMFEnumType e1 = registry_.CreateJMFEnumType();
			Assert.AreEqual(e1.EnumeratorCount, 0, "e1.EnumeratorCount != 0");
			Assert.IsNull(e1.Enumerators, "e1.Enumerators != null");
			
			string[] nn = new string[]{"foo", "bar"};
			// The count is set before the names, and the names are then compared element by
			// element.
			e1.EnumeratorCount = nn.Length;
			e1.Enumerators = nn;
			
			int n = e1.EnumeratorCount;
			System.Object[] mm = e1.Enumerators;
			
			Assert.AreEqual(n, nn.Length, "i1 != nn.Length");
			Assert.AreEqual(n, mm.Length, "i1 != mm.Length");
			for (int i = 0; i < n; i++)
			{
				Assert.IsNotNull(nn[i], "nn[i] == null");
				Assert.AreEqual(mm[i], nn[i], "mm[i] != nn[i]");
			}
			
			// Clearing the names also resets the count to 0.
			e1.Enumerators = null;
			Assert.AreEqual(e1.EnumeratorCount, 0, "e1.EnumeratorCount != 0");
			Assert.IsNull(e1.Enumerators, "e1.Enumerators != null");
			
			// The count can be set on its own, with no names.
			e1.EnumeratorCount = 10;
			Assert.AreEqual(e1.EnumeratorCount, 10, "e1.EnumeratorCount != 10");
			
			// Assigning names replaces the earlier count of 10 with the array length, 2.
			e1.Enumerators = nn;
			Assert.AreEqual(e1.EnumeratorCount, nn.Length, "e1.EnumeratorCount != nn.Length");
			
			try
			{
				// A negative count must raise ArgumentException; reaching Assert.Fail means it was
				// accepted.
				e1.EnumeratorCount = -1;
				Assert.Fail("Fail: Set enum count to -1");
			}
			catch (System.ArgumentException)
			{
			}
		}
		
		/// <summary>
		/// A DMF count of 200 takes two bytes, so the DMF schema's serial form must have room for
		/// both and for the field after the enum.
		/// </summary>
		[Test()]
		public void  DMFSchemaOfAnEnumWith200Enumerators()
		{
			JMFEnumType e1 = registry_.CreateJMFEnumType();
			e1.EnumeratorCount = 200;
			JMFTupleType tuple = registry_.CreateJMFTupleType();
			tuple.AddField(e1);
			JMFPrimitiveType after = registry_.CreateJMFPrimitiveType();
			after.TypeCode = TypeCodeType.INT;
			tuple.AddField(after);
			// Only checks that building the DMF schema returns a value; an exception while it is
			// built would also fail the test.
			Assert.IsNotNull(registry_.CreateDMFSchema(tuple));
		}
	}
}
