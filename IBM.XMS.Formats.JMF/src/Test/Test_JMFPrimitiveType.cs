/*
 * Checks two ways of setting up a primitive type made by the registry: setting its type code
 * directly, or setting an XML Schema type name from which the type code is derived. Each test
 * walks a static table of valid cases and asserts the properties that follow from each setting. It
 * then walks a table of invalid inputs, each of which must make the setter throw
 * ArgumentException. The registry is fetched once in the fixture setup and shared by both tests,
 * and each test reuses one primitive type object, overwriting its setting on every iteration.
 */
using System;
using System.Xml;
using IBM.XMS.Util;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
	/// <summary>
	/// Summary description for Test_JMFPrimitiveType.
	/// </summary>
	[TestFixture]
	public class Test_JMFPrimitiveType
	{
		/// <summary>
		/// Filled once per fixture by Setup and released by TearDown; both tests read it, so they
		/// depend on the fixture setup having run.
		/// </summary>
		private JMFRegistry registry_ = null;

		public Test_JMFPrimitiveType()
		{
		}

		/// <summary>
		/// One row of the expected mapping from a type code to the .NET type and size that its
		/// primitive type must report.
		/// </summary>
		private class PrimitiveInfo1
		{
			public TypeCodeType typeCode;
			public System.Type javaClass;
			/// <summary>
			/// Expected JavaClassSize: -1 for every row except BYTE8 and BYTE12, whose expected
			/// sizes of 8 and 12 match the lengths of their byte arrays.
			/// </summary>
			public int javaSize;
			public object javaInstance;

			public PrimitiveInfo1(TypeCodeType typeCode, System.Type javaClass, int javaSize, object javaInstance)
			{
				this.typeCode = typeCode;
				this.javaClass = javaClass;
				this.javaSize = javaSize;
				this.javaInstance = javaInstance;
			}
		};

		/// <summary>
		/// Valid type codes in no required order; TestTypeCodes sets each in turn and checks
		/// JavaClass and JavaClassSize against the row. ANYSIMPLETYPE and OBJECT both expect
		/// System.Object, and BINARY, BYTE8 and BYTE12 all expect byte[], differing only in size.
		/// </summary>
		private static PrimitiveInfo1[] allPrimitives = {
			new PrimitiveInfo1(TypeCodeType.ANYSIMPLETYPE, 
				typeof(System.Object), 
				-1, 
				new System.Object()),
			new PrimitiveInfo1(TypeCodeType.BIGINTEGER, 
				typeof(BigInteger), 
				-1, 
				new BigInteger((BigInteger) 1)),
			new PrimitiveInfo1(TypeCodeType.BINARY, 
				typeof(System.Byte[]), 
				-1, 
				new byte[1]),
			new PrimitiveInfo1(TypeCodeType.BOOLEAN, 
				typeof(System.Boolean), 
				-1, 
				new System.Boolean()),
			new PrimitiveInfo1(TypeCodeType.BYTE, 
				typeof(System.Byte), 
				-1, 
				(Byte) 1),
			new PrimitiveInfo1(TypeCodeType.BYTE8, 
				typeof(System.Byte[]), 
				8, 
				new byte[8]),
			new PrimitiveInfo1(TypeCodeType.BYTE12, 
				typeof(System.Byte[]), 
				12, 
				new byte[12]),
			new PrimitiveInfo1(TypeCodeType.CHAR, 
				typeof(System.Char), 
				-1, 
				'a'),
			new PrimitiveInfo1(TypeCodeType.DATETIME, 
				typeof(System.DateTime), 
				-1, 
				new System.DateTime()),
			new PrimitiveInfo1(TypeCodeType.DECIMAL, 
				typeof(BigDecimalHolder), 
				-1, 
				new BigDecimalHolder(new Decimal(1))),
			new PrimitiveInfo1(TypeCodeType.DOUBLE, 
				typeof(System.Double), 
				-1, 
				1d),
			new PrimitiveInfo1(TypeCodeType.FLOAT, 
				typeof(System.Single), 
				-1, 
				1f),
			new PrimitiveInfo1(TypeCodeType.INT, 
				typeof(System.Int32), 
				-1, 
				1),
			new PrimitiveInfo1(TypeCodeType.IDREF, 
				typeof(JMFAddress), 
				-1, 
				new JMFAddress(new byte[1])),
			new PrimitiveInfo1(TypeCodeType.LONG, 
				typeof(System.Int64), 
				-1, 
				1L),
			new PrimitiveInfo1(TypeCodeType.SHORT, 
				typeof(System.Int16), 
				-1, 
				(short) 1),
			new PrimitiveInfo1(TypeCodeType.SIMPLELIST, 
				typeof(System.Collections.IList), 
				-1, 
				new System.Collections.ArrayList()),
			new PrimitiveInfo1(TypeCodeType.STRING, 
				typeof(System.String), 
				-1, 
				"A"),
			new PrimitiveInfo1(TypeCodeType.QNAME, 
				typeof(XmlQualifiedName), 
				-1, 
				new XmlQualifiedName("uri", "local")),
			new PrimitiveInfo1(TypeCodeType.OBJECT, 
				typeof(System.Object), 
				-1, 
				new System.Object())
		};

		/// <summary>
		/// Integers that must be rejected as type codes; the last is derived from the table, 20
		/// rows giving 21. Static fields initialize in textual order, so this array must stay below
		/// allPrimitives, or Length would be read from a null array during type initialization.
		/// </summary>
		private static int[] badPrimitives = {
			0, -1, allPrimitives.Length + 1
		};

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
			get { return "Test_JMFPrimitiveType"; }
		}

		[Test]
		public void TestTypeCodes()
		{
			JMFPrimitiveType p1 = registry_.CreateJMFPrimitiveType();

			for (int i = 0; i < allPrimitives.Length; i++)
			{
				p1.TypeCode = allPrimitives[i].typeCode;

				// Reading TypeCode back must give the value just set; both sides are cast to int
				// so the numeric codes are compared.
				Assert.IsTrue((int) p1.TypeCode == (int) allPrimitives[i].typeCode, 
					"p1.TypeCode != allPrimitives[i].typeCode");

				// JavaClass and JavaClassSize are never set here, so they must follow from the
				// type code alone.
				Assert.IsTrue(p1.JavaClass == allPrimitives[i].javaClass,
					"p1.JavaClass != allPrimitive[i].javaClass");

				Assert.IsTrue(p1.JavaClassSize == allPrimitives[i].javaSize, 
					"p1.JavaClassSize != allPrimitive[i].javaSize");
			}

			for (int i = 0; i < badPrimitives.Length; i++)
			{
				try
				{
					// Casting an int to an enum never throws in C#, so any rejection must come
					// from the TypeCode setter. Assert.Fail throws an NUnit assertion exception,
					// not an ArgumentException, so the catch below cannot hide a missing
					// rejection; a derived ArgumentOutOfRangeException would also pass.
					p1.TypeCode = (TypeCodeType) badPrimitives[i];
					Assert.Fail("Set invalid typecode " + badPrimitives[i]);
				}
				catch (ArgumentException e)
				{
					// Caught.
				}
			}
		}

		/// <summary>
		/// One row pairing an XML Schema type name with the type code that setting it must produce.
		/// </summary>
		private class PrimitiveInfo2
		{
			public string xsdName;
			public TypeCodeType typeCode;

			public PrimitiveInfo2(string xsdName, TypeCodeType typeCode)
			{
				this.xsdName  = xsdName;
				this.typeCode = typeCode;
			}
		}

		/// <summary>
		/// Many names share a code. The nine date and time names all expect DATETIME, NMTOKENS,
		/// IDREFS and ENTITIES expect SIMPLELIST, and the unsigned names map to CHAR, LONG and
		/// BIGINTEGER respectively. The last two names, byte8 and byte12, must be accepted too.
		/// </summary>
		private static PrimitiveInfo2[] allXsdTypes = 
		{
            new PrimitiveInfo2("boolean",    TypeCodeType.BOOLEAN),
			new PrimitiveInfo2("byte",       TypeCodeType.BYTE),
			new PrimitiveInfo2("short",      TypeCodeType.SHORT),
			new PrimitiveInfo2("unsignedShort", TypeCodeType.CHAR),
			new PrimitiveInfo2("int",        TypeCodeType.INT),
			new PrimitiveInfo2("long",       TypeCodeType.LONG),
			new PrimitiveInfo2("float",      TypeCodeType.FLOAT),
			new PrimitiveInfo2("double",     TypeCodeType.DOUBLE),
			new PrimitiveInfo2("string",     TypeCodeType.STRING),
			new PrimitiveInfo2("decimal",    TypeCodeType.DECIMAL),
			new PrimitiveInfo2("duration",   TypeCodeType.DATETIME),
			new PrimitiveInfo2("dateTime",   TypeCodeType.DATETIME),
			new PrimitiveInfo2("time",       TypeCodeType.DATETIME),
			new PrimitiveInfo2("date",       TypeCodeType.DATETIME),
			new PrimitiveInfo2("gYearMonth", TypeCodeType.DATETIME),
			new PrimitiveInfo2("gYear",      TypeCodeType.DATETIME),
			new PrimitiveInfo2("gMonthDay",  TypeCodeType.DATETIME),
			new PrimitiveInfo2("gDay",       TypeCodeType.DATETIME),
			new PrimitiveInfo2("gMonth",     TypeCodeType.DATETIME),
			new PrimitiveInfo2("hexBinary",  TypeCodeType.BINARY),
			new PrimitiveInfo2("base64Binary",TypeCodeType.BINARY),
			new PrimitiveInfo2("anyURI",     TypeCodeType.STRING),
			new PrimitiveInfo2("QName",      TypeCodeType.QNAME),
			new PrimitiveInfo2("NOTATION",   TypeCodeType.STRING),
			new PrimitiveInfo2("normalizedString",TypeCodeType.STRING),
			new PrimitiveInfo2("token",      TypeCodeType.STRING),
			new PrimitiveInfo2("language",   TypeCodeType.STRING),
			new PrimitiveInfo2("NMTOKEN",    TypeCodeType.STRING),
			new PrimitiveInfo2("NMTOKENS",   TypeCodeType.SIMPLELIST),
			new PrimitiveInfo2("Name",       TypeCodeType.STRING),
			new PrimitiveInfo2("NCName",     TypeCodeType.STRING),
			new PrimitiveInfo2("ID",         TypeCodeType.STRING),
			new PrimitiveInfo2("IDREF",      TypeCodeType.IDREF),
			new PrimitiveInfo2("IDREFS",     TypeCodeType.SIMPLELIST),
			new PrimitiveInfo2("ENTITY",     TypeCodeType.STRING),
			new PrimitiveInfo2("ENTITIES",   TypeCodeType.SIMPLELIST),
			new PrimitiveInfo2("integer",    TypeCodeType.BIGINTEGER),
			new PrimitiveInfo2("positiveInteger", TypeCodeType.BIGINTEGER),
			new PrimitiveInfo2("nonPositiveInteger", TypeCodeType.BIGINTEGER),
			new PrimitiveInfo2("negativeInteger", TypeCodeType.BIGINTEGER),
			new PrimitiveInfo2("unsignedLong",    TypeCodeType.BIGINTEGER),
			new PrimitiveInfo2("unsignedInt",     TypeCodeType.LONG),
			new PrimitiveInfo2("anySimpleType",  TypeCodeType.ANYSIMPLETYPE),
			new PrimitiveInfo2("byte8",          TypeCodeType.BYTE8),
			new PrimitiveInfo2("byte12",         TypeCodeType.BYTE12)
		};

		/// <summary>
		/// Names the XSDTypeName setter must reject. Null is included, and an ArgumentNullException
		/// would satisfy the catch because it derives from ArgumentException.
		/// </summary>
		private static string[] badXsdTypes = {null, "foo", "bar"};

		[Test]
		public void TestAllTypes()
		{
			JMFPrimitiveType p1 = registry_.CreateJMFPrimitiveType();
		
			for (int i = 0; i < allXsdTypes.Length; i++)
			{
				p1.XSDTypeName = allXsdTypes[i].xsdName;
				// The name must read back unchanged even where several names share one type code,
				// such as dateTime and gDay, so the primitive type has to keep the name itself and
				// not rebuild it from the code.
				Assert.IsTrue(p1.XSDTypeName == allXsdTypes[i].xsdName, allXsdTypes[i].xsdName);
				Assert.IsTrue(p1.TypeCode == allXsdTypes[i].typeCode, allXsdTypes[i].xsdName);
			}

			for (int i = 0; i < badXsdTypes.Length; i++)
			{
				try
				{
					p1.XSDTypeName = badXsdTypes[i];
					// For the null entry the concatenation yields only the prefix, since C# treats
					// a null string operand as empty.
					Assert.Fail("Set invalid xsd name " + badXsdTypes[i]);
				}
				catch (ArgumentException e)
				{
					// Caught.
				}
			}
		}
	}
}
