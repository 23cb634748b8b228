using System;
using IBM.XMS.Formats.JMF;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{

    /// <summary> Junit test of the <code>JMFTupleType</code> implementation.
    /// 
    /// </summary>

    [TestFixture]
    public class Test_JMFTupleType
    {

        private JMFRegistry registry_;

        /// <summary> Constructor</summary>
        public Test_JMFTupleType()
        {
            return ;
        }


        [TestFixtureSetUp]
        public void Setup()
        {
            // Set once per fixture; both tests here share one registry.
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
                return "Test_JMFTulpleType";
            }
        }

        /// <summary> One of the JUnit test cases.
        /// 
        /// </summary>
        [Test]
        public void Run()
        {
            JMFTupleType type = registry_.CreateJMFTupleType();

            // verify that the type is initally setup correctly
            Assert.IsTrue(type.FieldCount == 0);

            // add a field, then check that it is setup correctly
            JMFType f1 = registry_.CreateJMFPrimitiveType();
            // Fields are indexed in the order they are added, starting at 0.
            type.AddField(f1);
            Assert.IsTrue(type.FieldCount == 1);
            // GetField returns the same instance that was added, so identity is compared, not
            // equality.
            Assert.IsTrue((object) type.GetField(0) == (object) f1);

            // add another field, then check that it is setup correctly
            JMFType f2 = registry_.CreateJMFPrimitiveType();
            type.AddField(f2);
            Assert.IsTrue(type.FieldCount == 2);
            Assert.IsTrue((object) type.GetField(1) == (object) f2);

            // try adding a null field
            try
            {
                // A null field must be rejected with ArgumentNullException.
                type.AddField(null);
                Assert.Fail("Added null tuple field");
            }
            catch (System.ArgumentNullException)
            {
            }

            // try getting an invalid field
            try
            {
                // Index 100 is past the two fields added, and must raise an ArgumentException
                // rather than return null.
                type.GetField(100);
                Assert.Fail("Got invalid field");
            }
            catch (System.ArgumentException)
            {
            }
        }
    }
}
