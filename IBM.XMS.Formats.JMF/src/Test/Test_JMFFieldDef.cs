/*
 * Checks that each type created here except the repeated type is a field def that starts with
 * accessor -1 and priority 2, and that SetPriority stores whatever value it is given, including
 * negative and large ones.
 */
using System;
using NUnit.Framework;
namespace IBM.XMS.Formats.JMF.Test
{
	
	[TestFixture()]
	public class Test_JMFFieldDef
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
				return "Test_JMFFieldDef";
			}
			
		}
		
		//--------------------------------------------------------------------------
		// Main Program
		//--------------------------------------------------------------------------
		
		[Test()]
		public void  Run()
		{
			JMFType type = registry_.CreateJMFDynamicType();
			CheckType("JMFDynamicType", type);
			
			type = registry_.CreateJMFEnumType();
			CheckType("JMFEnumType", type);
			
			type = registry_.CreateJMFPrimitiveType();
			CheckType("JMFPrimitiveType", type);
			
			type = registry_.CreateJMFVariantType();
			CheckType("JMFVariantType", type);
			
			type = registry_.CreateJMFRepeatedType();
			// The repeated type is the one kind created here that is not a field def, so it skips
			// CheckType.
			Assert.IsFalse(type is JMFFieldDef, "t1 (repeated type) is JMFFieldDef");
			
			type = registry_.CreateJMFTupleType();
			CheckType("JMFTupleType", type);
		}
		
		private void  CheckType(string name, JMFType type)
		{
			Assert.IsTrue(type is JMFFieldDef, "type with name (" + name + ") is NOT JMFFieldDef");
			JMFFieldDef fd = (JMFFieldDef) type;
			// An unassigned field def reports accessor -1.
			Assert.AreEqual(fd.Accessor, - 1, name + " fd.Accessor != 0");
			Assert.AreEqual(fd.Priority, 2, name + "fd.Priority != FieldPriority.Default");
			// 0, -1 and 1000 are set in turn, and each must read back unchanged, so the test
			// expects no range check on priority.
			CheckPriority(name, fd, 0);
			CheckPriority(name, fd, -1);
			CheckPriority(name, fd, 1000);
		}
		
		private void  CheckPriority(string name, JMFFieldDef fd, int priority)
		{
			fd.SetPriority(priority);
			Assert.AreEqual(fd.Priority, priority, name + " fd.Priority != " + System.Convert.ToString(priority));
		}
	}
}
