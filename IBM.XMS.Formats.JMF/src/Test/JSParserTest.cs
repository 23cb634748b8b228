/*
 * NUnit tests for JSParser that parse schema text, build a schema from the parsed type through the
 * registry and check the result. One test walks the parsed tree with DumpAllAccessorsToHashMap,
 * collecting accessors by feature name and case indices under "is " plus the case name. It uses
 * this to check that a variant case whose name extends another name still gets its own accessor.
 * The other tests check that two dynamic fields can refer to the same named type and that a random
 * schema survives a round trip through its text form.
 */
using System;
using System.Collections;
using System.IO;

// NUnit Testing imports
using NUnit.Framework;

// JMF imports
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Util.Test;

namespace IBM.XMS.Formats.JMF.Test
{
    [TestFixture]
    public sealed class JSParserTest
    {
        private Random rand;

        /*
         * SetUp and TearDown
         */
        [SetUp]
        public void SetUp()
        {
            rand = new Random();
        }

        [Test]
        public void ParseSchemaWithVariantListWhichContainsElementWithNameThatContainsNameOfList()
        {
            string helloWorld1 = RandomObjectGenerator.RandomString(rand); 
            string helloWorld2 = RandomObjectGenerator.RandomString(rand); 
            string withString = helloWorld1 + helloWorld2;

            // The source nests a variant named helloWorld1 inside tuple test, and its second case
            // withString is itself a variant; withString begins with helloWorld1, which is the
            // naming overlap this test exercises.
            string source = "test: [ \n    " + helloWorld1 + " : {\nempty: [] | \n" + withString
                + ": \n { \nunknown : [] | \nBytesMessage: [ bytes: hexBinary             ] \n        } \n    } \n] \n";

            TextReader textReader = new StringReader(source);
            
            // parse and check the src schema
            JMFType parsed = JSParser.Parse(textReader);
            JMFSchema schema = JMFRegistryFactory.Instance.CreateJMFSchema(parsed);

            Hashtable result = new Hashtable();
            DumpAllAccessorsToHashMap(result, schema, parsed);
            Assert.IsTrue(result.ContainsKey(withString), "The flattened schema does not contain " + withString
                + ". The table has " + result.Count + " elements. The schema is: " + parsed);
            // A value of -1 would mean the name resolved to no accessor.
            Assert.IsTrue((int)result[withString] > - 1, "The accessor for the element is " + result[withString]);
            string fname = parsed.FeatureName;
            Assert.IsNotNull(fname, "Feature name is null.");
            Assert.IsTrue(fname.Length > 0, "Feature name is empty string.");
        }


        [Test]
        public void ParseSchemaThatReferencesOneTypeTwice()
        {
            JMFTupleType parsed = (JMFTupleType)JSParser.Parse(new StringReader("a: [ x: <b>, y: <b> ], b: [ i: int ]"));

            // Each field's expected type is the tuple named b, even though b is declared after a
            // and referenced twice.
            Assert.AreEqual("b", ((JMFDynamicType)parsed.GetField(0)).ExpectedType.FeatureName);
            Assert.AreEqual("b", ((JMFDynamicType)parsed.GetField(1)).ExpectedType.FeatureName);
        }

        [Test]
        public void ParseSchema()
        {
            // The schema is random and SetUp makes a new Random for each test, so a failure here
            // may depend on the values drawn in that run.
            JMFSchema schema = RandomSchemaGenerator.RandomSchema(RandomObjectGenerator.RandomBoolean(rand), rand);

            // RandomSchema returns and unbounded schema so the JMFType can only be obtained
            // from a NaturalSchema since it gets the schema written into the JMFType object
            JMFType srcType = schema.JMFType;

            // NaturalSchema need to convert the src to string and then parse
            // it into a new schema and check to see if they are equal
            string strSrc = srcType.ToString();
            TextReader textReader = new StringReader(strSrc);
 
            // parse and check the src schema
            JMFType parsed = JSParser.Parse(textReader);
            JMFSchema parsedSchema = JMFRegistryFactory.Instance.CreateJMFSchema(parsed);
            // Equality of the original and the reparsed schema shows that the ToString output
            // parses back to the same schema.
            Assert.AreEqual(schema, parsedSchema);
        }

        /// <summary>
        /// Recursively walks tuples, variants and repeated types. For a variant, it records the
        /// variant's own accessor, then each case's index under "is " plus the case name, then
        /// descends into the cases; every other non-container type records its own accessor.
        /// Hashtable.Add throws on a repeated key, so two nodes with the same feature name make the
        /// walk fail.
        /// </summary>
        private void DumpAllAccessorsToHashMap(Hashtable table, JMFSchema schema, JMFType type)
        {
            if (type is JMFTupleType) {
                JMFTupleType tuple = (JMFTupleType)type;
                for (int i = 0; i < tuple.FieldCount; i++) {
                    DumpAllAccessorsToHashMap(table, schema, tuple.GetField(i));
                }
            }
            else if (type is JMFVariantType) {
                JMFVariantType variant = (JMFVariantType)type;
                DumpAccessorToHashMap(table, schema, variant);
                for (int i = 0; i < variant.CaseCount; i++) {
                    DumpAccessorToHashMap(table, schema, variant, variant.GetCase(i));
                }
                for (int i = 0; i < variant.CaseCount; i++) {
                    DumpAllAccessorsToHashMap(table, schema, variant.GetCase(i));
                }
            }
            else if (type is JMFRepeatedType) {
                JMFRepeatedType repeated = (JMFRepeatedType)type;
                DumpAllAccessorsToHashMap(table, schema, repeated.ItemType);
            }
            else  {
                DumpAccessorToHashMap(table, schema, type);
            }
        }
        /// <summary>
        /// Unnamed types are skipped; a named one is looked up by its path name, and the accessor
        /// is stored under its feature name.
        /// </summary>
        private static void DumpAccessorToHashMap(Hashtable table, JMFSchema schema, JMFType field)
        {
            string featureName = field.FeatureName;
            if (featureName != null && featureName.Length > 0) {
                string pathName = schema.GetPathName(field);
                int accessor = schema.GetAccessor(pathName);
                table.Add(featureName, accessor);
            }
        }
        /// <summary>
        /// Stores the case index of a variant case under "is " plus the case's name; a repeated
        /// case is unwrapped first so the name comes from its innermost item type.
        /// </summary>
        private void  DumpAccessorToHashMap(Hashtable table, JMFSchema schema, JMFType baseType, JMFType field)
        {
			while(field is JMFRepeatedType)
			{
				field = ((JMFRepeatedType)field).ItemType;
			}

            string featureName = field.FeatureName;
            if (featureName != null && featureName.Length > 0) {
                string baseTypeName = schema.GetPathName(baseType);
                schema.GetPathName(field);
                int accessor = schema.GetCaseIndex(schema.GetAccessor(baseTypeName), featureName);
                table.Add("is " + featureName, accessor);
            }
        }
    }
}
