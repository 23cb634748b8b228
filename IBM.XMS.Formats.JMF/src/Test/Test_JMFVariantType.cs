using System;
using IBM.XMS.Formats.JMF;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
    /// <summary> Junit test of the <code>JMFVariantType</code> implementation.
    /// 
    /// </summary>
    [TestFixture]
    public class Test_JMFVariantType
    {

        private JMFRegistry registry_;

        /// <summary> Constructor.
        /// 
        /// </summary>
        public Test_JMFVariantType()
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
                return "Test_JMFDynamicType";
            }
        }

        /// <summary> One of the JUnit test cases.
        ///
        ///  1) Test variant type case construction and accessing. 
        /// </summary>
        [Test]
        public void TestVariantType()
        {
            JMFVariantType variant = registry_.CreateJMFVariantType();

            // Verify initial state
            Assert.IsTrue(variant.CaseCount == 0);
            Assert.IsTrue(variant.IsOptionalData() == false);
            Assert.IsTrue(variant.Boxed == null);
            Assert.IsTrue(variant.BoxAccessor ==  - 1);

            // Add a valid variant case and test accessing it.
            JMFType t1 = registry_.CreateJMFPrimitiveType();
            // Cases are indexed in the order they are added, starting at 0.
            variant.AddCase(t1);
            Assert.IsTrue(variant.CaseCount == 1);
            Assert.IsTrue((object) variant.GetCase(0) == (object) t1);

            // Try adding an invalid variant case.
            try
            {
                // A null case must be rejected with ArgumentNullException.
                variant.AddCase(null);
                Assert.Fail("Added null variant case");
            }
            catch (System.ArgumentNullException)
            {
            }

            // Try accessing variant case with invalid index.
            try
            {
                // Index 100 is past the single case, and must raise an ArgumentException.
                variant.GetCase(100);
                Assert.Fail("Got invalid case");
            }
            catch (System.ArgumentException)
            {
            }
        }

        /// <summary> One of the JUnit test cases.
        ///
        ///  2) Test that variant boxing works. 
        /// </summary>
        [Test]
        public void TestVariantBox()
        {
            JMFType t1 = registry_.CreateJMFPrimitiveType();
            JMFVariantType variant = registry_.CreateJMFVariantType();
            JMFRepeatedType rt0 = registry_.CreateJMFRepeatedType();

            // create an arbitrary type config
            variant.AddCase(t1);
            // The variant is used as the item type of a repeated type, which is what causes it to
            // be boxed.
            rt0.ItemType = variant;

            // create the schema and check that the variant type
            // ended up boxed
            JMFSchema s = registry_.CreateJMFSchema((JMFType) rt0);
            Assert.IsTrue(variant.Boxed != null);
            // A boxed variant gets its own accessor, so it is no longer -1.
            Assert.IsTrue(variant.BoxAccessor !=  - 1);
        }

        /// <summary> One of the JUnit test cases.
        ///
        ///  3) Test detecting optional pattern with variant type. 
        /// </summary>
        [Test]
        public void TestOptionalPattern()
        {
            JMFVariantType variant = registry_.CreateJMFVariantType();
            JMFType t1 = registry_.CreateJMFTupleType();
            JMFType t2 = registry_.CreateJMFPrimitiveType();

            // create an optional pattern, then verify
            variant.AddCase(t1);
            variant.AddCase(t2);
            Assert.IsTrue(variant.IsOptionalData());

            // create variant without optional pattern, then verify
            variant.AddCase(t2);
            Assert.IsTrue(!variant.IsOptionalData());

            // create another variant, then add the cases again in
            // switched order and verify
            JMFVariantType second = registry_.CreateJMFVariantType();
            variant.AddCase(t2);
            variant.AddCase(t1);
            Assert.IsTrue(!variant.IsOptionalData());
        }
    }
}
