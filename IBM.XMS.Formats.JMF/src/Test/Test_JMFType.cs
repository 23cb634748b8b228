/*
 * Creates one instance of each of six type kinds from the shared registry and runs them all
 * through the same CheckType. That method checks the state every new type starts in, then sets and
 * reads back the feature name and association.
 */
using System;
using IBM.XMS.Formats.JMF;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
    /// <summary> Junit test of the <code>JMFType</code> interface.
    /// 
    /// </summary>

    [TestFixture]
    public class Test_JMFType
    {
        private JMFRegistry registry_;

        /// <summary> Constructor.
        /// 
        /// </summary>
        public Test_JMFType()
        {
            return ;
        }

        /// <summary>
        /// Runs once before any test in the fixture, so every CheckType call uses the same
        /// registry; TearDown drops it after the last test.
        /// </summary>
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
                return "Test_JMFType";
            }
        }

        /// <summary>
        /// Test basic type access methods.
        /// </summary>
        [Test]
        public void Run()
        {
            JMFType type;
            type = registry_.CreateJMFDynamicType();
            CheckType("JMFDynamicType", type);
            type = registry_.CreateJMFEnumType();
            CheckType("JMFEnumType", type);
            type = registry_.CreateJMFPrimitiveType();
            CheckType("JMFPrimitiveType", type);
            type = registry_.CreateJMFRepeatedType();
            CheckType("JMFRepeatedType", type);
            type = registry_.CreateJMFTupleType();
            CheckType("JMFTupleType", type);
            type = registry_.CreateJMFVariantType();
            CheckType("JMFVariantType", type);
        }

        /// <summary>
        /// The type-kind name is passed as each assertion's message, so a failure shows which
        /// created type broke the check.
        /// </summary>
        private void CheckType(string name, JMFType type)
        {
            // check initial state
            Assert.IsTrue(type.FeatureName == null, name);
            Assert.IsTrue(type.Parent == null, name);
            // A type not yet added under a parent reports -1 here, which matches the null Parent
            // checked just above.
            Assert.IsTrue(type.SiblingPosition == - 1, name);
            Assert.IsTrue(type.Association == null, name);
            Assert.IsTrue(!type.Referenceable, name);

            // feature name
            System.String fn = "FeatureName";
            type.FeatureName = fn;
            Assert.IsTrue(type.FeatureName.Equals(fn), name);
            // Setting null back checks that the property accepts null and returns to its initial
            // state.
            type.FeatureName = null;
            Assert.IsTrue(type.FeatureName == null, name);

            // test setting priorities (do nothing since there isn't a way to check)
            type.SetPriority(0);
            // Zero, negative and large priorities are only required not to throw.
            type.SetPriority(- 1);
            type.SetPriority(1000);

            // association
            System.Object a = new System.Object();
            type.Association = a;
            // The == operator on object compares references, so the getter must return the same
            // instance that was stored.
            Assert.IsTrue(type.Association == a, name);

        }
    }
}
