/*
 * Exercises the shared registry in several ways. It covers the factory methods for type objects
 * and the registration and lookup of encapsulation managers by int key. It covers schemas looked
 * up by long id or by the association object of their type, along with bulk registration, listing,
 * and the mapping from .NET types to integer type codes. Small nested classes implement the
 * manager, schema and type interfaces with fixed behaviour, so the tests control ids and equality.
 * Tests that register anything first cast the registry to JSRegistry and clear it, so they do not
 * depend on what earlier tests left behind.
 */
using System;
using System.Collections;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
	/// <summary>
	/// Summary description for Test_JMFRegistry.
	/// </summary>
	[TestFixture]
	public class Test_JMFRegistry
	{
		private JMFRegistry registry_ = null;
		/// <summary>
		/// Expected GetTypeCode result for each .NET type, given as raw integers that are cast to
		/// TypeCodeType. Order is free; Hashtable and this test class expect -1.
		/// </summary>
		private TypeInfo[] allTypes = 
		{
            new TypeInfo(typeof(System.Boolean), 1),
			new TypeInfo(typeof(System.Byte),    2),
			new TypeInfo(typeof(System.Int16),   3),
			new TypeInfo(typeof(System.Char),    4),
			new TypeInfo(typeof(System.Int32),   5),
			new TypeInfo(typeof(System.Int64),   6),
			new TypeInfo(typeof(System.Single),  7),
			new TypeInfo(typeof(System.Double),  8),
			new TypeInfo(typeof(System.String),  9),
			new TypeInfo(typeof(BigDecimalHolder), 10),
			new TypeInfo(typeof(BigInteger),     14),
			new TypeInfo(typeof(System.DateTime),      11),
			new TypeInfo(typeof(System.Byte[]),  12),
			new TypeInfo(typeof(System.Object),  13),
			new TypeInfo(typeof(IList),          16),
			new TypeInfo(typeof(JMFAddress),     15),
			new TypeInfo(typeof(Hashtable),	     -1),
			new TypeInfo(typeof(Test_JMFRegistry), -1)
		};

		/// <summary>
		/// Declared after allTypes, which C# permits. The constructor casts the int without
		/// checking it, which is how -1 can be expressed as a TypeCodeType.
		/// </summary>
		private class TypeInfo
		{
			public System.Type javaClass;
			public TypeCodeType typeCode;

			public TypeInfo(System.Type javaClass, int typeCode)
			{
				this.javaClass = javaClass;
				this.typeCode = (TypeCodeType) typeCode;
			}
		};

		public Test_JMFRegistry()
		{
		}

		/// <summary>
		/// Manager whose encapsulation methods return null; only its id is used, to confirm that
		/// Retrieve hands back the very object registered under each key.
		/// </summary>
		private class EncapsulationManager : JMFEncapsulationManager
		{
			internal string id;

			public EncapsulationManager(string id)
			{
				this.id = id;
			}

			// From interface JMFEncapsulationManager
			public JMFEncapsulation GetEncapsulation(JMFPart part, JMFMessage message)
			{
				return null;
			}

			// From interface JMFEncapsulationManager
			public JMFEncapsulation Deencapsulate(
				byte[] frame, int offset, int length, JMFMessage message)
			{
				return null;
			}
		}

		/// <summary>
		/// Schema with a chosen id and type and fixed results for everything else. Equals compares
		/// only the wrapped JMFType and ignores the id; TestRegisterSchema relies on this to expect
		/// re-registration under an existing id to be accepted when equal and rejected when not.
		/// </summary>
		private class Schema : JMFSchema, HashedArray.Element
		{
			private long id;
			private object longId;
			private JMFType type;

			public Schema(long id, JMFType type)
			{
				this.id = id;
				this.type = type;
				// Boxes id once, so LongID returns the same object on every call.
				longId = id;
			}
			// From object
			public override bool Equals(object obj)
			{
				return (obj is Schema) && 
					((Schema)obj).type.Equals(type);
			}
			// From object
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			//
			// From JMFSchema
			//
			public int GetAccessor(string name)
			{
				return 0;
			}
			public int AccessorCount
			{
				get { return 0; }
			}
			public int GetCaseIndex(int accessor, string name)
			{
				return 0;
			}
			public long ID
			{
				get { return id; }
			}
			public object LongID
			{
				get { return longId; }
			}
			public JMFType JMFType
			{
				get { return type; }
			}
			public string Name
			{
				get { return null; }
			}
			public bool IsDMF
			{
				get { return false; }
			}
			public string GetPathName(int accessor)
			{
				return null;
			}
			public string GetPathName(JMFType type)
			{
				return null;
			}
			public byte[] ToByteArray()
			{
				return null;
			}
			/// <summary>
			/// Index, required by HashedArray.Element, returns the same value as ID.
			/// </summary>
			public long Index
			{
				get { return id; }
			}
			public JMFFieldDef GetFieldDef(int accessor)
			{
				return null;
			}
		}

		/// <summary>
		/// Type whose equality rests on its integer id alone, so two instances built with the same
		/// id are equal whatever their associations.
		/// </summary>
		internal class JMFTypeImpl : JMFType
		{
			private int id;
			private object assoc;

			internal JMFTypeImpl(int id, object assoc)
			{
				this.id = id;
				// Goes through the property setter, which stores the value in assoc.
				this.Association = assoc;
			}

			// From object
			public override bool Equals(object obj)
			{
				return (obj is JMFTypeImpl) &&
					(((JMFTypeImpl)obj).id == id);
			}
			// From object
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			// From JMFType
			public void SetPriority(int NewPriority)
			{
			}
			// From JMFType
			public object Association
			{
				get { return assoc; }
				set { assoc = value; }
			}
			// From JMFType
			public int SiblingPosition
			{
				get { return 0; }
			}
			// From JMFType
			public string FeatureName
			{
				get { return null; }
				set {}
			}
			// From JMFType
			public bool Referenceable
			{
				get { return false; }
				set {}
			}
			// From JMFType
			public JMFType Parent
			{
				get { return null; }
			}
			// From JMFType
			public bool IsDMF
			{
				get { return false; }
				set {}
			}
			// From JMFType
			public void UpdateAssociations(JMFType type)
			{
				// Copies the other type's association. TestSchemaAssociation expects an earlier
				// registered type to end up with the association of a later equal one, which this
				// method or the setter can bring about.
				assoc = type.Association;
			}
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
			get { return "Test_JMFRegistry"; }
		}

		[Test]
		public void TestEncodingVersion()
		{
			Assert.AreEqual(JMFRegistryFactory.JMFEncodingVersion, 1);
		}

		[Test]
		public void TestRegistryTypes()
		{
			// Only checks that each factory method returns without throwing; the results are
			// discarded.
			registry_.CreateJMFDynamicType();
			registry_.CreateJMFEnumType();
			registry_.CreateJMFPrimitiveType();
			registry_.CreateJMFRepeatedType();
			registry_.CreateJMFTupleType();
			registry_.CreateJMFVariantType();
		}

		[Test]
		public void TestRegisterEncaps()
		{
			JMFEncapsulationManager encaps1 = new EncapsulationManager("manager1");
			JMFEncapsulationManager encaps2 = new EncapsulationManager("manager2");

			((JSRegistry) registry_).Clear();
			// The literals are already int, so these casts change nothing; they mirror the casts
			// that pick the Retrieve(int) overload below.
			registry_.Register(encaps1, (int) 1001);
			registry_.Register(encaps2, (int) 2002);

			JMFEncapsulationManager r1 = registry_.Retrieve((int) 1001);
			JMFEncapsulationManager r2 = registry_.Retrieve((int) 2002);
			Assert.IsTrue(r1 is EncapsulationManager);
			Assert.IsTrue(r2 is EncapsulationManager);
			Assert.AreEqual(r1, encaps1);
			Assert.AreEqual(r2, encaps2);
			Assert.IsTrue(r1 != r2);
			Assert.IsTrue(((EncapsulationManager)r1).id.Equals(((EncapsulationManager)encaps1).id));
			Assert.IsTrue(((EncapsulationManager)r2).id.Equals(((EncapsulationManager)encaps2).id));

			// 3003 was never registered, so the lookup must return null rather than throw.
			JMFEncapsulationManager r3 = registry_.Retrieve((int) 3003);
			Assert.IsTrue(r3 == null);
		}

		// Register a schema and retrieve it.
		[Test]
		public void TestRegisterSchema()
		{
			JMFType t1 = new JMFTypeImpl(1, null);
			JMFType t2 = new JMFTypeImpl(2, null);
			JMFSchema s1 = new Schema(1234, t1);
			JMFSchema s2 = new Schema(5678, t2);

			((JSRegistry) registry_).Clear();
			registry_.Register(s1);
			registry_.Register(s2);

			// The long cast selects the schema lookup. With a plain int literal the call would
			// bind to Retrieve(int), which returns an encapsulation manager and could not be
			// assigned to a JMFSchema.
			JMFSchema r1 = registry_.Retrieve((long) 1234);
			JMFSchema r2 = registry_.Retrieve((long) 5678);
			Assert.IsTrue(r1 is Schema);
			Assert.IsTrue(r2 is Schema);
			// Using == on interface-typed variables compares references, so the registry must
			// return the registered objects themselves.
			Assert.IsTrue(r1 == s1);
			Assert.IsTrue(r2 == s2);
			Assert.IsTrue(r1 != r2);
			Assert.IsTrue(r1.ID == s1.ID);
			Assert.IsTrue(r2.ID == s2.ID);

			JMFSchema s3 = new Schema(1234, t1);
			// s3 reuses id 1234 with t1, so it is Equal to s1 and the registration must succeed;
			// either object may be returned afterwards.
			registry_.Register(s3);

			JMFSchema r2_ = registry_.Retrieve((long) 1234);
			Assert.IsTrue(r2_ is Schema, 
				"r2 is NOT Schema!");
			Assert.IsTrue(r2_ == s1 || r2_ == s3, 
				"(r3 != s1) || (r3 != s3)");
			Assert.IsTrue(r2_.ID == s3.ID, 
				"r3.ID != s3.ID");

			// Same id 1234 but type t2, so Equals is false and the registry must throw
			// JMFSchemaIdException.
			JMFSchema s4 = new Schema(1234, t2);
			try
			{
				registry_.Register(s4);
				Assert.Fail("Registered duplicate schema ids.");
			}
			catch (JMFSchemaIdException e)
			{
				// Caught.
			}

			JMFSchema r4 = registry_.Retrieve((long) 9999);
			Assert.IsTrue(r4 == null, 
				"r4 != null");
		}

		// Test the method RegisterAll.
		//
		// We create a schema whose typedef is the tuple
		// { foo: dynamic primitive,
		//   bar: (dynamic primitive)*,
		//   bletch: variant of dynamic primitive }
		//
		// and register it.  This should also register the
		// expected schemas of its three dynamic types.
		//
		[Test]
		public void TestRegisterAll()
		{
			// The type's tuple fields bind one primitive type each.
			JMFDynamicType dt1 = registry_.CreateJMFDynamicType();
			JMFDynamicType dt2 = registry_.CreateJMFDynamicType();
			JMFDynamicType dt3 = registry_.CreateJMFDynamicType();
			dt1.ExpectedType = registry_.CreateJMFPrimitiveType();
			dt2.ExpectedType = registry_.CreateJMFPrimitiveType();
			dt3.ExpectedType = registry_.CreateJMFPrimitiveType();

			// The root type is a tuple, which in turn contains
			// repeated and variant subtypes to produce a
			// dynamic structure.
			JMFTupleType tt = registry_.CreateJMFTupleType();
			JMFRepeatedType rt = registry_.CreateJMFRepeatedType();
			JMFVariantType vt = registry_.CreateJMFVariantType();
			// dt2 and dt3 sit one level deeper, inside the repeated and variant types, so
			// RegisterAll has to reach dynamic types nested there as well as the direct field dt1.
			rt.ItemType = dt2;
			vt.AddCase(dt3);
			tt.AddField(dt1);
			tt.AddField(rt);
			tt.AddField(vt);

			// Create a schema for the tuple.
			JMFSchema s = registry_.CreateJMFSchema(tt);

			// Retrieve the expected schema inside each dynamic
			// type.
			JMFSchema es1 = dt1.ExpectedSchema;
			JMFSchema es2 = dt2.ExpectedSchema;
			JMFSchema es3 = dt3.ExpectedSchema;

			// Sanity check: none of these should be null.
			Assert.IsTrue(s != null && es1 != null && es2 != null && es3 != null);

			// Empty the registry and Register the schema (which
			// should also register its three expected schemas).
			((JSRegistry) registry_).Clear();
			registry_.RegisterAll(s);

			// Each schema should be found again by its id.
			JMFSchema s_ = registry_.Retrieve(s.ID);

			JMFSchema r1 = registry_.Retrieve(es1.ID);
			JMFSchema r2 = registry_.Retrieve(es2.ID);
			JMFSchema r3 = registry_.Retrieve(es3.ID);

			// Sanity check: none of these should be null either.
			Assert.IsTrue(s_ != null && r1 != null && r2 != null && r3 != null);
		}

		// Test retrieving schemas by association and back.
		[Test]
		public void TestSchemaAssociation()
		{
			object a1 = new Object();
			object a2 = new Object();

			JMFType t1 = new JMFTypeImpl(1, a1);
			JMFType t2 = new JMFTypeImpl(2, a2);
			JMFSchema s1 = new Schema(1111, t1);
			JMFSchema s2 = new Schema(2222, t2);

			((JSRegistry) registry_).Clear();
			registry_.Register(s1);
			registry_.Register(s2);

			JMFSchema r1 = registry_.Retrieve(a1);
			JMFSchema r2 = registry_.Retrieve(a2);
			Assert.IsTrue(r1 is Schema);
			Assert.IsTrue(r2 is Schema);
			Assert.IsTrue(r1 == s1);
			Assert.IsTrue(r2 == s2);
			Assert.IsTrue(r1.ID == s1.ID);
			Assert.IsTrue(r2.ID == s2.ID);
			// Retrieve(object) finds a schema through its type's Association; these checks compare
			// by reference.
			Assert.IsTrue(r1.JMFType.Association == a1);
			Assert.IsTrue(r2.JMFType.Association == a2);

			JMFType t3 = new JMFTypeImpl(3, null);
			JMFSchema s3 = new Schema(3333, t3);
			registry_.Register(s3);

			object a3 = new Object();
			// t4 has id 3 like t3, so s4 is Equal to s3 and re-registering 3333 is accepted. The
			// assertions below expect s3 and t3 to stay registered while t3 takes on a3 from t4.
			JMFType t4 = new JMFTypeImpl(3, a3);
			JMFSchema s4 = new Schema(3333, t4);
			registry_.Register(s4);

			JMFSchema r3 = registry_.Retrieve((long) 3333);
			Assert.IsTrue(r3 is Schema);
			Assert.IsTrue(r3 == s3);
			Assert.IsTrue(r3.ID == s3.ID);
			Assert.IsTrue(r3.JMFType == t3);
			Assert.IsTrue(r3.JMFType.Association == a3);

			// A fresh Object matches no association, so null is expected.
			JMFSchema r4 = registry_.Retrieve(new Object());
			Assert.IsTrue(r4 == null);
		}

		// Test retrieving all schemas.
		[Test]
		public void TestRetrieveAll()
		{
			((JSRegistry) registry_).Clear();

			HashSet schemaSet = new HashSet();
			// All three schemas share this one type, so they compare Equal to one another while
			// carrying ids 1000, 2000 and 3000.
			JMFType t = new JMFTypeImpl(10, null);
			for (int i = 0; i < 3; i++)
			{
				JMFSchema s = new Schema((i + 1) * 1000, t);
				registry_.Register(s);
				schemaSet.Add(s);
			}
			JMFSchema[] schemaArray = registry_.RetrieveAll();
			Assert.IsTrue(schemaArray.Length == schemaSet.Count);
			for (int i = 0; i < schemaArray.Length; i++)
			{
				Assert.IsTrue(schemaSet.Contains(schemaArray[i]), 
					"Failed: " + schemaArray[i].ID);
				// Removing each match means a schema listed twice would fail the Contains check on
				// its second appearance.
				schemaSet.Remove(schemaArray[i]);
			}
		}

		[Test]
		public void TestTypecodes()
		{
			for (int i = 0; i < allTypes.Length; i++)
			{
				// GetTypeCode returns an int, which is compared with the expected enum value cast
				// back to int; the message names the .NET type that failed.
				int r = registry_.GetTypeCode(allTypes[i].javaClass);
				Assert.IsTrue(r == (int) allTypes[i].typeCode, 
					"" + allTypes[i].javaClass);
			}
		}
	}
}
