using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
	///--------------------------------------------------------------------------
	/// <summary> 
	/// Holds the encoding of the separate choices, the codes of present choices
	/// of an multichoice-sensitive schema and the fields present for these
	/// choices.
	/// </summary>
	///--------------------------------------------------------------------------

	internal sealed class MessageMap 
	{
        /// <summary> 
		/// The code that indicates the choices selected for these fields.
		/// </summary>
		public BigInteger multiChoice;

		/// <summary> 
		/// How many offsets are needed for this map.
		/// </summary>
		public int offsetsNeeded;

		/// <summary>
		/// An array that holds the choice codes of the different variants in the
		/// schema. This allows us to determine if a field is present, given
		/// multiChoice.
		/// </summary>
		public int[] choiceCodes;

        /// <summary>
        /// Index of the first present field with a positive Priority; it stays -1 if there is none.
        /// </summary>
        public int firstOrdinary = -1;
		/// <summary>
		/// An array, indexed by accessor, that allows us to quickly determine if
		/// a field is present and how to access that field given the choices.
		/// </summary>
		public Remap[] fields;

        /// <summary>
        /// A tuple box needs one extra offset, and its MultiChoice value is shifted up by one.
        /// </summary>
        private bool isTupleBox;

        public MessageMap(JSchema schema, BigInteger multiChoice, bool isTupleBox)
		{
			this.multiChoice = multiChoice;
            this.isTupleBox = isTupleBox;

			JSField [] arrFields = schema.Fields;
			choiceCodes = new int[schema.Variants.Length];
			for(int j = 0; j < choiceCodes.Length; j++) 
			{
				choiceCodes[j] = -1;
			}

			fields = new Remap[arrFields.Length];
			// A schema with no variants has nothing to select, so every choice code stays -1.
			if(choiceCodes.Length > 0) SetChoices(multiChoice, schema);

			int offsetIndex = -1;
			int length = 0;
			int fixedIncr = 0;
			for(int i = 0; i < arrFields.Length; i++) 
			{
				JSField field = arrFields[i];
				if(IsPresent(field, schema)) 
				{
					if(firstOrdinary == -1 && field.Priority > 0)
					{
						firstOrdinary = i;
					}
					// Any field with indirection, and any field that is neither a primitive nor an
					// enum, has varying length. Each such field starts a new offset slot and
					// resets the fixed increment to zero.
					if(field.Indirection != -1) 
					{
						length = -1;
					} else if(field is JSPrimitive) 
					{
						length = ((JSPrimitive) field).Length;
					} else if(field is JSEnum) 
					{
						length = 4;
					} else 
					{
						length = -1;
					}
					// The Remap stores the offset slot in use before this field and the fixed
					// bytes since that slot. For example, after an int of 4 bytes and an enum of 4
					// bytes, the next field gets fixedIncr 8.
					fields[i] = new Remap(offsetIndex, fixedIncr, 
						length == -1);
					if(length == -1) 
					{
						offsetIndex++;
						fixedIncr = 0;
					} else 
					{
						fixedIncr += length;
					}
				}
			}

            // If the last present field varied, no field follows its new slot, so that slot is not
            // counted unless this is a tuple box.
            if (offsetIndex == -1) offsetsNeeded = 0;
            else if (length == -1)
            {
                offsetsNeeded = offsetIndex;
                if (this.isTupleBox) offsetsNeeded++;
            }
            else offsetsNeeded = offsetIndex + 1;
		}

		public MessageMap(JSchema schema, BigInteger multiChoice) : this(schema, multiChoice, false)
		{

		}

        internal long MultiChoice
        {
            get
            {
                if (!this.isTupleBox) return this.multiChoice.ToLong();
                else return this.multiChoice.ToLong() + 1;
            }
        }

		private void SetChoices(BigInteger multiChoice, JSchema schema) 
		{
			JSType root = (JSType) schema.JMFType;
			JSVariant variant = root as JSVariant;
			if(variant != null) 
			{
				SetChoices(multiChoice, schema, variant);
			} else 
			{
				JSTuple tuple = root as JSTuple;
				if (tuple != null) 
				{
					SetChoices(multiChoice, root.MultiChoiceCount, schema, 
						tuple.DominatedVariants);
				}
			}
		}

		/// <summary>
		/// Case i takes the code range that follows the counts of all earlier cases. The code is
		/// reduced until it falls inside a case, and the remainder is then decoded for the variants
		/// that case dominates.
		/// </summary>
		private void SetChoices(BigInteger multiChoice, JSchema schema, 
			JSVariant variant) 
		{
			for(int i = 0; i < variant.CaseCount; i++) 
			{
				BigInteger count = variant.GetCase(i).MultiChoiceCount;
				if(multiChoice >= count) 
				{
					multiChoice -= count;
				} else 
				{
					choiceCodes[variant.Index] = i;
					JSVariant[] newVars = variant.GetDominatedVariants(i);
					SetChoices(multiChoice, count, schema, newVars);
					return;
				}
			}
			// Shouldnt happen
			throw new Exception ("Bad multiChoice code");
		}

		/// <summary>
		/// A mixed-radix decode: each variant takes one digit, with the first variant as the most
		/// significant. For counts 2 and 3 and code 4, the digits are 4/3=1 and 4%3=1.
		/// </summary>
		private void SetChoices(BigInteger multiChoice, BigInteger radix, JSchema schema, 
			JSVariant [] vars) 
		{
			for(int i = 0; i < vars.Length; i++) 
			{
				radix /= vars[i].MultiChoiceCount;
				BigInteger code = multiChoice / radix;
				multiChoice %= radix;
				SetChoices(code, schema, vars[i]);
			}
		}

		private bool IsPresent(JSType testCase, JSchema schema) 
		{
			JSType parent = (JSType) testCase.Parent;
			while(parent != null && !(parent is JSVariant)) 
			{
				// For a DMF schema, the schema root counts as present whatever is chosen.
				if (schema.IsDMF && testCase == schema.JMFType)
					return true;	// Special case kludge:  if this is a key of a variant, it's always present.
				testCase = parent;
				parent = (JSType) testCase.Parent;
            }

            if(parent == null) return true;
			// A field is present only if every enclosing variant chose the case that contains it.
			if(this.choiceCodes[((JSVariant) parent).Index] != testCase.SiblingPosition)
			{
				return false;
			}
			return IsPresent(parent, schema);
		}

		internal static BigInteger 
			GetMultiChoice(int [] choices, JSchema schema) 
		{
			if(choices == null || choices.Length == 0) return BigInteger.Zero;
			JSType root = (JSType) schema.JMFType;
			JSVariant variant = root as JSVariant;
			JSTuple tuple = root as JSTuple;
			// The root is either a variant or a tuple
            BigInteger k = BigInteger.Zero;
			if(variant != null) 
			{
				k = GetMultiChoice(choices, schema, variant);
			} 
			else if (tuple != null) 
			{
				k = GetMultiChoice(
					choices, schema, tuple.DominatedVariants);
			}
			return k;
		}

		/// <summary>
		/// This is the inverse of SetChoices: the counts of the earlier cases are added, plus the
		/// encoded choices of the dominated variants.
		/// </summary>
		private static BigInteger GetMultiChoice(int [] choices, JSchema schema, 
			JSVariant var) 
		{
			int choice = choices[var.Index];
			if(choice == -1) 
			{
				throw new JMFUninitializedAccessException(
					schema.GetPathName(var));
			}
            BigInteger multiChoice = BigInteger.Zero;
			for(int i = 0; i < choice; i++) 
			{
				multiChoice += var.GetCase(i).MultiChoiceCount;
			}
			JSVariant[] dominated = var.GetDominatedVariants(choice);
			if(dominated == null) 
			{
				// We are at the end of a path
				return multiChoice;
			} 
			else 
			{
				// We are not at the end of a path, so we must recurse.
				multiChoice += 
					GetMultiChoice(choices, schema, dominated);
				return multiChoice;
			}
		}

		private static BigInteger GetMultiChoice(int [] choices, JSchema schema, 
			JSVariant [] vars) 
		{
            BigInteger multiChoice = BigInteger.Zero;
			for(int i = 0; i < vars.Length; i++) 
			{
				// Horner-style combining, the exact inverse of the mixed-radix decode in
				// SetChoices.
				multiChoice = multiChoice * vars[i].MultiChoiceCount + 
					GetMultiChoice(choices, schema, vars[i]);
			}
			return multiChoice;
		}

		/// <summary>
		/// </summary>
		public sealed class Remap
		{
			/// <summary>
			/// Index in Datagram from which to start accessing an element or
			/// the integer for a containee is present. If this variable is
			/// negative, then the element which is addressed does not exist.
			/// </summary>
			public int offsetIndex;
			/// <summary>
			/// If fixed length field this is the amount to add to the current
			/// index.
			/// </summary>
			public int fixedIncr;
			/// <summary>
			/// Tells whether the field is varying or not
			/// </summary>
			public bool varying;

			/// <summary>
			/// </summary>
			internal Remap(int offsetIndex, int fixedIncr, bool varying)
			{
				this.offsetIndex = offsetIndex;
				this.fixedIncr = fixedIncr;
				this.varying = varying;
			}
		}
	}
}
