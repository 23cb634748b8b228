using System;

namespace IBM.XMS.Formats.JMF.Test
{
	/// <summary>
	/// Builds random schema type trees for the tests; nesting depth selects which weight table
	/// applies, keeping trees finite.
	/// </summary>
	public sealed class RandomSchemaGenerator
	{
		// The typeNameWeights array specifies the likelihood that each of the primitive
		// types will be used.
		private static string[] typeNames = {
			"boolean", "int", "string", "decimal",
			"duration", "date", "QName", "hexBinary",
			"anySimpleType"
		};
		/// <summary>
		/// Parallel to typeNames; both arrays must keep the same length and order.
		/// </summary>
		private static int[] typeNameWeights = {
			2, 3,
			4, 1,
			1, 1,
			1, 2,
			1
		};

		// The outerWeights array specifies the weights for the primitive, tuple,
		// variant, repeated and dynamic types at the two outermost levels of the schema.
		// The weights for the next two levels and for the inner levels are listed in
		// middleWeights and innerWeights.
		private static int[] outerWeights = {
			0,  // primitive
			3,  // tuple
			3,  // variant
			1,  // repeated
			0   // dynamic
		};
		private static int[] middleWeights = {
			7,  // primitive
			3,  // tuple
			3,  // variant
			2,  // repeated
			1   // dynamic
		};
		/// <summary>
		/// Only primitive or dynamic types are allowed from depth 4 on, which ends recursion.
		/// </summary>
		private static int[] innerWeights = {
			20, // primitive
			0,  // tuple
			0,  // variant
			0,  // repeated
			1   // dynamic
		};

		/// <summary>
		/// The name for a new entity
		/// </summary>
		private static int nameCtr;

		/// <summary>
		/// Creates a random schema.
		/// </summary>
		/// <param name="useDynamics">True if the simulated new sender code has access to JMFDynamicType</param>
		/// <param name="rand">The Random number generator to be used</param>
		/// <returns>Returns a random schema.</returns>
		public static JMFSchema RandomSchema(bool useDynamics, Random rand)
		{
			JMFType type = RandomType(rand, 0, useDynamics);
			// The top level must always carry a feature name, even in the 1 in 8 case where
			// RandomType left it unset.
			if (type.FeatureName == null)
			{
				// Always use at least this level of feature name (to be compatible with
				// schemas at older levels)
				type.FeatureName = NewName();
			}
			return JMFRegistryFactory.Instance.CreateJMFSchema(type);
		}

		/// <summary>
		/// Creates a random schema that is compatible with an existing schema.
		/// </summary>
		/// <param name="from">The schema to be changed randomly</param>
		/// <param name="rand">The Random number generator to be used</param>
		/// <returns>Returns a random compatible schema.</returns>
		public static JMFSchema RandomCompatibleSchema(JMFSchema from, Random rand)
		{
			JMFType to = RandomCompatibleType(rand, from.JMFType);
			return JMFRegistryFactory.Instance.CreateJMFSchema(to);
		}

		/// <summary>
		/// Choose one of weights randomly, in proportion to the size of the number
		/// </summary>
		/// <param name="weights">Array of weights for different elements of a schema</param>
		/// <param name="rand">The Random number generator to be used</param>
		/// <returns>Returns the array index of the randomly chosen element.</returns>
		public static int Choose(int[] weights, Random rand)
		{
			// Considers all entries; for example weights {2, 3} pick index 0 with chance 2/5.
			return Choose(weights, weights.Length, rand);
		}

		/// <summary>
		/// Say if we think a schema is vacuous, i.e. completely empty
		/// </summary>
		/// <param name="type">The schema to be checked</param>
		/// <returns>Returns true if the schema is vacuous.</returns>
		public static bool IsVacuous(JMFType type)
		{
			// A tuple is vacuous if it has no fields or all its fields are vacuous tuples; any
			// other type never is.
			if (type is JMFTupleType)
			{
				JMFTupleType tuple = (JMFTupleType) type;
				for (int i = 0; i < tuple.FieldCount; i++)
				{
					if (!IsVacuous(tuple.GetField(i)))
						return false;
				}
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Choose one of weights randomly, in proportion to the size of the number.  Only
		/// consider the first len entries in the weights array.
		/// </summary>
		/// <param name="weights">Array of weights for different elements of a schema</param>
		/// <param name="len">Number of weight values to be considered</param>
		/// <param name="rand">The Random number generator to be used</param>
		/// <returns>Returns the array index of the randomly chosen element.</returns>
		private static int Choose(int[] weights, int len, Random rand)
		{
			// Draws in [0, total) and returns the first index whose running sum exceeds it; for
			// example weights {2, 3} with draw 3 give index 1. A total of zero makes rand.Next
			// return 0 and the method return -1.
			int rnd = rand.Next(Sum(weights, len));
			int strt = 0;
			for (int i = 0; i < len; i++)
			{
				strt += weights[i];
				if (rnd < strt)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Create a random type.  This is called to create the fields in a 
		/// tuple, and the repeated type in a repeated type.
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <param name="depth">How far nested this type is (0 is outermost)</param>
		/// <param name="useDynamics">True if the simulated new sender code has access to JMFDynamicType</param>
		/// <returns>Returns a random schema.</returns>
		private static JMFType RandomType(Random rand, int depth, bool useDynamics)
		{
			int[] weights;

			// We are trying to avoid automatically generating something with a
			// zillion nested types - hence the innermost levels of the random
			// schema only get primitive and dynamic types.
			JMFType result;
			if (depth < 2)
				weights = outerWeights;
			else if (depth < 4)
				weights = middleWeights;
			else
				weights = innerWeights;
			// With useDynamics false only the first four weights count, which excludes dynamic; a
			// -1 from Choose reaches the default and yields null.
			switch (Choose(weights, useDynamics ? 5 : 4, rand))
			{
				case 0: // primitive
					result = RandomPrimitive(rand);
					break;
				case 1: // tuple
					result = RandomTuple(rand, depth, useDynamics);
					break;
				case 2: // variant
					result = RandomVariant(rand, depth, useDynamics);
					break;
				case 3: // repeated
					result = RandomArray(rand, depth, useDynamics);
					break;
				case 4: // dynamic
					result = JMFRegistryFactory.Instance.CreateJMFDynamicType();
					break;
				default:
					return null;
			}

			/*
			 * Other than a 1 in 8 chance no feature name 
			 */
			if (rand.Next(8) != 5)
			{
				result.FeatureName = NewName();
			}

			return result;
		}

		/// <summary>
		/// Gets new names in turn
		/// </summary>
		/// <returns>Returns a new name.</returns>
		private static string NewName()
		{
			return "name" + nameCtr++;
		}

		/// <summary>
		/// Create a random repeated type
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <param name="depth">How far nested this type is (0 is outermost)</param>
		/// <param name="useDynamics">True if the simulated new sender code has access to JMFDynamicType</param>
		/// <returns>Returns a new repeated type.</returns>
		private static JMFRepeatedType RandomArray(Random rand, int depth, bool useDynamics)
		{
			JMFRepeatedType result = JMFRegistryFactory.Instance.CreateJMFRepeatedType();

			JMFType itemType = RandomType(rand, depth + 1, useDynamics);
			// Repeated item types must not be vacuous, so drawing repeats until one is not.
			while (IsVacuous(itemType))
			{
				itemType = RandomType(rand, depth + 1, useDynamics);
			}
			result.ItemType = itemType;
			return result;
		}

		/// <summary>
		/// Create a random tuple type
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <param name="depth">How far nested this type is (0 is outermost)</param>
		/// <param name="useDynamics">True if the simulated new sender code has access to JMFDynamicType</param>
		/// <returns>Returns a new tuple type.</returns>
		private static JMFTupleType RandomTuple(Random rand, int depth, bool useDynamics)
		{
			JMFTupleType result = JMFRegistryFactory.Instance.CreateJMFTupleType();

			// The result has either no fields or between two and seven fields
			int numFields = rand.Next(7);
			if (numFields > 0)
				numFields += 1;
			for (int i = 0; i < numFields; i++)
			{
				result.AddField(RandomType(rand, depth + 1, useDynamics));
			}
			return result;
		}

		/// <summary>
		/// Create a random variant type
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <param name="depth">How far nested this type is (0 is outermost)</param>
		/// <param name="useDynamics">True if the simulated new sender code has access to JMFDynamicType</param>
		/// <returns>Returns a new variant type.</returns>
		private static JMFVariantType RandomVariant(Random rand, int depth, bool useDynamics)
		{
			JMFVariantType result = JMFRegistryFactory.Instance.CreateJMFVariantType();

			// Gives 2 to 6 cases.
			int numCases = 2 + rand.Next(5);
			for (int i = 0; i < numCases; i++)
			{
				// Only the first case may be made an empty tuple
				if ((i == 0) && rand.Next(3) == 1)
					result.AddCase(JMFRegistryFactory.Instance.CreateJMFTupleType());
				else
					result.AddCase(RandomType(rand, depth + 1, useDynamics));
			}

			return result;
		}

		/// <summary>
		/// Create a random primitive type
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <returns>Returns a new primitive type.</returns>
		private static JMFPrimitiveType RandomPrimitive(Random rand)
		{
			JMFPrimitiveType result = JMFRegistryFactory.Instance.CreateJMFPrimitiveType();
			result.XSDTypeName = typeNames[Choose(typeNameWeights, rand)];
			return result;
		}

		/// <summary>
		/// Take the sum of all the integers in a list.
		/// </summary>
		/// <param name="weights">Array of weights for different elements of a schema</param>
		/// <param name="len">Number of weight values to be considered</param>
		/// <returns>Returns the sum of the integer values.</returns>
		private static int Sum(int[] weights, int len)
		{
			int val = 0;
			for (int i = 0; i < len; i++)
			{
				val += weights[i];
			}
			return val;
		}

		/// <summary>
		/// Create a type that is compatible with an existing type.  Check the
		/// top level type against those allowed in the 1.0 code before calling
		/// these routines.
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <param name="from">The existing schema</param>
		/// <returns>Returns a schema that is compatible with the existing one.</returns>
		private static JMFType RandomCompatibleType(Random rand, JMFType from)
		{
			// Make the new type
			JMFType result;
			// Anything other than these, a repeated type or a tuple is taken to be a variant;
			// another type would fail the cast.
			if (from is JMFPrimitiveType || from is JMFEnumType || from is JMFDynamicType)
				result = DeleteRandomly(rand, from);
			else if (from is JMFRepeatedType)
				result = RandomCompatibleRepeatedType(rand, (JMFRepeatedType) from);
			else if (from is JMFTupleType)
				result = AddRandomly(rand, (JMFTupleType) from);
			else
				result = AddRandomly(rand, (JMFVariantType) from);

			// Copy the feature name across (if relevant)
			result.FeatureName = from.FeatureName;
			return result;
		}

		/// <summary>
		/// Add randomly to a tuple
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <param name="from">The existing schema</param>
		/// <returns>Returns a new tuple type.</returns>
		private static JMFTupleType AddRandomly(Random rand, JMFTupleType from)
		{
			JMFTupleType result = JMFRegistryFactory.Instance.CreateJMFTupleType();

			// Special case - if this came from an extensible variant type then don't change it!
			if (IsDefaultCase(from))
				return result;

			// Copy the fields across (in order) randomly altering each one
			for (int i = 0; i < from.FieldCount; i++)
			{
				result.AddField(RandomCompatibleType(rand, from.GetField(i)));
			}

			// Add some new fields.  The problem here is that they may be for a different
			// version to those expecting the original tuple.  To cope with that
			// we produce a case of the new field which is a variant - with an empty tuple as
			// the first (default) case.
			while (rand.Next(3) == 1)
			{
				JMFVariantType newVariant = JMFRegistryFactory.Instance.CreateJMFVariantType();
				newVariant.AddCase(JMFRegistryFactory.Instance.CreateJMFTupleType());
				// Depth 2 uses the middle weights and allows dynamics.
				newVariant.AddCase(RandomType(rand, 2, true));
				result.AddField(newVariant);
			}

			return result;
		}

		/// <summary>
		/// Add randomly to a variant
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <param name="from">The existing schema</param>
		/// <returns>Returns a new variant type.</returns>
		private static JMFVariantType AddRandomly(Random rand, JMFVariantType from)
		{
			// Copy the cases across (in order) randomly altering each one
			JMFVariantType result = JMFRegistryFactory.Instance.CreateJMFVariantType();
			for (int i = 0; i < from.CaseCount; i++)
			{
				result.AddCase(RandomCompatibleType(rand, from.GetCase(i)));
			}

			// Cannot add cases if we already have an empty tuple - because it
			// would not make sense.
			if (IsVacuous(from.GetCase(0)))
				return result;

			// Add some new cases
			while (rand.Next(3) == 1)
			{
				result.AddCase(RandomType(rand, 2, true));
			}
			return result;
		}

		/// <summary>
		/// Test if we are the default case in an extensible variant
		/// </summary>
		/// <param name="from">The schema to be tested</param>
		/// <returns>Returns true if we are the default case (and the parent is a variant).</returns>
		private static bool IsDefaultCase(JMFTupleType from)
		{
			// The default case always has no fields
			if (from.FieldCount > 0)
				return false;

			// And always appears first in the variant type
			if (from.SiblingPosition > 0)
				return false;

			// And we need the parent to be a variant for all this to hold
			return (from.Parent is JMFVariantType);
		}

		/// <summary>
		/// Delete all the contents of a type
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <param name="from">The existing schema</param>
		/// <returns>Returns a new type.</returns>
		private static JMFType DeleteRandomly(Random rand, JMFType from)
		{
			JMFType result;

			// Pick the same type of base as before - and no contents
			if (from is JMFPrimitiveType)
			{
				JMFPrimitiveType p = JMFRegistryFactory.Instance.CreateJMFPrimitiveType();
				p.TypeCode = ((JMFPrimitiveType) from).TypeCode;
				result = p;
			}
			else if (from is JMFEnumType)
			{
				JMFEnumType e = JMFRegistryFactory.Instance.CreateJMFEnumType();
				e.EnumeratorCount = ((JMFEnumType) from).EnumeratorCount;
				result = e;
			}
			else
			{
				result = JMFRegistryFactory.Instance.CreateJMFDynamicType();
			}

			// There is a chance that we will create an extensible variant with
			// an empty (i.e. extensible) type as case 1.
			// Don't do this if this type could ever be boxed (e.g. if inside a repeated type).
			if (rand.Next(15) == 1 && !CouldBeBoxed(from))
			{
				JMFVariantType v = JMFRegistryFactory.Instance.CreateJMFVariantType();
				v.AddCase(result);
				v.AddCase(JMFRegistryFactory.Instance.CreateJMFTupleType());
				return v;
			}
			else
			{
				return result;
			}
		}

		/// <summary>
		/// Test if a given schema type could be inside a repeated type (in which
		/// case it might get boxed, so could not be replaced by an empty variant
		/// type).
		/// </summary>
		/// <param name="from">The type to be tested</param>
		/// <returns>Returns true if the type could be in a repeated type.</returns>
		private static bool CouldBeBoxed(JMFType from)
		{
			// Walks parents outward; a variant met before any repeated type stops the search,
			// since it cuts off boxing.
			for (JMFType parent = from.Parent; parent != null; parent = parent.Parent)
			{
				if (parent is JMFRepeatedType)
					return true;

				if (parent is JMFVariantType)
					return false;
			}

			// Top level before hitting a repeated or a variant
			return false;
		}

		/// <summary>
		/// Create a new repeated type
		/// </summary>
		/// <param name="rand">The Random number generator to be used</param>
		/// <param name="from">The existing schema</param>
		/// <returns>Returns a new repeated type.</returns>
		private static JMFRepeatedType RandomCompatibleRepeatedType(Random rand, JMFRepeatedType from)
		{
			JMFRepeatedType result = JMFRegistryFactory.Instance.CreateJMFRepeatedType();
			result.ItemType = RandomCompatibleType(rand, from.ItemType);
			return result;
		}
	}
}
