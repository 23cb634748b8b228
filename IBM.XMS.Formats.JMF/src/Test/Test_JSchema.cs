/*
 * Builds a JSchema over a single int primitive named "test". It then checks that a value stored
 * with SetInterpreterCache is returned by GetInterpreterCache for each encoding version from 1
 * through JMFRegistryFactory.JMFEncodingVersion.
 */
using System;
using IBM.XMS.Formats.JMF.Impl;
using NUnit.Framework;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.JMF.Test
	{
	
	/// <summary> JUnit tests for the JSchema class.
	/// 
	/// </summary>
    [TestFixture]
    public class Test_JSchema
    {

		/// <summary> Constructor.
		/// 
		/// </summary>
        public Test_JSchema()
		{
		}

		[Test]
        public void Run()
        {
            JSPrimitive prim = new JSPrimitive();
            prim.TypeCode = TypeCodeType.INT;
            prim.FeatureName = "test";

            JSchema schema = new JSchema((JSType) prim, false);
            int i = 0;
            // The loop starts at 1 and includes the upper bound; with a version of 2, slots 1 and
            // 2 are both checked.
            for (i = 1; i <= JMFRegistryFactory.JMFEncodingVersion; i++)
            {
                System.Object v1 = new System.Object();
                schema.SetInterpreterCache(i, v1);
                System.Object v2 = schema.GetInterpreterCache(i);
                // The version number in the message shows which cache slot failed.
                Assert.AreEqual(v2, v1, "Version " + i);
            }
        }
		
		public void  Setup()
		{
		}
		public void  TearDown()
		{
		}

        public string Name
        {
	        get {
		        return "Test_JSchema";
	        }
        }

	} // end class Test_JSchema

}
