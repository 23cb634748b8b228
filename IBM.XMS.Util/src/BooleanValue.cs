namespace IBM.XMS.Util
{
	/// <summary>
	/// Holder for IBM.XMS.Util.BooleanValue.  This type is a implementation of the TRUE/FALSE/NULL Boolean.  Normally,
	/// BooleanValues should be accessed from the public static constant IBM.XMS.Util.BooleanValue.TRUE, IBM.XMS.Util.BooleanValue.FALSE,
	/// or IBM.XMS.Util.BooleanValue.NULL.   A reference can also be obtained by calling
	/// IBM.XMS.Util.BooleanValue.ValueOf( bool val ).
	///
	/// This class is not intended for application usage.
	/// </summary>
	public sealed class BooleanValue
	{
		/// <summary>
		/// This represents the actual state of the BooleanValue when the object was created.
		/// </summary>
		private enum TruthTableIndex
		{
			/// <summary>
			/// These values are row and column indexes into the truth tables, so their order must
			/// match the row order there.
			/// </summary>
			indexTRUE = 0,
			indexFALSE = 1,
			indexNULL = 2
		}

		// Holds the state of the current instance.
		private TruthTableIndex lookupValue;

		/// <summary>
		/// TRUE constant.
		/// </summary>
		public static readonly BooleanValue TRUE = new BooleanValue(TruthTableIndex.indexTRUE);

		/// <summary>
		/// FALSE constant.
		/// </summary>
		public static readonly BooleanValue FALSE = new BooleanValue(TruthTableIndex.indexFALSE);

		/// <summary>
		/// NULL constant.
		/// </summary>
		public static readonly BooleanValue NULL = new BooleanValue(TruthTableIndex.indexNULL);


		/// <summary>
		/// Constructor.  This is private to prevent user instantiation.
		/// </summary>
		private BooleanValue(TruthTableIndex lookupValue)
		{
			this.lookupValue = lookupValue;
		}

		/// <summary>
		/// AND with given BooleanValue.  A truth table is used determine the return value.
		/// </summary>
		/// <param name="b">The other BooleanValue</param>
		/// <returns>The AND of this and the given BooleanValue</returns>
		public BooleanValue And(BooleanValue b)
		{
			// NULL AND FALSE is FALSE, and NULL AND TRUE is NULL. FALSE decides the result even
			// when the other side is unknown.
			return andTable[(int)lookupValue][(int)b.lookupValue];
		}

		/// <summary>
		/// OR with given BooleanValue.  A truth table is used determine the return value.
		/// </summary>
		/// <param name="b">The given BooleanValue</param>
		/// <returns>The OR of this and the given BooleanValue</returns>
		public BooleanValue Or(BooleanValue b)
		{
			// NULL OR TRUE is TRUE, and NULL OR FALSE is NULL. TRUE decides the result even when
			// the other side is unknown.
			return orTable[(int)lookupValue][(int)b.lookupValue];
		}

		/// <summary>
		/// NOT the current BooleanValue.  A truth table is used determine the return value.
		/// </summary>
		/// <returns>The NOT of the current object.</returns>
		public BooleanValue Not()
		{
			return notTable[(int)lookupValue];
		}

		/// <summary>
		/// Determine which BooleanValue to return based on the given bool.
		/// </summary>
		/// <param name="val">The given bool</param>
		public static BooleanValue ValueOf(bool val)
		{
			if (!val)
			{
				return BooleanValue.FALSE;
			}
			return BooleanValue.TRUE;
		}

		/// <summary>
		/// Convert the current BooleanValue to a bool value
		///
		/// The current value should only be of type TRUE or FALSE, since NULL
		/// can not be represented by a bool value.
		/// </summary>
		/// <returns>The BooleanValue as a bool.</returns>
		public bool AsBooleanValue()
		{
			// This is a reference comparison, which works because only the three constants exist.
			// NULL converts to false.
			return this == BooleanValue.TRUE;
		}

		/// <summary>
		/// Convert current BooleanValue to a string representation.
		/// </summary>
		/// <returns>The string value of the current BooleanValue</returns>
		public override string ToString()
		{
			// NULL prints as "False", the same text as FALSE.
			return AsBooleanValue().ToString();
		}


		// truth tables
		private static readonly BooleanValue[][] andTable =
			{
				new BooleanValue[] { TRUE, FALSE, NULL},
				new BooleanValue[] { FALSE, FALSE, FALSE},
				new BooleanValue[] { NULL,  FALSE, NULL }
			};

		/// <summary>
		/// Static fields initialise in textual order. The tables must stay below TRUE, FALSE and
		/// NULL, or they would be filled with nulls.
		/// </summary>
		private static readonly BooleanValue[][] orTable =
			{
				new BooleanValue[] { TRUE, TRUE, TRUE },
				new BooleanValue[] { TRUE, FALSE, NULL},
				new BooleanValue[] { TRUE, NULL,  NULL}
			};

		/// <summary>
		/// NOT leaves NULL unchanged.
		/// </summary>
		private static readonly BooleanValue[] notTable = { FALSE, TRUE, NULL };
	}
}
