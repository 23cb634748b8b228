using System;

using IBM.XMS.Util;

namespace IBM.XMS.Match.Selector.Impl
{
    //-----------------------------------------------------------------------------
    // Implements the general Matcher/JMS Selector functions.
    //-----------------------------------------------------------------------------
    internal sealed class EvaluatorImpl: IEvaluator
    {
		/// <summary>
		/// Numeric ranks used for promotion: the larger rank of two operands wins, so byte and
		/// short are widened to int arithmetic.
		/// </summary>
		private const int BYTE    = -2;
		private const int SHORT   = -1;
		private const int INT     =  0;
		private const int LONG    =  1;
		private const int FLOAT    =  2;
		private const int DOUBLE     =  3;

		//------------------------------------------------------------------------------
		// Eval method - evaluates a selector
		//  
		// <p>Evaluates a message/jms selector or expression (passed in as an
		// ISelector) against a match target (passed in as an IMatchSpaceKey).
		//
		// @param sel an selector that has been parsed by the parser
		// @param msg a message being tested for filtering by <code>sel</code>
		// @param cache used to store/lookup intermediate expression values
		// @return type corresponding to the Java type that the selector has
		//         been evaluated to, such as <code>int</code> or a
		//         <code>JMSException</code>
		//------------------------------------------------------------------------------
		public Object Eval(ISelector sel, IMatchSpaceKey msg, IEvalCache cache, bool permissive)
		{
			if (sel.Type == ISelector_Fields.INVALID)
				throw new ArgumentException();

			// A UniqueId of zero means the expression is not shared, so it is neither looked up in
			// nor saved to the cache.
			if (sel.UniqueId != 0)
			{
				Object cv = cache.GetExprValue(sel.UniqueId);
				// A cached null is indistinguishable from a miss, so unknown results are
				// recomputed each time.
				if (cv != null)
					return cv;
			}

			Object val = EvalInternal(sel, msg, cache,permissive);

			if (sel.UniqueId != 0)
				cache.SaveExprValue(sel.UniqueId, val);

			return val;
		}//Eval

		//------------------------------------------------------------------------------
		// Eval method - evaluates a selector
		//  
		// <p>Evaluates a non-prunable message/jms selector (passed in as an
		// ISelector) or expression. This method should not be called
		// from external applications.
		//
		// @param sel an selector that has been parsed by the jms selector parser
		// @return type corresponding to the Java type that the selector has
		//         been evaluated to, such as <code>int</code> or a
		//         <code>XMSException</code>
		//------------------------------------------------------------------------------
		public Object Eval(ISelector sel)
		{
			try
			{
				return Eval(sel, MatchSpaceKey_Fields.DUMMY, EvalCache_Fields.DUMMY, false);
			}
			catch (BadMessageFormatMatchingException e)
			{
				// Since the dummy message is empty, this can't happen.
				FFDCFilter.ProcessException(e, "IBM.XMS.Match.Selector.Impl.IEvaluator.Eval", "XMS_MATCH_3", sel);
				throw new InvalidOperationException();
			}
		}//Eval

		//-------------------------------------------------------------------------------
		// EvalInternal method
		//
		// <p>Helper method that is set up so that Eval can always decide whether to
		// evaluate a selector or simply check the evaluation cache for one of
		// an expression's operands.
		//
		// @return type corresponding the Java type that the selector has been
		//         evaluated to, such as <code>int</code> or a
		//         <code>JMSException</code>
		//
		// @param sel an selector that has been parsed the jms selector parser
		// @param bind message being tested for filtering by <code>sel</code>
		//--------------------------------------------------------------------------------
		private Object EvalInternal(ISelector sel, IMatchSpaceKey bind, IEvalCache cache,bool permissive)
		{
			// ILiteral to hold  a literal value, Identifier holds a identifier value, 
			// IOperator to hold an operator which in turn can hold one or more operands
			//---------------------------------------------------------------------------------
			if (sel is ILiteral)  
				return ((ILiteral)sel).Value;

			if (sel is Identifier) 
            {
				Identifier id = (Identifier)sel;
				// For property selector, get the value based on type
				if (permissive && id.Type != IIdentifier_Fields.UNTYPED)
				{
					Object val = bind.GetIdentifierValue(id, true);
					if (val == null)
						return null;

					switch(id.Type)
					{
						case IIdentifier_Fields.NUMERIC:
							if (val is System.ValueType)
								return val;
							else
								return CastToNumber(val);

						case IIdentifier_Fields.STRING:
							if (val is string)
								return val;
							else
								return val.ToString();

						case IIdentifier_Fields.BOOLEAN:
							if (val is bool)
								return val;
							else
								return CastToBoolean(val);
					}

					// This can never happen
					return null;
				}
				else
				{
					return bind.GetIdentifierValue(id, false);
				}
			}

			// When OPERAND returned is neither a ILiteral nor a Identifier
			//-----------------------------------------------------------------------
			IOperator oper = (IOperator)sel;
			// Operands are always evaluated strictly; permissive conversion happens here, per
			// operator, instead.
			Object val0 = Eval(oper.Operands[0], bind, cache,false);
			Object val1 = oper.Operands.Length == 1 ? null : Eval(oper.Operands[1], bind, cache,false);

			// now see what the operator was
			//----------------------------------------------------------------------
			switch(oper.Op)
			{
				case Operator_Fields.NOT:
					if (val0 is bool)
						return Not(val0);
					else if (permissive && val0 != null)
						return Not(CastToBoolean(val0));
					else
						return null;

				case Operator_Fields.NEG:
					if (!(val0 is System.ValueType))
					{
						if (permissive && val0 != null)
						{
							val0 = CastToNumber(val0);
							if (val0 == null)
								return null;
						}
						else
							return null;
					}
					return Neg((System.ValueType)val0);

				case Operator_Fields.IS:
					return (val0 == null);

				case Operator_Fields.LIKE:
				case Operator_Fields.NOTLIKE:
		                    
					if (!(val0 is string))
					{
						if (permissive && val0 != null)
							val0 = val0.ToString();
						else
							return null;
					}
                   
					Pattern pattern = ((LikeOperatorImpl)oper).InternalPattern;
					return pattern.Match((System.String)val0);

				case Operator_Fields.NE:
					return Not(Compare(val0, val1, false, permissive));

				case Operator_Fields.EQ:
					return Compare(val0, val1, false, permissive);

				case Operator_Fields.GT:
					// GT is LT with operands swapped, e.g. 5 > 3 is evaluated as 3 < 5.
					return Compare(val1, val0, true, permissive);

				case Operator_Fields.LT:
					return Compare(val0, val1, true, permissive);

				case Operator_Fields.GE:
					// GE is NOT LT and LE is NOT of the swapped LT; since Not keeps null, an
					// unknown comparison stays unknown.
					return Not(Compare(val0, val1, true, permissive));

				case Operator_Fields.LE:
					return Not(Compare(val1, val0, true, permissive));

				case Operator_Fields.ADD:
				case Operator_Fields.SUB:
				case Operator_Fields.MULT:
				case Operator_Fields.DIV:
					return PromoteAndEvaluate(oper.Op, val0, val1, permissive);

				case Operator_Fields.AND:
				case Operator_Fields.OR:

					// Note that logical operations are not short-circuited -
					// getting at the values of both operands allows us to determine
					// that a false can never become a true as the message is updated.
					if (!(val0 is bool))
						if (permissive && val0 != null)
							val0 = CastToBoolean(val0);

					if (!(val1 is bool))
						if (permissive && val1 != null)
							val1 = CastToBoolean(val1);

					return (oper.Op == Operator_Fields.AND) ? And(val0, val1) : Or(val0, val1);
			}//switch

			// Can never happen
			throw new InvalidOperationException();
		}//EvalInternal method

		static ValueType CastToNumber(Object val)
		{
			if (!(val is string))
				return null;

			String s = (string)val;
			if (s.Length == 0)
				return null;
			ValueType v;
			try
			{
				// A trailing type letter selects the parse, e.g. "12L" parses as long 12 and
				// "1.5f" as float; without one, "7" is a long and "7.5" falls back to double.
				switch(s[s.Length-1]) {
					case 'l': case 'L':
						s = s.Substring(0, s.Length-1);
						v = long.Parse(s);
						break;
					case 'f':
					case 'F':
						s = s.Substring(0, s.Length-1);
						v = float.Parse(s);
						break;
					case 'd':
					case 'D':
						s = s.Substring(0, s.Length-1);
						v = double.Parse(s);
						break;
					default:
						try
						{
							v = long.Parse(s);
						}
						catch (FormatException)
						{
							v = double.Parse(s);
						}
						catch (OverflowException)
						{
							v = double.Parse(s);
						}
						break;
				}

			}
			catch(System.FormatException)
			{
				v = null;
			}
			return v;
		}

		static Object CastToBoolean(Object val)
		{
			if (!(val is string))
				return null;

			String s = (string)val;
			// Matching ignores case, so "TRUE" and "False" convert while "yes" gives null.
			if (s.ToUpper().Equals("true".ToUpper()))
				return true;

			if (s.ToUpper().Equals("false".ToUpper()))
				return false;

			return null;
		}

		static Object Compare(Object val0, Object val1, bool lessThan, bool permissive)
		{
			// Some types cannot be compared for less-than.

			int t0 = val0 is bool ?  1 :
				val0 is System.ValueType  ?  0 :
				val0 is string ?  2 :
				val0 is System.Runtime.Serialization.ISerializable ?  3 : 4;

			int t1 = val1 is bool ?  1 :
				val1 is System.ValueType ?  0 :
				val1 is string ?  2 :
				val1 is System.Runtime.Serialization.ISerializable ?  3 : 4;

			if (t0 > 3 || t1 > 3)
				return null;

			int typeIndex = t0*4 + t1;

			if (permissive) 
			{
				switch(typeIndex)
				{
					case  0:            // num vs. num
					case  5:            // bool vs. bool
					case 10:            // string vs. string
					case 15:            // serializable vs. serializable
						break;
					case  2:            // num vs. string
						val1 = CastToNumber(val1);
						if (val1 == null)
							return null;
						typeIndex = 0;     // num vs. num
						break;
					case  6:            // bool vs. string
						val1 = CastToBoolean(val1);
						if (val1 == null)
							return null;
						typeIndex = 5;     // bool vs. bool
						break;

					case  8:            // string vs. num
						val0 = CastToNumber(val0);
						if (val0 == null)
							return null;
						typeIndex = 0;     // num vs. num
						break;
					case  9:            // string vs. bool
						val0 = CastToBoolean(val0);
						if (val0 == null)
							return null;
						typeIndex = 5;     // bool vs. bool
						break;

 					default:
						return null;
				}
			}

			switch(typeIndex)
			{
				case  0:
					Int32 cres = Compare((System.ValueType)val0, (System.ValueType)val1);
					return lessThan ? (cres < 0) : (cres == 0);
                
				case  5:            // case equate bools, strings, serializable, and lists
				case 10:
				case 15:
					// Bools, strings and serializables support only equality; asking for less-than
					// on them yields unknown.
					return lessThan ? null : (object)val0.Equals(val1);

				default:
					return null;    // falls thru for incomparable types
			}//switch
		}

		static Object PromoteAndEvaluate(int op, Object val0, Object val1, bool permissive)
		{
			// We have to perform some minimal type coercion before calling EvaluatorImpl.plus.
			if (!(val0 is System.ValueType))
			{
				if (permissive && val0 != null)
				{
					val0 = CastToNumber(val0);
				}
				else
					return null;
			}
			if (!(val1 is System.ValueType))
			{
				if (permissive && val1 != null)
				{
					val1 = CastToNumber(val1);
				}
				else
					return null;
			}
			// A string that failed number conversion leaves a null operand, making the arithmetic
			// result unknown.
			if (val0 == null || val1 == null) return null;

			switch(op)
			{
				case Operator_Fields.ADD:   return Plus((System.ValueType)val0, (System.ValueType)val1);
				case Operator_Fields.SUB:   return Minus((System.ValueType)val0, (System.ValueType)val1);
				case Operator_Fields.MULT:  return Times((System.ValueType)val0, (System.ValueType)val1);
				case Operator_Fields.DIV:   return Div((System.ValueType)val0, (System.ValueType)val1);
			}
			throw new InvalidOperationException();
		}

		//---------------------------------------------------------------------------
		// Specialized Operator implementations
		//---------------------------------------------------------------------------
		private static readonly Object[][] andTable = new Object[][] { 
			new Object[] { true,  false, null},  // operand0 = true 
			new Object[] {false,  false, false},  // operand0 = false 
			new Object[] { null,  false, null}   //operand0 = null 
		};
        
		private static readonly Object[][] orTable = new Object[][] { 
			new Object[] { true,  true, true},  // operand0 = true 
			new Object[] { true, false, null},  // operand0 = false 
			new Object[] { true,  null, null}   //operand0 = null
		};

		//------------------------------------------------------------------------
		// And method
		//
		// <p>Provides the truth table for the message/jms selector <code>AND</code>
		// operation.
		//------------------------------------------------------------------------
		public static Object And(Object a, Object b)
		{
			return andTable[ttIndex(a)][ttIndex(b)];
		}

		//------------------------------------------------------------------------
		// Or method
		//
		// <p>Provides the truth table for the message/jms selector <code>OR</code>
		// operation.
		//------------------------------------------------------------------------
		public static Object Or(Object a, Object b)
		{
			return orTable[ttIndex(a)][ttIndex(b)];
		}

		//------------------------------------------------------------------------
		// ttIndex method
		//
		// <p>Given a value that might appear in a selector tree, this method
		// converts it into an index that can be used in a truth table.
		//
		// @returns an index corresponding to true, false, or unknown.
		// @param bVal a Boolean output from an evaluation computation in the
		//        message/jms selector tree
		//-------------------------------------------------------------------------
		public static int ttIndex(Object bVal)
		{
			int retval=2;	//Boolean.UNKNOWN;
			if (bVal != null)
			{
				if ((bool)bVal)
				{
					retval = 0;	//Boolean.TRUE;
				}
				else
				{
					retval = 1;	//Boolean.FALSE;
				}
			}
			return retval;
		}

		//------------------------------------------------------------------------
		// Not method
		//
		// <p>Provides the truth table for the message/jms selector <code>NOT</code>
		// operation.
		//-------------------------------------------------------------------------
		public static Object Not(Object bVal)
		{
			if (bVal == null)
				return null;

			if (bVal.Equals(true))
				return false;

			if (bVal.Equals(false))
				return true;

			return null;
		}//Not() method

		//------------------------------------------------------------------------
		// compare method
		//
		// <p>Compares two numbers, taking Java promotions into account.
		//-------------------------------------------------------------------------
		public static int Compare(System.ValueType a, System.ValueType b)
		{
			int ta = GetType(a);
			int tb = GetType(b);
			// Both operands are widened to the higher rank, e.g. int 2 against double 2.0 compares
			// as doubles and is equal.
			int type = ta >= tb ? ta : tb;

			switch(type) 
			{
				case INT:
					int ia =  System.Convert.ToInt32(a);
					int ib =  System.Convert.ToInt32(b);
					return ia < ib ? -1 : ia == ib ?  0 : 1;

				case LONG:
					long ja =  System.Convert.ToInt64(a);
					long jb =  System.Convert.ToInt64(b);
					return ja < jb ? -1 : ja == jb ?  0 : 1;

				case FLOAT:
					float fa =  System.Convert.ToSingle(a);
					float fb =  System.Convert.ToSingle(b);
					return fa < fb ? -1 : fa == fb ?  0 : 1;

				case DOUBLE:
					double da =  System.Convert.ToDouble(a);
					double db =  System.Convert.ToDouble(b);
					return da < db ? -1 : da == db ?  0 : 1;

				default:
					throw new InvalidOperationException();
			}
		}//compare method

		public static int GetType(System.ValueType val)
		{
			if (val is System.Int32) return INT;
			if (val is System.Int64) return LONG;
			if (val is System.Int16) return INT;
			if (val is System.Byte) return INT;
			if (val is System.SByte) return INT;
			if (val is System.Double) return DOUBLE;
			if (val is System.Single) return FLOAT;
			throw new System.ArgumentException("Expected numeric type, but found "+val.GetType());
		}

		static System.ValueType Neg(System.ValueType n)
		{
			switch(GetType(n)) 
			{
				case INT:
					return -System.Convert.ToInt32(n);
				case LONG:
					return -System.Convert.ToInt64(n);
				case FLOAT:
					return -System.Convert.ToSingle(n);
				case DOUBLE:
					return -System.Convert.ToDouble(n);
				default:
					throw new InvalidOperationException();
			}
		}

		static System.ValueType Plus(System.ValueType a, System.ValueType b)
		{
			int ta = GetType(a);
			int tb = GetType(b);
			int type = ta >= tb ? ta : tb;

			switch(type) 
			{
				case INT:
					return System.Convert.ToInt32(a) + System.Convert.ToInt32(b);
				case LONG:
					return System.Convert.ToInt64(a) + System.Convert.ToInt64(b);
				case FLOAT:
					return System.Convert.ToSingle(a) + System.Convert.ToSingle(b);
				case DOUBLE:
					return System.Convert.ToDouble(a) + System.Convert.ToDouble(b);
				default:
					throw new InvalidOperationException();
			}
		}

		static System.ValueType Times(System.ValueType a, System.ValueType b)
		{
			int ta = GetType(a);
			int tb = GetType(b);
			int type = ta >= tb ? ta : tb;

			switch(type) 
			{
				case INT:
					return System.Convert.ToInt32(a) * System.Convert.ToInt32(b);
				case LONG:
					return System.Convert.ToInt64(a) * System.Convert.ToInt64(b);
				case FLOAT:
					return System.Convert.ToSingle(a) * System.Convert.ToSingle(b);
				case DOUBLE:
					return System.Convert.ToDouble(a) * System.Convert.ToDouble(b);
				default:
					throw new InvalidOperationException();
			}
		}

		static System.ValueType Minus(System.ValueType a, System.ValueType b)
		{
			int ta = GetType(a);
			int tb = GetType(b);
			int type = ta >= tb ? ta : tb;

			switch(type) 
			{
				case INT:
					return System.Convert.ToInt32(a) - System.Convert.ToInt32(b);
				case LONG:
					return System.Convert.ToInt64(a) - System.Convert.ToInt64(b);
				case FLOAT:
					return System.Convert.ToSingle(a) - System.Convert.ToSingle(b);
				case DOUBLE:
					return System.Convert.ToDouble(a) - System.Convert.ToDouble(b);
				default:
					throw new InvalidOperationException();
			}
		}

		static System.ValueType Div(System.ValueType a, System.ValueType b)
		{
			int ta = GetType(a);
			int tb = GetType(b);
			int type = ta >= tb ? ta : tb;

			switch(type) 
			{
				case INT:
					// Integer division by zero throws DivideByZeroException; float and double
					// division gives infinity or NaN instead.
					return System.Convert.ToInt32(a) / System.Convert.ToInt32(b);
				case LONG:
					return System.Convert.ToInt64(a) / System.Convert.ToInt64(b);
				case FLOAT:
					return System.Convert.ToSingle(a) / System.Convert.ToSingle(b);
				case DOUBLE:
					return System.Convert.ToDouble(a) / System.Convert.ToDouble(b);
				default:
					throw new InvalidOperationException();
			}
		}

		// Defines the same hashcode for any value possible in this Evaluator. In
		// particular, the same hashcode will be defined for any two numbers that
		// would compare equal under this evaluator.
		public static int Hash(Object val)
		{
			int hc;
			if (val is System.ValueType && !(val is bool))
			{
				long v;
				// Whole-valued floats hash as their long value, so 3.0 and 3 give the same hash;
				// other values hash their raw double bits.
				if (GetType((System.ValueType)val) > LONG)
				{
					double dv = System.Convert.ToDouble((System.ValueType)val);
					v = (long)dv;
					if (dv != v)
						v = System.BitConverter.ToInt64(System.BitConverter.GetBytes(dv), 0);
				}
				else
					v = System.Convert.ToInt64((System.ValueType)val);
            
				hc = (int)(v ^ (v >> 32));
			}
			else
				hc = val.GetHashCode();
        
			return hc;
		}

		// Defines an equality function for Objects that supports implicit
		// numeric conversion.
		public static bool Equals(Object a, Object b)
		{
			return (a is System.ValueType && !(a is bool)) ? 
				(b is System.ValueType && !(b is bool) && Compare((System.ValueType)a, (System.ValueType)b) == 0) :
				a.Equals(b);
		}
    }//evaluator class
}
