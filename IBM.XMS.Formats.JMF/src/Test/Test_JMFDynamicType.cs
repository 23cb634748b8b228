/*
 * Smoke-tests a dynamic type from the registry: it starts with no expected schema or type, and an
 * assigned ExpectedType is read back.
 */
using System;
using NUnit.Framework;
namespace IBM.XMS.Formats.JMF.Test
{
	
	[TestFixture()]
	public class Test_JMFDynamicType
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
				return "Test_JMFDynamicType";
			}
			
		}
		
		//--------------------------------------------------------------------------
		// Main Program
		//--------------------------------------------------------------------------
		
		/// <summary> Basic smoke test for the IBM.XMS.Formats.JMF.JMFDynamicType interface</summary>
		[Test()]
		public void  Run()
		{
			JMFDynamicType d1 = registry_.CreateJMFDynamicType();
			Assert.IsNull(d1.ExpectedSchema, "d1.ExpectedSchema() != null");
			Assert.IsNull(d1.ExpectedType, "d1.ExpectedType != null");
			JMFType p1 = registry_.CreateJMFPrimitiveType();
			// The getter must return the same primitive type that was assigned.
			d1.ExpectedType = p1;
			Assert.AreEqual(d1.ExpectedType, p1, "d1.ExpectedType != p1");
		}
	}
}
