using System;
using IBM.XMS.Formats.JMF;

using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{

    /// <summary> Junit test of the <code>JMFSchema</code> interface.
    /// 
    /// </summary>

    [TestFixture]
    public class Test_JMFSchema
    {
        /// <summary>
        /// Set once per fixture from the shared registry instance, so every test in this class
        /// works against the same registry.
        /// </summary>
        private JMFRegistry registry_;

        /// <summary> Constructor
        /// 
        /// </summary>
        public Test_JMFSchema()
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
                return "Test_JMFSchema";
            }
        }

        /// <summary> One of the JUnit test cases.
        /// 
        /// </summary>
        [Test]
        public void TestSchema()
        {
            JMFPrimitiveType leaf0 = registry_.CreateJMFPrimitiveType();
            leaf0.TypeCode = TypeCodeType.INT;
            leaf0.FeatureName = "leaf0";

            JMFPrimitiveType leaf1 = registry_.CreateJMFPrimitiveType();
            leaf1.TypeCode = TypeCodeType.STRING;
            leaf1.FeatureName = "leaf1";

            JMFTupleType root = registry_.CreateJMFTupleType();
            root.FeatureName = "root";
            root.AddField(leaf0);
            root.AddField(leaf1);

            // Building the schema from the root tuple assigns accessors to the leaves in the order
            // they were added to the tuple.
            JMFSchema schema = registry_.CreateJMFSchema((JMFType) root);

            // verify that the schema was created correctly
            Assert.IsTrue(schema.Name.Equals(root.FeatureName));
            // Two leaves and no nested types give two accessors; the root tuple itself takes no
            // accessor.
            Assert.IsTrue(schema.AccessorCount == 2);
            // Positional names like "[0]" address fields by their index in the root tuple.
            int a0 = schema.GetAccessor("[0]");
            int ax = schema.GetAccessor("[1]");
            Assert.IsTrue(a0 == 0);
            Assert.IsTrue(ax == 1);
            // A field's feature name must resolve to the same accessor as its positional name.
            int f0 = schema.GetAccessor("leaf0");
            int f1 = schema.GetAccessor("leaf1");
            Assert.IsTrue(f0 == a0);
            Assert.IsTrue(f1 == ax);

            JMFFieldDef fd0 = schema.GetFieldDef(a0);
            JMFFieldDef fd1 = schema.GetFieldDef(ax);
            // The field definition for an accessor is the type object that was added to the tuple.
            Assert.IsTrue(fd0.Equals(leaf0));
            Assert.IsTrue(fd1.Equals(leaf1));

            string pn0 = schema.GetPathName(a0);
            string pn1 = schema.GetPathName(ax);
            Assert.IsTrue(pn0.Equals(leaf0.FeatureName));
            Assert.IsTrue(pn1.Equals(leaf1.FeatureName));

            // Path lookup by type object must agree with path lookup by accessor.
            string opn0 = schema.GetPathName((JMFType) leaf0);
            string opn1 = schema.GetPathName((JMFType) leaf1);
            Assert.IsTrue(opn0.Equals(pn0));
            Assert.IsTrue(opn1.Equals(pn1));

            long id = schema.ID;
            System.Object lid = schema.LongID;
            byte[] bytecode = schema.ToByteArray();

            // A zero ID would not tell schemas apart, so a built schema must have a nonzero ID.
            Assert.IsTrue(id != 0);
            // LongID is the same value as ID, returned boxed as an Int64.
            Assert.IsTrue(lid is System.Int64);
            Assert.IsTrue(((System.Int64) lid) == id);
            Assert.IsTrue(bytecode != null);
            Assert.IsTrue(bytecode.Length > 0);
        }


        /// <summary> Test schema IDs.</summary>
        [Test]
        public void TestSchemaID()
        {
            // Both schemas have the same shape and differ only in feature names.
            JMFSchema s1 = MakeSchema("root", "leaf0", "leaf1");
            JMFSchema s2 = MakeSchema("root", "end0", "end1");

            // test that the low level IDs are the same
            Assert.IsTrue(s1.ID == s2.ID);

            // and the high level IDs
            System.Object lid1 = s1.LongID;
            System.Object lid2 = s2.LongID;
            Assert.IsTrue(lid1 is System.Int64);
            Assert.IsTrue(lid2 is System.Int64);
            Assert.IsTrue(((System.Int64) lid1) == s2.ID);
            Assert.IsTrue(lid1.Equals(lid2));
        }


        /// <summary> Test creating a schema from its encoded form.</summary>
        [Test]
        public void TestSchema2()
        {
            JMFSchema s1 = MakeSchema("root", "leaf0", "leaf1");

            // create the encoded form
            byte[] b1 = s1.ToByteArray();

            // use the encoded form to create a new schema
            JMFSchema s2 = registry_.CreateJMFSchema(b1);

            // verify that the ids are the same
            Assert.IsTrue(s2.ID == s1.ID);
            Assert.IsTrue(((System.Int64) s2.LongID) == s1.ID);
            Assert.IsTrue(s2.LongID.Equals(s1.LongID));

            // some minimal checks on the actual data
            Assert.IsTrue(s2.AccessorCount == s1.AccessorCount);

            // offset the b1 array
            byte[] b2 = new byte[b1.Length + 100];
            int i;
            // Each byte gets its own index (wrapping past 255), so the surrounding bytes are not
            // zeros and a decoder that ignored the offset or length would read different data.
            for (i = 0; i < b2.Length; i++)
                b2[i] = (byte) i;
            // Copy the encoding to start at offset 25; the same offset and the original length are
            // passed to CreateJMFSchema below.
            Array.Copy(b1, 0, b2, 25, b1.Length);

            // create the schema usng the new arrary
            JMFSchema s3 = registry_.CreateJMFSchema(b2, 25, b1.Length);

            // verify that the ids are the same
            Assert.IsTrue(s3.ID == s1.ID);

            // some minimal checks on the actual data
            Assert.IsTrue(s3.AccessorCount == s1.AccessorCount);
        }


        /// <summary> Utility method to create a schema for testing.
        /// 
        /// </summary>
        /// <param name="root">the name to use for the root tuple
        /// </param>
        /// <param name="leaf0">the name to use for the first leaf
        /// </param>
        /// <param name="leaf1">the name to use for the second leaf
        /// </param>
        /// <returns> the new <code>JMFSchema</code>
        /// </returns>
        internal JMFSchema MakeSchema(string root, string leaf0, string leaf1)
        {
            JMFPrimitiveType l0 = registry_.CreateJMFPrimitiveType();
            l0.TypeCode = TypeCodeType.INT;
            l0.FeatureName = leaf0;

            JMFPrimitiveType l1 = registry_.CreateJMFPrimitiveType();
            l1.TypeCode = TypeCodeType.STRING;
            l1.FeatureName = leaf1;

            JMFTupleType r = registry_.CreateJMFTupleType();
            r.FeatureName = root;
            r.AddField(l0);
            r.AddField(l1);

            return registry_.CreateJMFSchema((JMFType) r);
        }
    }
}
