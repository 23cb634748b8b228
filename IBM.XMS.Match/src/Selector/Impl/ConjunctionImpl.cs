using System;
using System.Text;
using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
	//------------------------------------------------------------------------------
	// Implements Conjunction.
	//------------------------------------------------------------------------------
	internal sealed class ConjunctionImpl : IConjunction
	{
		/// <summary>
		/// Filled only by Organize; null until then, which ToString reports as "unknown".
		/// </summary>
		public ISimpleTest[] simpleTests ;
		public ISelector residual ;
		public bool alwaysTrue;

		// temporary collections
		ArrayList tmpSimpleTests = new ArrayList();
		ArrayList tmpResidual    = new ArrayList();


		//----------------------------------------------------------------------------
		// Constructor method
		//-----------------------------------------------------------------------------
		public ConjunctionImpl(ISimpleTest simple)
		{
			tmpSimpleTests.Add(simple);
		}

		public ConjunctionImpl(ISelector resid)
		{
			tmpResidual.Add(resid);
		}

		public ConjunctionImpl()
		{
			alwaysTrue = true;
		}

		//------------------------------------------------------------------------------
		// Accessor methods
		//-------------------------------------------------------------------------------
		public ISimpleTest[] SimpleTests
		{
			get {
				return simpleTests ;
			}
		}

		public ISelector Residual
		{
			get {
				return residual;
			}
		}

		//------------------------------------------------------------------------------
		// Comparison methods
		//------------------------------------------------------------------------------

		//------------------------------------------------------------------------------
		// Method And
		// 
		// <p>And the specified simple test or message/jms selector with this conjunction
		// creating a new conjunction if there is not already an existing simple test of
		// the same identifier and anding the values if there is.
		// 
		// @param newTest the new simple test to be anded to this conjunction
		//-------------------------------------------------------------------------------
		public bool And(ISimpleTest newTest)
		{
			// Tests are merged per identifier name, so at most one simple test per identifier is
			// kept; a false return from Combine means the merged ranges cannot both hold.
			for (int i=0; i < tmpSimpleTests.Count; i++)
			{
				ISimpleTest t = (ISimpleTest)tmpSimpleTests[i];
				if (t.Identifier.Name.Equals(newTest.Identifier.Name))
					return t.Combine(newTest);
			}
            
			tmpSimpleTests.Add(newTest);
			alwaysTrue = false;
			return true;
		}//And() method

		public void And(ISelector newResid)
		{
			tmpResidual.Add(newResid);
			alwaysTrue = false;
		}
		//--------------------------------------------------------------------------
		// Organize method
		//
		// <p>Organizes simple tests in a conjunction prior to indexing. Currently this
		// means sorting the tests by the order of identifiers in the selector and if
		// required, not performing any indexing on test against the second identifier in
		// an "a = b" test.
		//-------------------------------------------------------------------------------
		public bool Organize()
		{
			IList[] equatedIds = null;

			// First deal with the residual. This leaves equatedIds containing
			// identifiers that equal a literal.
			if (tmpResidual.Count > 0)
			{
				equatedIds = FindEquatedIdentifiers();
			
				// Each pass may find new identifier = literal pairs, which can enable further
				// substitution, so reduction repeats until no new pairs appear or the residual
				// empties.
				while (equatedIds != null && tmpResidual.Count > 0)
				{
					equatedIds = ReduceResidual(equatedIds);
			
					// An empty array signals that the conjunction can never be true; a null result
					// means nothing new was found and the loop stops.
					if (equatedIds != null && equatedIds.Length == 0)
					{
						return false;
					}
				}
			}


			//----------------------------------------------------------------------
			// We need to make the remaining trees look at any additional ID = literal
			// expressions that were in the m/j selector. At the same time, if any
			// simple test ends up being merged with the residual, we need to drop it
			//----------------------------------------------------------------------
			int k = 0 ;

			while(k <tmpSimpleTests.Count)
			{
				// A test that sheds all its subtests into the residual is dropped; k advances only
				// on kept tests because RemoveAt shifts the rest down.
				if (((SimpleTestImpl)tmpSimpleTests[k]).ShedSubtests(tmpResidual))
					k ++ ;
				else
					tmpSimpleTests.RemoveAt(k);
			}

			//-------------------------------------------------------------------
			// Order tests by the order of identifiers in the selector. We use a
			// simple bubble sort instead of array sort, coz we're working with
			// Collection framework.
			//-------------------------------------------------------------------
			for (int i = 0 ; i < tmpSimpleTests.Count-1; i++)
			{
				for (int j = i+1; j < tmpSimpleTests.Count ; j++)
				{
					ISimpleTest tmpTest = (ISimpleTest)tmpSimpleTests[i];
					ISimpleTest newTest = (ISimpleTest)tmpSimpleTests[j];

					// Sorts by the identifier's ordinal position so tests are indexed in selector
					// order; two tests on the same position should already have been merged by
					// And, so a tie throws.
					if (newTest.Identifier.OrdinalPosition < tmpTest.Identifier.OrdinalPosition)
					{
						tmpSimpleTests[j] = tmpTest;
						tmpSimpleTests[i] = newTest;
					}
					else if (newTest.Identifier.OrdinalPosition == tmpTest.Identifier.OrdinalPosition)
						throw new InvalidOperationException();
				}
			}
			
			simpleTests = (ISimpleTest[]) tmpSimpleTests.ToArray(typeof(ISimpleTest));

			//----------------------------------------------------------------------
			// Forget about it. It was a temporary object which must not be available
			// for future reference
			//----------------------------------------------------------------------
			tmpSimpleTests = null ;

			//--------------------------------------------------------------------------
			// Turn the residual things back into a tree and if there are no templates
			// attached, prune the whole tree.
			//---------------------------------------------------------------------------
			for (int i = 0; i < tmpResidual.Count; i++)
			{
				// Rebuilds the leftover residual as a left-nested AND chain, e.g. r1, r2, r3
				// becomes (r1 AND r2) AND r3.
				if (residual == null)
					residual = (ISelector) tmpResidual[i];
				else
					residual = new OperatorImpl(Operator_Fields.AND, residual, (ISelector)tmpResidual[i]);
			}

			//--------------------------------------------------------------------------
			// Set the reference to the residual and judge if the tree has
			// been pruned. In addition get back the temporary collection.
			//---------------------------------------------------------------------------
			tmpResidual = null ;

			// Recomputed here because shedding and reduction may have removed every test and
			// residual term.
			alwaysTrue = simpleTests.Length == 0 && residual == null;
			return true;
		}

		//--------------------------------------------------------------------------
		// FindEquatedIdentifiers method
		//
		// <p>Finds expressions of the form "x = literal" in an AND of simple
		// tests in a prunable message/jms selector structure and provides the
		// identifier and value for each one.
		//--------------------------------------------------------------------------
		private IList[] FindEquatedIdentifiers()
		{
			IList[] retn = null;
			for (int t = 0; t < tmpSimpleTests.Count; t++)
			{
				ISimpleTest member = (ISimpleTest)tmpSimpleTests[t];

				// Boolean tests are recorded with a null value; substituting them yields a literal
				// of null.
				if (member.Kind == SimpleTest_Fields.BOOLEAN)
				{
					if (retn == null)
						retn = new IList[]{new ArrayList(), new ArrayList()};
					retn[0].Add(member.Identifier.Name);
					retn[1].Add(null);
				}
				else
				{
					object val = member.Value;
					if (val != null)
					{
						if (retn == null)
							retn = new IList[]{new ArrayList(), new ArrayList()};
						retn[0].Add(member.Identifier.Name);
						retn[1].Add(val);
					}
				}
			}
			return retn;
		}


		//--------------------------------------------------------------------------
		// ReduceResidual method
		//
		// <p>Reduces a m/j residual before indexing, by substituting literals
		// for equated identifiers, and moving residuals that are simple tests into
		// the pruned part of the tree (or evaluating them, if they are constants).
		// Returns a list of equated pairs found in the process.
		//--------------------------------------------------------------------------
		private IList[] ReduceResidual(IList[] equatedIds)
		{
			IList[] retn = null;

			int pos = 0;
			while (pos < tmpResidual.Count)
			{
				IOperator orig = (IOperator) tmpResidual[pos];
                
				IOperator mod = Substitute(orig, equatedIds);
				// Terms that still reference identifiers but are not simple stay in the residual
				// unchanged except for substitution.
				if (mod.NumIds > 0 && !Matching.IsSimple(mod))
                {
					tmpResidual[pos++] = mod;
                }
				else if (mod.NumIds == 1)
				{
					// Change form where possible, to something supported by the
					// MatchTarget indexing code.
					ISelector dnf = Matching.Transformer.DNF(mod);
					// An OR in disjunctive form cannot become one simple test, so the term stays
					// in the residual.
					if (dnf is IOperator && ((IOperator)dnf).Op == Operator_Fields.OR)
						tmpResidual[pos++] = mod;
					else
					{
						ISimpleTest member = new SimpleTestImpl(dnf);
						// And may merge into an existing test on the same identifier; a
						// contradiction there makes the whole conjunction false.
						if (!this.And(member))
							return new IList[0] ;

						tmpResidual.RemoveAt(pos);
						if (member.Kind == SimpleTest_Fields.BOOLEAN)
						{
							if (retn == null)
								retn = new IList[]{new ArrayList(), new ArrayList()};
							retn[0].Add(member.Identifier.Name);
							retn[1].Add(null);
						}
						else
						{
							Object val = member.Value;
							if (val != null)
							{
								if (retn == null)
									retn = new IList[]{new ArrayList(), new ArrayList()};
								retn[0].Add(member.Identifier.Name);
								retn[1].Add(val);
							}
						}
					}
				}
				else
				{
					// With no identifiers left the term is constant; false or unknown makes the
					// conjunction always false, while true lets it be dropped.
					Object val = Matching.Evaluator.Eval(mod) ;

					if (val == null || ((bool) val) == false)
						return new IList[0];

					tmpResidual.RemoveAt(pos);
				}
			}
			return retn;
		}


		//--------------------------------------------------------------------------
		// Substitute method
		//
		// <p>Performs a substitution of literals for equated identifiers in an
		// operator tree. If no substitutions are made, returns the same tree
		// that was passed in.
		//
		// @param oper a Operator root node
		// @param equatedIds expected to be <code>IList[]</code> with two
		//        parallel entries, the first listing equated identifiers and
		//        the second listing the literal value of each identifier.
		//        Should not be <code>null</code>.
		// @return operator tree with substituted literal values
		//--------------------------------------------------------------------------
        private static IOperator Substitute(IOperator oper, IList[] equatedIds)
        {
			ISelector opnd0 = oper.Operands[0];
			ISelector opnd1 = oper.Operands.Length == 1 ? null : oper.Operands[1];
			
			// NOTE: all literals are checked; if no substitutions required,
			// then we just return the original (unmodified) operator. Also,
			// none of the operators substituted for currently have more than
			// two arguments.
			if (opnd0 is Identifier)
				opnd0 = Substitute((Identifier)opnd0, equatedIds);
			else if (opnd0 is IOperator)
				opnd0 = Substitute((IOperator)opnd0, equatedIds);
			if (opnd0 == null)
				return null;    // found a literal that error'ed when creating the literal - so the selector is false
			if (opnd1 != null)
			{
				if (opnd1 is Identifier)
					opnd1 = Substitute((Identifier)opnd1, equatedIds);
				else if (opnd1 is IOperator)
					opnd1 = Substitute((IOperator)opnd1, equatedIds);
				if (opnd1 == null)
					return null;    // found a literal that error'ed when creating the literal - so the selector is false
			}

			// Returning the same instance when nothing changed lets callers cheaply keep the
			// original tree.
			if (opnd0 == oper.Operands[0])
			{
				// nothing changed
				if (opnd1 == null || opnd1 == oper.Operands[1]) {
					// nothing changed
					return oper;
				}
			}

			// see if we're dealing with a special object. Right now, the only special
			// object is the LikeOperatorImpl, which also keeps track of the original
			// string that was used during the object construction.
			if (oper is ILikeOperator) {
				// LIKE operators are rebuilt with their compiled pattern and escape settings,
				// which a plain OperatorImpl would lose.
				LikeOperatorImpl like = (LikeOperatorImpl)oper;
				return new LikeOperatorImpl(like.Op, opnd0, like.InternalPattern, like.Pattern, like.Escaped, like.Escape);
			}
			else if (opnd1 != null)
				return new OperatorImpl(oper.Op, opnd0, opnd1);
			else
				return new OperatorImpl(oper.Op, opnd0);
		}//Substitute method

		//--------------------------------------------------------------------------
		// Substitute method
		//
		// <p>Performs a substitution of literals for equated identifiers in an
		// identifier node. If no substitutions are made, returns the same
		// identifier node that was passed in.
		//
		// @param id a Identifier expression
		// @param equatedIds expected to be IList[] with two
		//        parallel entries, the first listing equated identifiers and
		//        the second listing the literal value of each identifier.
		//        Should not be <code>null</code>.
		//
		// @return literal or identifier node corresponding to the input
		//--------------------------------------------------------------------------
		private static ISelector Substitute(Identifier id, IList[] equatedIds)
		{
			for (int c=0; c < equatedIds[0].Count; c++)
			{
				if (id.Name.Equals(equatedIds[0][c]))
					return new LiteralImpl(equatedIds[1][c]);
			}
			return id;
		}//Substitue method

		// @see java.lang.Object#toString
		public override String ToString()
		{
			if (simpleTests == null)
				return "unknown";
			if (alwaysTrue)
				return "true";
			StringBuilder buf = new StringBuilder();
			String sep = "";
			for (int i = 0; i < simpleTests.Length; i++)
			{
				buf.Append(sep).Append(simpleTests[i]) ;
				sep = " AND ";
			}
			if (residual != null)
				buf.Append(sep).Append(residual);
			return buf.ToString();
		}
	}//ConjunctionImpl class
}//Package
