using System;
using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
	/// <summary> Simple tests in the selector language come in two flavors:
	/// Named clause form, used in matching code.
	/// Boolean operator tree form, for benefit of "ToString".
	/// </summary>
	internal sealed class SimpleTestImpl : SimpleTestConstants, ISimpleTest
	{
		/// <summary>
		/// Ops LT and LE set the upper bound and ops GT and GE set the lower one. Only GE and LE
		/// mark the bound inclusive. The other bound is left as it was.
		/// </summary>
		private void  RecordNumericComparison(int op, System.ValueType testValue)
		{

			kind = SimpleTestConstants.NUMERIC;
			switch (op)
			{
				case Operator_Fields.LT:
					upper = testValue;
					break;
			
				case Operator_Fields.GT:
					lower = testValue;
					break;
			
				case Operator_Fields.LE:
					upper = testValue;
					upIncl = true;
					break;
			
				case Operator_Fields.GE:
					lower = testValue;
					lowIncl = true;
					break;

                default:
                    throw new ArgumentException();
			}
		}
		
		/// <summary> Attempt to make sense of <code>comparisonExpr</code>, by doing
		/// whatever algebraic transformations are necessary to get an identifier
		/// over on the left.
		/// 
		/// Replace expr with a new node created by this method. For some
		/// expressions this amounts to making it prettier. For arithmetic
		/// expressions we need to do some work.
		/// </summary>
		/// <param name="expr">A comparison to be simplified</param>
		/// <returns>A revised form for this comparison</returns>
		private static IOperator SimpleComparison(IOperator expr)
		{
			// Moves the side that holds identifiers to the left, inverting the op when the sides
			// are swapped.
			int op = expr.Op;
			ISelector left = expr.Operands[0];
			ISelector right = expr.Operands[1];
			
			// Simply swap the attribute and the value if necessary
			if (0 == left.NumIds)
			{
				ISelector temp = right;
				right = left;
				left = temp;
				op = InvertComparison(op);
			}
			// Peels off one operator per pass until the identifier stands alone, rebuilding right
			// with the mapped operator. For example, op(ADD(x, 5), 7) becomes op(x, SUB(7, 5)).
			while (!(left is Identifier))
			{
				IOperator operand = (IOperator) left;
				if (operand.Op == Operator_Fields.NEG)
				{
					op = InvertComparison(op);
					left = operand.Operands[0];
					right = new OperatorImpl(Operator_Fields.NEG, right);
					continue;
				}
				
				int operandOp2;
				ISelector arg;
				// When the constant is first, the mapping below still runs afterwards. For
				// example, op(SUB(5, x), 7) becomes inverted-op(x, ADD(NEG(7), 5)).
				if (0 == operand.Operands[0].NumIds)
				{
					
					// The first child of the dyad on the left is the static one,
					// so the identifier is in the second child. For subtraction
					// and division the comparison is inverted and the right side
					// adjusted before the children are swapped.
					switch (operand.Op)
					{
						
						case Operator_Fields.SUB:
							op = InvertComparison(op);
							right = new OperatorImpl(Operator_Fields.NEG, right);
							break;
						
						case Operator_Fields.DIV:
							op = InvertComparison(op);
							right = new OperatorImpl(Operator_Fields.DIV, new LiteralImpl(1), right);
							break;

                        case Operator_Fields.ADD:
                        case Operator_Fields.MULT:
                            break;
                        default:
                            throw new ArgumentException();
					}
					arg = operand.Operands[0];
					left = operand.Operands[1];
				}
				else
				{
					arg = operand.Operands[1];
					left = operand.Operands[0];
				}
				
				switch (operand.Op)
				{
					case Operator_Fields.ADD:
						operandOp2 = Operator_Fields.SUB;
						break;
					
					case Operator_Fields.MULT: 
						operandOp2 = Operator_Fields.DIV;
						break;
					
					case Operator_Fields.SUB: 
						operandOp2 = Operator_Fields.ADD;
						break;
					
					case Operator_Fields.DIV: 
						operandOp2 = Operator_Fields.MULT;
						break;
					
					default: 
						throw new ArgumentException();
				}
				right = new OperatorImpl(operandOp2, right, arg);
			}
			return new OperatorImpl(op, left, right);
		}
		
		/// <summary>
		/// Ops NE and EQ come back unchanged, GT and LT swap, and GE and LE swap. Any other op
		/// throws.
		/// </summary>
		private static int InvertComparison(int op)
		{
			switch (op)
			{
				
				case Operator_Fields.NE:
				case Operator_Fields.EQ:
					return op;
				
				
				case Operator_Fields.LT:
					return Operator_Fields.GT;
				
				
				case Operator_Fields.GT:
					return Operator_Fields.LT;
				
				
				case Operator_Fields.LE:
					return Operator_Fields.GE;
				
				
				case Operator_Fields.GE:
					return Operator_Fields.LE;
				
				
				default: 
					throw new ArgumentException();
			}
		}
		
		/// <summary> Take the two tests and try to combine into a single test. If that is not
		/// possible, return false.
		/// </summary>
		/// <param name="other">
		/// another test
		/// </param>
		/// <returns>
		/// true if this supports <code>other</code> and <code>other</code> can
		/// be discarded, else false.
		/// </returns>
		public bool Combine(ISimpleTest other)
		{
			
			// True means this test now covers other, so other can be dropped. Kind NOTNULL takes over
			// all of other's fields, kind STRINGOTH may append other's tests, and kind NUMERIC may narrow its
			// bounds. A NOTNULL other is accepted by kinds EQ, STRINGOTH and NUMERIC without any change.
			switch (kind)
			{
				
				case SimpleTestConstants.ID: 
				case SimpleTestConstants.NOTID: 
				case SimpleTestConstants.NULL: 
					// other must be same kind to combine
					return (this.kind == other.Kind);
				
				
				case SimpleTestConstants.EQ: 
					// well, it depends
					if (other.Kind == SimpleTestConstants.EQ)
					{
						return ( this.testValue.Equals(other.Value) );
					}
					if (other.Kind == SimpleTestConstants.STRINGOTH)
					{
						// True only when this string value passes every one of other's tests.
						return Selects((String) this.testValue, other.Tests);
					}
					return (other.Kind == SimpleTestConstants.NOTNULL);
				
				
				case SimpleTestConstants.NOTNULL: 
					Absorb(other);
					return true;
				
				
				case SimpleTestConstants.STRINGOTH: 
					if (other.Kind == SimpleTestConstants.STRINGOTH)
					{
						this.tests = Append(this.tests, other.Tests);
						return true;
					}
					if (other.Kind == SimpleTestConstants.EQ)
					{
						// If other's value passes all of this list, this test becomes a copy of
						// other.
						if (Selects((String) other.Value, this.tests))
						{
							Absorb(other);
							return true;
						}
						return false;
					}
					return (other.Kind == SimpleTestConstants.NOTNULL);
				
				
				case SimpleTestConstants.NUMERIC: 
					if (other.Kind == SimpleTestConstants.NUMERIC)
					{
						return CombineNumeric(other);
					}
					return (other.Kind == SimpleTestConstants.NOTNULL);

                default:
                    throw new ArgumentException();
				
			}
		}
		
		private void  Absorb(ISimpleTest other)
		{
			identifier = other.Identifier;
			kind = other.Kind;
			testValue = other.Value;
			tests = other.Tests;
			upper = other.Upper;
			lower = other.Lower;
			upIncl = other.UpIncl;
			lowIncl = other.LowIncl;
		}
		
		private ISelector[] Append(ISelector[] one, ISelector[] two)
		{
			ISelector[] newArr = new ISelector[one.Length + two.Length];
			Array.Copy(one, 0, newArr, 0, one.Length);
			Array.Copy(two, 0, newArr, one.Length, two.Length);
			return newArr;
		}
		
		private bool Selects(String testValue, ISelector[] tests)
		{
			// Each test is evaluated with every identifier reading as testValue. A null or false
			// result fails, and evaluation errors surface as InvalidOperationException.
			IMatchSpaceKey key = new OneIdentifierContext( testValue );
			IEvalCache cache = new IBM.XMS.Match.Impl.EvalCacheImpl();
			try
			{
				for (int i = 0; i < tests.Length; i++)
				{
					Object retval = Matching.Evaluator.Eval(tests[i], key, cache, false);
					if (retval == null  ||  (bool) retval == false)
					{
						return false;
					}
				}
				return true;
			}
			catch (BadMessageFormatMatchingException bmfe)
			{
				IBM.XMS.Util.FFDCFilter.ProcessException(bmfe, "IBM.XMS.Match.Selector.Impl.SimpleTestImpl.Selects",
                                                          "XMS_MATCH_5", this);
				throw new InvalidOperationException("Selects", bmfe);
			}
		}
		
		/// <summary>
		/// Intersects the two ranges: the smaller upper and the larger lower bound win, and on
		/// equal bounds the bound stays inclusive only if both are. For example, &gt;3 and &lt;=10
		/// combined with &gt;=3 and &lt;8 give &gt;3 and &lt;8.
		/// </summary>
		private bool CombineNumeric(ISimpleTest other)
		{
			
			// Find the tightest inclusive upper bound
			ValueType upper;
			bool upIncl;
			if (null == this.upper)
			{
				upper = other.Upper;
				upIncl = other.UpIncl;
			}
			else if (null == other.Upper)
			{
				upper = this.upper;
				upIncl = this.upIncl;
			}
			else
			{
				int comp = EvaluatorImpl.Compare(this.upper, other.Upper);
				if (comp < 0)
				{
					upper = this.upper;
					upIncl = this.upIncl;
				}
				else if (0 == comp)
				{
					upper = this.upper;
					upIncl = this.upIncl && other.UpIncl;
				}
				else
				{
					upper = other.Upper;
					upIncl = other.UpIncl;
				}
			}
			
			// Find the tightest inclusive lower bound
			bool lowIncl;
			ValueType lower;
			if (null == this.lower)
			{
				lower = other.Lower;
				lowIncl = other.LowIncl;
			}
			else if (null == other.Lower)
			{
				lower = this.lower;
				lowIncl = this.lowIncl;
			}
			else
			{
				int comp = EvaluatorImpl.Compare(this.lower, other.Lower);
				if (comp > 0)
				{
					lower = this.lower;
					lowIncl = this.lowIncl;
				}
				else if (0 == comp)
				{
					lower = this.lower;
					lowIncl = this.lowIncl && other.LowIncl;
				}
				else
				{
					lower = other.Lower;
					lowIncl = other.LowIncl;
				}
			}
			
			// If the bounds came out crossed, must add new
			// symtax higher up.
			if (lower != null && upper != null)
			{
				// Crossed bounds, or equal bounds that are not both inclusive, return false and
				// leave this test unchanged, since fields are only written below. Equal inclusive
				// bounds collapse to kind EQ, for example >=4 and <=4 become 4.
				int comp = EvaluatorImpl.Compare(lower, upper);
				if (comp > 0)
				{
					return false;
				}
				else if (0 == comp)
				{
					if (lowIncl && upIncl)
					{
						kind = SimpleTestConstants.EQ;
						testValue = upper;
						this.upper = this.lower = null;
						this.upIncl = this.lowIncl = false;
						return true;
					}
					return false;
				}
			}
			this.upper = upper;
			this.lower = lower;
			this.upIncl = upIncl;
			this.lowIncl = lowIncl;
			return true;
		}
		
		/// <summary> Convert this simple predicate to an expression.</summary>
		public override System.String ToString()
		{
			return ToSelector().ToString();
		}
		
		/// <see cref="ISimpleTest.ToSelector"/>
		public ISelector ToSelector()
		{
			// Rebuilds an operator tree from the stored kind. Kind ID returns the identifier object
			// itself.
			ISelector result;
			switch (kind)
			{
				
				case SimpleTestConstants.ID: 
					return identifier;

                case SimpleTestConstants.NOTID:
                    result = new OperatorImpl(Operator_Fields.NOT, identifier);
                    break;
				
				
				case SimpleTestConstants.NOTNULL: 
					result = new OperatorImpl(Operator_Fields.NOT, new OperatorImpl(Operator_Fields.IS, identifier));
					break;
				
				
				case SimpleTestConstants.NULL: 
					result = new OperatorImpl(Operator_Fields.IS, identifier);
					break;
				
				
				case SimpleTestConstants.EQ: 
					result = new OperatorImpl(Operator_Fields.EQ, identifier, new LiteralImpl(testValue));
					break;
				
				
				case SimpleTestConstants.STRINGOTH: 
					// The tests are chained left-deep under AND. An empty list yields null.
					ISelector accum = null;
					for (int i = 0; i < tests.Length; i++)
					{
						if (null == accum)
						{
							accum = tests[i];
						}
						else
						{
							accum = new OperatorImpl(Operator_Fields.AND, accum, tests[i]);
						}
					}
					result = accum;
					break;
				
				
				case SimpleTestConstants.NUMERIC: 
					// Kind NUMERIC holds at least one bound. One bound gives a single comparison, and
					// two bounds give two comparisons joined by AND.
					if (null == upper)
					{
						System.Diagnostics.Debug.Assert(null != lower);
						if (true == lowIncl)
						{
							result = new OperatorImpl(Operator_Fields.GE, identifier, new LiteralImpl(lower));
							break;
						}
						else
						{
							result = new OperatorImpl(Operator_Fields.GT, identifier, new LiteralImpl(lower));
							break;
						}
					}
					if (null == lower)
					{
						System.Diagnostics.Debug.Assert(null != upper);
						if (true == upIncl)
						{
							result = new OperatorImpl(Operator_Fields.LE, identifier, new LiteralImpl(upper));
							break;
						}
						else
						{
							result = new OperatorImpl(Operator_Fields.LT, identifier, new LiteralImpl(upper));
							break;
						}
					}
					result = new OperatorImpl(Operator_Fields.AND, new OperatorImpl(lowIncl?Operator_Fields.GE:Operator_Fields.GT , identifier, new LiteralImpl(lower)), new OperatorImpl(upIncl?Operator_Fields.LE:Operator_Fields.LT, identifier, new LiteralImpl(upper)));
					break;

                default:
                    throw new ArgumentException();
			}
			return result;
		}
		
		/// <summary>
		/// When decomposing the pieces, this simple test transfers the core test(s)
		/// to its argument list and the remaining ones to a list provided by the caller..
		/// </summary>
		/// <param name="residual">
		/// Appended with the subtests that are not part of the core test
		/// </param>
		/// <returns>
		/// <br>true</br> if the core test is present, else <br>false</br> if the core test
		/// is absent.
		/// </returns>
		internal bool ShedSubtests(IList residual)
		{
			// Only the first LIKE test without mid-clauses is kept as the core test, and every
			// other test goes to residual. When none is found, all tests go to residual, false is
			// returned and tests is left unchanged.
			if (kind != SimpleTestConstants.STRINGOTH)
			{
				// No restructuring necessary
				return true;
			}
			IOperator candidate = null;
			for (int i = 0; i < tests.Length; i++)
			{
				IOperator test = (IOperator)(tests[i]);
				if (null == candidate && test is LikeOperatorImpl && !((LikeOperatorImpl)test).InternalPattern.HasMidClauses)
				{
					candidate = test;
				}
				else
				{
					residual.Add(test);
				}
			}
			if (null == candidate)
			{
				return false;
			}
			tests = new ISelector[] {candidate};
			return true;
		}


        public object Value
        {
            get { return testValue; }
        }

        public int Kind
        {
            get { return kind; }
        }

        public System.ValueType Lower
        {
            get { return lower; }
        }

        public bool LowIncl
        {
            get { return lowIncl; }
        }

        public ISelector[] Tests
        {
            get { return tests; }
        }

        public bool UpIncl
        {
            get { return upIncl; }
        }

        public System.ValueType Upper
        {
            get { return upper; }
        }

        public Identifier Identifier
        {
            get { return identifier; }
        }

        public Identifier identifier;
        public int kind;
        public System.Object testValue;
        public ValueType lower = null;
        public bool lowIncl = false;
        public ISelector[] tests;
        public ValueType upper = null;
        public bool upIncl = false;

        
        /// <summary>
        /// Accepts an identifier or an operator over a single identifier. Any other shape throws
        /// ArgumentException or InvalidCastException.
        /// </summary>
        public SimpleTestImpl(ISelector sel)
        {
            if (sel is Identifier) 
            {
                identifier = (Identifier)sel; 
                kind = SimpleTestConstants.ID; 
            } 
            else if (sel is IOperator) 
            {
                IOperator oper = (IOperator)sel;
                switch (oper.Op) 
                {
                    case Operator_Fields.LIKE:
                    case Operator_Fields.NOTLIKE:
                        identifier = (Identifier)oper.Operands[0];
                        kind = SimpleTestConstants.STRINGOTH;
                        tests = new ISelector[] { sel };
                        break;
                    case Operator_Fields.NOT:
                        // NOT over an identifier gives kind NOTID. Over LIKE or NOTLIKE the whole
                        // expression is kept as a STRINGOTH list, and over IS it gives kind NOTNULL.
                        if (oper.Operands[0] is Identifier)
                        {
                            identifier = (Identifier)oper.Operands[0]; 
                            kind = SimpleTestConstants.NOTID; 
                        }  
                        else
                        {
                            IOperator inner = (IOperator)oper.Operands[0];
                            identifier = (Identifier)inner.Operands[0];
                            switch (inner.Op) 
                            {
                                case Operator_Fields.LIKE:
                                case Operator_Fields.NOTLIKE:
                                    kind = SimpleTestConstants.STRINGOTH;
                                    tests = new ISelector[] { sel };
                                    break;
                                case Operator_Fields.IS:
                                    kind = SimpleTestConstants.NOTNULL; 
                                    break;
                                default:
                                    throw new ArgumentException();
                            }
                        }
                        break;
                    case Operator_Fields.IS:
                        identifier = (Identifier)oper.Operands[0];
                        kind = SimpleTestConstants.NULL; 
                        break;
                    case Operator_Fields.NE:
                    case Operator_Fields.GT:
                    case Operator_Fields.LT:
                    case Operator_Fields.GE:
                    case Operator_Fields.LE:
                    case Operator_Fields.EQ:
                        // Normalised first so that operand 0 is the identifier, and the other side
                        // is then evaluated once. EQ keeps the value, a string keeps the whole
                        // comparison as a STRINGOTH list, and any other value becomes a bound.
                        oper = SimpleComparison(oper);
                        identifier = (Identifier)oper.Operands[0];
                        Object val = Matching.Evaluator.Eval(oper.Operands[1]);
                        if (oper.Op == Operator_Fields.EQ)
                        {
                            kind = SimpleTestConstants.EQ;
                            testValue = val;
                        }
                        else if (val is string)
                        {
                            kind = SimpleTestConstants.STRINGOTH;
                            tests = new ISelector[] { oper };
                        }
                        else
                        {
                            RecordNumericComparison(oper.Op, (ValueType)val);
                        }
                        break;
                    default:
                        throw new ArgumentException();
                }
            }
            else
            {
                throw new ArgumentException();
            }
		}

        /// <summary>
        /// Answers every identifier lookup with the same string, whatever the id and ignoreType.
        /// </summary>
        private sealed class OneIdentifierContext : IMatchSpaceKey
        {
            public object GetIdentifierValue( Identifier id, bool ignoreType )
            {
                return testValue;
            }
            internal String testValue;

            internal OneIdentifierContext(String testValue)
            {
                this.testValue = testValue;
            }
        }
	}
}
