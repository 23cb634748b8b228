/*
 * Fills JMF messages and native parts with pseudo-random data driven by their schemas, for use in
 * tests. A System.Random seeded in the constructor makes a run repeatable for the same schemas and
 * seed. Populate walks a schema's type tree and sets single values directly on a part. Repeated
 * types go through CreateAndPopulateLists and PopulateListItem, which build one column list per
 * accessor, pad gaps with JMFList_Fields.MISSING, and nest through CreateAndPopulateListOfLists
 * for lists inside lists. Top-level messages, and dynamic fields with no expected schema, take
 * their schema from NextSchema, so each generator keeps its own place in that rotation.
 */
using System;
using IBM.XMS.Formats.JMF.Impl;
using System.Collections;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Test
{
	
	public sealed class RandomValueGenerator
	{
		private JMFSchema[] schemas;
		/// <summary>
		/// Index of the schema NextSchema hands out next; it equals schemas.Length once a pass is
		/// finished.
		/// </summary>
		private int next;
		/// <summary>
		/// Number of times the rotation has wrapped back to the start; capped at 3.
		/// </summary>
		private int rounds;
		private System.Random rand;

		//--------------------------------------------------------------------------
		// Main Program
		//--------------------------------------------------------------------------
		
		public static JMFMessage RandomValue(JMFSchema[] schemas, int seed)
		{
			return new RandomValueGenerator(schemas, seed).Generate();
		}
		
		public static void  RandomValue(JMFSchema[] schemas, int seed, JMFMessage message)
		{
			new RandomValueGenerator(schemas, seed).Generate(message);
		}
		
		public static JMFNativePart RandomDynamic(JMFSchema[] schemas, int seed)
		{
			// The top-level part always uses the first schema, while nested dynamic fields still
			// draw from the rotation.
			return new RandomValueGenerator(schemas, seed).RandomDynamic(schemas[0]);
		}
		
		public RandomValueGenerator(JMFSchema[] schemas, int seed)
		{
			// InitBlock refills the static NCNameChars array, which RandomString reads for every
			// generated string.
			InitBlock();
			this.schemas = schemas;
			this.rand = new Random(seed);
		}

		private void InitBlock() {
			NCNameChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz.-_0123456789".ToCharArray();
		}
		
		/// <summary>
		/// Hands out schemas in array order for four full passes, then keeps returning the last
		/// one. With two schemas the calls yield s0, s1, s0, s1, s0, s1, s0, s1, s1, s1 and so on.
		/// </summary>
		private JMFSchema NextSchema()
		{
			if (next == schemas.Length)
			{
				if (rounds == 3)
				{
					return schemas[schemas.Length - 1];
				}
				rounds++;
				next = 0;
			}
			return schemas[next++];
		}
		
		private JMFMessage Generate()
		{
			JMFSchema schema = NextSchema();
			JMFMessage message = JMFRegistryFactory.Instance.NewMessage(schema);
			Populate(message, schema.JMFType);
			return message;
		}
		
		/// <summary>
		/// Fills a message supplied by the caller, using the next schema in the rotation; that
		/// schema's type decides which accessors are set on it.
		/// </summary>
		private void  Generate(JMFMessage message)
		{
			JMFSchema schema = NextSchema();
			Populate(message, schema.JMFType);
		}
		
		/// <summary>
		/// Recursively sets values on part for every field reachable through type; any kind of type
		/// not matched below throws InvalidOperationException.
		/// </summary>
		private void  Populate(JMFNativePart part, JMFType type)
		{
			if (type is JMFPrimitiveType)
			{
				part.SetValue(((JMFFieldDef) type).Accessor, RandomValue(rand, ((JMFPrimitiveType) type).JavaClass, ((JMFPrimitiveType) type).JavaClassSize));
			}
			else if (type is JMFDynamicType)
			{
				JMFDynamicType dynType = (JMFDynamicType) type;
				part.SetValue(dynType.Accessor, RandomDynamic(dynType));
			}
			else if (type is JSVariant)
			{
				JSVariant var = (JSVariant) type;
				// A boxed variant is replaced by the variant at the root of its boxed schema
				// before a case is chosen.
				if (var.Boxed != null)
					var = (JSVariant) var.Boxed.JMFType;
				JMFType t = SelectCase(var);
				// A vacuous case carries no data, so only its position among the variant's cases
				// is stored at the variant's accessor; otherwise the chosen case's own fields are
				// filled.
				if (RandomSchemaGenerator.IsVacuous(t))
				{
					part.SetInt(var.Accessor, t.SiblingPosition);
				}
				else
				{
					Populate(part, t);
				}
			}
			else if (type is JMFTupleType)
			{
				JMFTupleType tuple = (JMFTupleType) type;
				for (int i = 0; i < tuple.FieldCount; i++)
				{
					Populate(part, tuple.GetField(i));
				}
			}
			else if (type is JMFRepeatedType)
			{
				JMFType itemType = ((JMFRepeatedType) type).ItemType;
				// The list length is keyed off the first field accessor found inside the item
				// type.
				int fieldAccessor = FindFieldAccessor(itemType);
				// Top-level lists get 1 to 5 items, unless the part already holds a list at that
				// accessor, in which case FindLength returns that list's current length.
				int defaultLength = 1 + rand.Next(5);
				int length = FindLength(part, fieldAccessor, defaultLength, new int[0]);
				CreateAndPopulateLists(part, itemType, length, new int[0]);
			}
			else
			{
				throw new System.InvalidOperationException();
			}
		}
		
		/// <summary>
		/// Returns the accessor of the first field reached depth-first inside itemType, looking
		/// through nested repeated types and through tuple fields in order; a tuple whose fields
		/// all yield -1 gives -1.
		/// </summary>
		private int FindFieldAccessor(JMFType itemType)
		{
			if (itemType is JMFRepeatedType)
			{
				return FindFieldAccessor(((JMFRepeatedType) itemType).ItemType);
			}
			else if (itemType is JMFTupleType)
			{
				JMFTupleType tuple = (JMFTupleType) itemType;
				for (int i = 0; i < tuple.FieldCount; i++)
				{
					int accessor = FindFieldAccessor(tuple.GetField(i));
					if (accessor != -1)
						return accessor;
				}
				return -1;
			}
			else
			{
				return ((JMFFieldDef) itemType).Accessor;
			}
		}
		
		private int FindLength(JMFNativePart part, int fieldAccessor, int defaultLen, int[] indices)
		{
			// When the part already has a list at this accessor, each entry of indices steps one
			// level into a nested list and that list's count is returned; any level that is not
			// present falls back to defaultLen.
			if (part.IsPresent(fieldAccessor))
			{
				JMFList list = (JMFList) part.GetValue(fieldAccessor);
				for (int i = 0; i < indices.Length; i++)
				{
					int index = indices[i];
					if (list.IsPresent(index))
					{
						list = (JMFList) list.GetValue(index);
					}
					else
					{
						return defaultLen;
					}
				}
				return list.Count;
			}
			else
			{
				return defaultLen;
			}
		}
		
		/// <summary>
		/// A two-case variant whose second case is vacuous always takes the first case; any other
		/// variant picks a case uniformly, for example 0, 1 or 2 when there are three cases.
		/// </summary>
		private JMFType SelectCase(JMFVariantType var)
		{
			int n = var.CaseCount;
			if ((n == 2) && RandomSchemaGenerator.IsVacuous(var.GetCase(1)))
			{
				return var.GetCase(0);
			}
			else
			{
				return var.GetCase(rand.Next(n));
			}
		}
		
		private void  CreateAndPopulateLists(JMFNativePart part, JMFType type, int length, int[] indices)
		{
			// One slot per accessor in the schema, so each field inside the repeated type gets its
			// own parallel list; only slots that receive a value are ever created.
			IList[] tlists = new IList[part.JMFSchema.AccessorCount];
			int i;
			for (i = 0; i < length; i++)
			{
				PopulateListItem(tlists, type, i, part, indices);
			}
			for (i = 0; i < tlists.Length; i++)
			{
				IList list = tlists[i];
				if (list != null)
				{
					// Pads each column to the full length so all columns line up. A field present
					// only in items 0 and 2 of a 4-item list ends up as [v0, MISSING, v2,
					// MISSING].
					while (list.Count < length)
					{
						list.Add(JMFList_Fields.MISSING);
					}
					part.SetValue(i, list);
				}
			}
		}
		
		/// <summary>
		/// Appends item number index of a repeated value into the per-accessor lists, following the
		/// same type cases as Populate; indices holds the outer item numbers used to find existing
		/// nested lists.
		/// </summary>
		private void  PopulateListItem(IList[] lists, JMFType type, int index, JMFNativePart part, int[] indices)
		{
			if (type is JMFPrimitiveType)
			{
				GetListToUpdate(lists, index, ((JMFFieldDef) type).Accessor).Add(RandomValue(rand, ((JMFPrimitiveType) type).JavaClass, ((JMFPrimitiveType) type).JavaClassSize));
			}
			else if (type is JMFDynamicType)
			{
				JMFDynamicType dynType = (JMFDynamicType) type;
				GetListToUpdate(lists, index, ((JMFFieldDef) type).Accessor).Add(RandomDynamic(dynType));
			}
			else if (type is JMFVariantType)
			{
				JMFVariantType var = (JMFVariantType) type;
				if (var.Boxed != null)
					var = (JMFVariantType) var.Boxed.JMFType;
				JMFType t = SelectCase(var);
				if (RandomSchemaGenerator.IsVacuous(t))
				{
					// For a vacuous case, the list entry for the variant's accessor is the chosen
					// case's position.
					GetListToUpdate(lists, index, var.Accessor).Add(t.SiblingPosition);
				}
				else
				{
					PopulateListItem(lists, t, index, part, indices);
				}
			}
			else if (type is JMFTupleType)
			{
				JMFTupleType tuple = (JMFTupleType) type;
				for (int i = 0; i < tuple.FieldCount; i++)
				{
					PopulateListItem(lists, tuple.GetField(i), index, part, indices);
				}
			}
			else if (type is JMFRepeatedType)
			{
				JMFType itemType = ((JMFRepeatedType) type).ItemType;
				// Extends the path with this item's number so FindLength can reach the nested list
				// belonging to this item.
				indices = Augment(indices, index);
				int fieldAccessor = FindFieldAccessor(itemType);
				// Nested lists get 1 to 8 items when no existing list is found.
				int defaultLength = 1 + rand.Next(8);
				int length = FindLength(part, fieldAccessor, defaultLength, indices);
				CreateAndPopulateListOfLists(lists, itemType, index, length, part, indices);
			}
			else
			{
				throw new System.InvalidOperationException();
			}
		}

		/// <summary>
		/// Returns a new array one element longer with i appended, leaving the input unchanged so
		/// sibling items keep their own paths.
		/// </summary>
		private int[] Augment(int[] indices, int i) {
			int[] indices_prime = new int[indices.Length + 1];
			Array.Copy(indices, 0, indices_prime, 0, indices.Length);
			indices_prime[indices.Length] = i;
			return indices_prime;
		}
		
		/// <summary>
		/// Creates the list for accessor on first use and pads it with MISSING up to index, so the
		/// caller's next Add lands at position index. For example, a list of count 1 asked for
		/// index 3 gets MISSING at 1 and 2. If the list is already longer than index, nothing is
		/// padded and the Add goes at the end.
		/// </summary>
		private IList GetListToUpdate(IList[] lists, int index, int accessor)
		{
			IList list = lists[accessor];
			if (list == null)
			{
				list = lists[accessor] = new ArrayList();
			}
			while (list.Count < index)
			{
				list.Add(JMFList_Fields.MISSING);
			}
			return list;
		}
		
		private void  CreateAndPopulateListOfLists(IList[] outer, JMFType type, int outerIndex, int length, JMFNativePart part, int[] indices)
		{
            // Builds the inner columns for outer item outerIndex the same way
            // CreateAndPopulateLists does, then adds each padded inner list as that item's entry
            // in the outer column with the same accessor.
            IList[] tlists = new IList[outer.Length];
			int i;
			for (i = 0; i < length; i++)
			{
				PopulateListItem(tlists, type, i, part, indices);
			}
			for (i = 0; i < tlists.Length; i++)
			{
				IList list = tlists[i];
				if (list != null)
				{
					while (list.Count < length)
					{
						list.Add(JMFList_Fields.MISSING);
					}
					GetListToUpdate(outer, outerIndex, i).Add(list);
				}
			}
		}

		/// <summary>
		/// Candidate types for a field whose class is Object; one is picked at random and generated
		/// with size -1.
		/// </summary>
		private static System.Type[] classes = new System.Type[]{typeof(System.Byte), typeof(System.Int16), typeof(System.Int32), typeof(System.Boolean), typeof(System.Double), typeof(System.String), typeof(BigDecimalHolder), typeof(System.DateTime), typeof(System.Byte[])};
		
		/// <summary>
		/// Produces bytes 0 to 99, shorts 0 to 999, non-negative ints, floats and doubles in [0,
		/// 1), strings from RandomString, and byte arrays of the given size, or 0 to 59 bytes when
		/// size is -1. Any other class throws InvalidOperationException carrying the class name.
		/// </summary>
		private object RandomValue(System.Random rand, System.Type cls, int size)
		{
			if (cls == typeof(BigDecimalHolder))
			{
				return new BigDecimalHolder(new decimal(rand.NextDouble()));
			}
			else if (cls == typeof(System.Byte))
			{
				return (System.Byte) rand.Next(100);
			}
			else if (cls == typeof(System.Int16))
			{
				return (short) rand.Next(1000);
			}
			else if (cls == typeof(System.Int32))
			{
				return rand.Next();
			}
			else if (cls == typeof(System.Int64))
			{
				// Two non-negative draws form the high and low 32-bit halves; the low half is cast
				// to uint so it is zero-extended before the OR.
				return (((long) rand.Next()) << 32) | (uint)rand.Next();
			}
			else if (cls == typeof(System.Single))
			{
				return (System.Single) rand.NextDouble();
			}
			else if (cls == typeof(System.Double))
			{
				return rand.NextDouble();
			}
			else if (cls == typeof(System.Boolean))
			{
				return (rand.Next(2) == 1)?true:false;
			}
			else if (cls == typeof(System.String))
			{
				return RandomString(rand);
			}
			else if (cls == typeof(System.DateTime))
			{
				// Dividing and then multiplying by 10000 drops any ticks below a whole
				// millisecond.
				return new System.DateTime((SupportClass.NextLong(rand, System.DateTime.MinValue.Ticks, System.DateTime.MaxValue.Ticks) / 10000) * 10000);
			}
			else if (cls == typeof(System.Byte[]))
			{
				int n = (size == - 1)?rand.Next(60):size;
				byte[] buf = new byte[n];
				rand.NextBytes(buf);
				return buf;
			}
			else if (cls == typeof(System.Object))
			{
				return RandomValue(rand, classes[rand.Next(classes.Length)], - 1);
			}
			else if (cls == typeof(System.Xml.XmlQualifiedName))
			{
				string localName = RandomString(rand); 
				string prefix = RandomString(rand); 
				string namespaceUri = RandomString(rand);
				localName.Replace(':', '_');
				prefix.Replace(':', '_');
				namespaceUri.Replace(':', '_');
				// The name is localName, a colon, then prefix, with namespaceUri as the namespace.
				System.Xml.XmlQualifiedName qName = new System.Xml.XmlQualifiedName(localName + ":" + prefix, namespaceUri);
				return qName;
			}
			else
			{
				throw new System.InvalidOperationException(cls.FullName);
			}
		}

		/// <summary>
		/// Characters allowed in generated strings: ASCII letters, digits, '.', '-' and '_'. The
		/// array is static but refilled by every constructor through InitBlock.
		/// </summary>
		private static char[] NCNameChars;

		public System.String RandomString(Random rand)
		{
			StringBuilder sb = new StringBuilder();
			// The bound rand.Next(20) is drawn again on each pass, so the loop stops at the first
			// draw that is not above the current length; results run from empty to 19 characters.
			for (int i = 0; i < rand.Next(20); ++i)
			{
				sb.Append(NCNameChars[rand.Next(NCNameChars.Length)]);
			}
			return sb.ToString();
		}

		private JMFNativePart RandomDynamic(JMFSchema theSchema)
		{
			JMFNativePart retValue = JMFRegistryFactory.Instance.NewNativePart(theSchema);
			Populate(retValue, theSchema.JMFType);
			return retValue;
		}
		
		/// <summary>
		/// Uses the dynamic field's expected schema if it has one, otherwise the next schema from
		/// the rotation, and fills a new native part for that schema.
		/// </summary>
		private JMFNativePart RandomDynamic(JMFDynamicType type)
		{
			JMFSchema theSchema = type.ExpectedSchema;
			if (theSchema == null)
			{
				theSchema = NextSchema();
			}
			return RandomDynamic(theSchema);
		}
	}
}
