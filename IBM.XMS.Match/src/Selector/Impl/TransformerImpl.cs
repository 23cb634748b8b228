using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
	internal sealed class TransformerImpl : ITransformer
	{
		public TransformerImpl()
		{
			// default ctor.
		}
		
		/// <summary>
		/// Replaces each Identifier with the resolver's result, recursing only into subtrees that
		/// contain identifiers. Operand types are recomputed after the children change.
		/// </summary>
		public ISelector Resolve(ISelector tree, IResolver resolver, IPositionAssigner positionAssigner)
		{
			if (tree is Identifier)
			{
				Identifier id = (Identifier) tree;
				return resolver.Resolve(id, positionAssigner);
			}
			else if (tree.NumIds > 0)
			{
				IOperator oper = (IOperator) tree;
				for (int i = 0; i < oper.Operands.Length; i++)
				{
					oper.SetOperand(i, Resolve(oper.Operands[i], resolver, positionAssigner));
				}
				oper.AssignType();
			}
			
			return tree;
		}
		
		public ISelector DNF(ISelector tree)
		{
			// NOTs must be pushed down before distribution, because DNF0 only distributes AND over
			// OR and treats NOT as an opaque test.
			tree = SimplifyTree(tree);
			return DNF0(tree);
		}
		
		private static ISelector DNF0(ISelector tree)
		{
			// Very naive DNF algorithm!! It's not clear that it will be necessary to do
			// any better here.
			if (!(tree is IOperator))
			{
				return tree;
			}
			
			IOperator t = (IOperator) tree;
			switch (t.Op)
			{
				
				// handle AND and OR here explicitly;
				// all other operators are simple tests.
				
				// (a and b) or c == a or c and b or c
				// a and (b or c) == a and b or a and c
				// (a and b) and (c and d) == (a and b) and c and (a and b) and d
				// (a or b) and (c or d) == a and c or a and d or b and c or b and d
				
				
				case SelectorConstants.OP_AND:
					
					return ProcessAND(t.Operands[0], t.Operands[1]);
				
				
				case SelectorConstants.OP_OR:
					
					// Both sides of an OR are normalised on their own; no distribution is needed
					// at this level.
					return MakeOR(DNF0(t.Operands[0]), DNF0(t.Operands[1]));
				
				
				default: 
					
					return tree;
				
			}
		}
		
		/// <summary>
		/// Distributes over an OR on the left, e.g. (a or b) and c becomes (a and c) or (b and c).
		/// The right side is handled by ProcessANDRight.
		/// </summary>
		private static ISelector ProcessAND(ISelector sel0, ISelector sel1)
		{
			sel0 = DNF0(sel0);
			sel1 = DNF0(sel1);
			
			if (sel0 is IOperator)
			{
				IOperator op = (IOperator) sel0;
				if (op.Op == SelectorConstants.OP_OR)
				{
					// sel1 is already in DNF, so it is reused in both branches without being
					// normalised again.
					return MakeOR(ProcessAND(op.Operands[0], sel1), ProcessAND(op.Operands[1], sel1));
				}
			}
			
			return ProcessANDRight(sel0, sel1);
		}
		
		private static ISelector ProcessANDRight(ISelector sel0, ISelector sel1)
		{
			if (sel1 is IOperator)
			{
				IOperator op = (IOperator) sel1;
				if (op.Op == SelectorConstants.OP_OR)
				{
					return MakeOR(ProcessANDRight(sel0, op.Operands[0]), ProcessANDRight(sel0, op.Operands[1]));
				}
			}
			
			return MakeAND(sel0, sel1);
		}
		
		/// <summary>
		/// Constant-folds: when either side has no identifiers it is evaluated, and a true value
		/// makes the whole OR true. A null or false value reduces the OR to the other side.
		/// </summary>
		private static ISelector MakeOR(ISelector sel0, ISelector sel1)
		{
			if (sel0.NumIds == 0)
			{
				System.Object eval0 = Matching.Evaluator.Eval(sel0);
				if (eval0 != null && ((bool) eval0))
					return new LiteralImpl(true);
				
				return EvalOf(sel1);
			}
			
			if (sel1.NumIds == 0)
			{
				System.Object eval1 = Matching.Evaluator.Eval(sel1);
				if (eval1 != null && ((bool) eval1))
					return new LiteralImpl(true);
					
				return EvalOf(sel0);
			}
			
			return new OperatorImpl(SelectorConstants.OP_OR, sel0, sel1);
		}
		
		/// <summary>
		/// Constant-folds: a constant side that evaluates to null or false makes the whole AND
		/// false; a true side reduces it to the other side.
		/// </summary>
		private static ISelector MakeAND(ISelector sel0, ISelector sel1)
		{
			if (sel0.NumIds == 0)
			{
				System.Object eval0 = Matching.Evaluator.Eval(sel0);
				if (eval0 == null || !((bool) eval0))
					return new LiteralImpl(false);

				return EvalOf(sel1);
			}
			
			if (sel1.NumIds == 0)
			{
				System.Object eval1 = Matching.Evaluator.Eval(sel1);
				if (eval1 == null || !((bool) eval1))
					return new LiteralImpl(false);

				return EvalOf(sel0);
			}
			
			return new OperatorImpl(SelectorConstants.OP_AND, sel0, sel1);
		}
		
		/// <summary>
		/// Turns an identifier-free subtree into a literal holding its evaluated value, which may
		/// be null.
		/// </summary>
		private static ISelector EvalOf(ISelector arg)
		{
			if (arg.NumIds > 0)
				return arg;
			
			return new LiteralImpl(Matching.Evaluator.Eval(arg));
		}
		
		/*
		* This is a two-pass scan of the tree:  First, push NOTs down the tree until
		* they are adjacent to the nodes they negate, removing double NOTs.  The
		* matchspace implementation does not know how to deal with an arbitrary
		* combination of operators and negations (e.g. (not (a and b)) == (not a) or (not b) 
		* and it is likely that the overall performance of the evaluation will be better
		* if this conversion is done anyway.
		*/
		private static ISelector SimplifyTree(ISelector tree)
		{
			// Rebuilds the operator nodes rather than changing them in place. Only NOT, EQUALS and
			// NOTEQUALS are rewritten; other operators just have their children simplified.
			if (!(tree is IOperator))
			{
				return tree;
			}
			else
			{
				IOperator oper = (IOperator) tree;
				switch (oper.Op)
				{
					
					case SelectorConstants.OP_NOT:
						return SimplifyNOT(oper.Operands[0]);
					
					
					case SelectorConstants.OP_EQUALS:
						return SimplifyEQ(oper.Operands[0], oper.Operands[1]);
					
					
					case SelectorConstants.OP_NOTEQUALS:
						return SimplifyNE(oper.Operands[0], oper.Operands[1]);
					
					
					case SelectorConstants.OP_NEGATIVE:
					case SelectorConstants.OP_POSITIVE:					
						{
							IOperator existsOper =   (IOperator) tree;
							return new Selector.Impl.OperatorImpl(existsOper.Op, 
									SimplifyTree(existsOper.Operands[0]));
						}
						

					case SelectorConstants.OP_LIKE:
					case SelectorConstants.OP_NOTLIKE:					
						{
							LikeOperatorImpl likeOper =   (LikeOperatorImpl) tree;
							return new LikeOperatorImpl(likeOper.Op, 
									SimplifyTree(likeOper.Operands[0]),
									likeOper.InternalPattern,
									likeOper.Pattern,
									likeOper.Escaped,
									likeOper.Escape);
						}					

						
					default: 
						// Any other operator is unary or binary; its children are simplified.
						if (oper.Operands.Length == 1)
							return new OperatorImpl(oper.Op, SimplifyTree(oper.Operands[0]));
						return new OperatorImpl(oper.Op, SimplifyTree(oper.Operands[0]), SimplifyTree(oper.Operands[1]));

				}
			}
		}
		
		private static ISelector SimplifyNOT(ISelector tree)
		{
			if (tree is ILiteral)
			{
				// A negated literal is folded right away using the evaluator's NOT rules.
				return new LiteralImpl(EvaluatorImpl.Not(((ILiteral) tree).Value));
			}
			else if (!(tree is IOperator))
			{
				return new OperatorImpl(SelectorConstants.OP_NOT, tree);
			}
			
			IOperator oper = (IOperator) tree;
			switch (oper.Op)
			{
				
				case SelectorConstants.OP_NOT:
					// NOT NOT a reduces to a, which is then simplified in turn.
					return SimplifyTree(oper.Operands[0]);
				
				
				case SelectorConstants.OP_AND:
					// De Morgan: not(a and b) becomes (not a) or (not b), and the OR case below is
					// the dual.
					return MakeOR(SimplifyNOT(oper.Operands[0]), SimplifyNOT(oper.Operands[1]));
				
				
				case SelectorConstants.OP_OR:
					return MakeAND(SimplifyNOT(oper.Operands[0]), SimplifyNOT(oper.Operands[1]));
				
				
				case SelectorConstants.OP_EQUALS:
					return SimplifyNE(oper.Operands[0], oper.Operands[1]);
				
				
				case SelectorConstants.OP_NOTEQUALS:
					return SimplifyEQ(oper.Operands[0], oper.Operands[1]);

				case SelectorConstants.OP_GREATER:
					// (NOT(a > b)) == (a <= b) == (b >= a)
					return new OperatorImpl(SelectorConstants.OP_EQUALORLESS, oper.Operands[0], oper.Operands[1]);


				case SelectorConstants.OP_LESS:
					// (NOT(a < b)) == (a >= b)
					return new OperatorImpl(SelectorConstants.OP_EQUALORGREATER, oper.Operands[0], oper.Operands[1]);
				
				
				case SelectorConstants.OP_EQUALORGREATER:
					// (NOT(a >= b)) == (a < b)
					return new OperatorImpl(SelectorConstants.OP_LESS, oper.Operands[0], oper.Operands[1]);
				
				
				case SelectorConstants.OP_EQUALORLESS:
					// (NOT(a <= b)) == (a > b)
					return new OperatorImpl(SelectorConstants.OP_GREATER, oper.Operands[0], oper.Operands[1]);
				
				
				default: 
					return new OperatorImpl(SelectorConstants.OP_NOT, tree);

			}
		}
		
		private static ISelector SimplifyEQ(ISelector sel0, ISelector sel1)
		{
			if (sel0.Type == SelectorConstants.TYPE_BOOLEAN)
			{
				// must do: (a == b) ==> ((a && b) || (!a && !b)).  this handles the cases
				// of all possible true/false inputs for both sides.
				return MakeOR(MakeAND(SimplifyTree(sel0), SimplifyTree(sel1)), MakeAND(SimplifyNOT(sel0), SimplifyNOT(sel1)));
			}
			else
			{
				return new OperatorImpl(SelectorConstants.OP_EQUALS, sel0, sel1);
			}
		}
		
		private static ISelector SimplifyNE(ISelector sel0, ISelector sel1)
		{
			if (sel0.Type == SelectorConstants.TYPE_BOOLEAN)
			{
				// must do: (a != b) ==> ((a && !b) || (!a && b)).  this handles the cases
				// of all possible true/false inputs for both sides.
				return MakeOR(MakeAND(SimplifyTree(sel0), SimplifyNOT(sel1)), MakeAND(SimplifyNOT(sel0), SimplifyTree(sel1)));
			}
			else if (sel0.Type != SelectorConstants.NATIVE_INT && (sel0.Type < SelectorConstants.INT || sel0.Type > SelectorConstants.DOUBLE))
			{
				// Only numbers have an order, so anything else keeps (a != b) --> (NOT(a == b))
				return new OperatorImpl(SelectorConstants.OP_NOTEQUALS, sel0, sel1);
			}
			else
			{
				// (a != b) --> (a < b) || (a > b)
				return MakeOR(new OperatorImpl(SelectorConstants.OP_LESS, sel0, sel1), new OperatorImpl(SelectorConstants.OP_GREATER, sel0, sel1));
			}
		}
		
		/// <summary>
		/// Returns null when some disjunct is always true, meaning the expression matches
		/// everything. Always-false disjuncts are simply dropped.
		/// </summary>
		public IConjunction[] OrganizeTests(ISelector tree)
		{
			ArrayList tests = new ArrayList();
			if (OrganizeTests(tests, tree))
				return null;
			
			return (ConjunctionImpl[]) tests.ToArray(typeof(ConjunctionImpl));
		}

		/// <summary>
		/// Returns true as soon as any disjunct is found to be always true; callers treat that as a
		/// match for every message.
		/// </summary>
		private static bool OrganizeTests(IList tests, ISelector tree)
		{
			ConjunctionImpl conj;
			if (tree is IOperator)
			{
				IOperator oper = (IOperator) tree;
				if (oper.Op == SelectorConstants.OP_OR)
				{
					if (OrganizeTests(tests, oper.Operands[0]) || OrganizeTests(tests, oper.Operands[1]))
					{
						return true;
					}
					
					return false;
				}
				else if (oper.Op == SelectorConstants.OP_AND)
				{
					conj = OrganizeConjunction(oper);
				}
				else
				{
					conj = SimpleConjunct(tree);
				}
			}
			else
			{
				conj = SimpleConjunct(tree);
			}
			
			if (conj == null)
			{
				// A null conjunction means the disjunct is always false, so it adds nothing.
				return false; // eval stopped prematurely.
			}
			if (conj.alwaysTrue)
			{
				return true;
			}
			
			// Only conjunctions whose Organize returns true are kept.
			if (conj.Organize())
			{
				tests.Add(conj);
			}
			
			return false;
		}
		
		/// <summary>
		/// An identifier-free test that evaluates true gives an empty conjunction; null or false
		/// gives null, so the disjunct is dropped.
		/// </summary>
		private static ConjunctionImpl SimpleConjunct(ISelector tree)
		{
			if (tree.NumIds == 0)
			{
				System.Object value = Matching.Evaluator.Eval(tree);
				if (value != null && ((bool) value))
				{
					return new ConjunctionImpl();
				}
				
				return null; // always false, so to be ignored.
			}
			
			if (Matching.IsSimple(tree))
				return new ConjunctionImpl(new SimpleTestImpl(tree));
			
			return new ConjunctionImpl(tree);
		}
		
		/// <summary>
		/// Works recursively down the left spine of a left-nested AND chain and adds each right
		/// operand to a single conjunction.
		/// </summary>
		private static ConjunctionImpl OrganizeConjunction(IOperator andOper)
		{
			/* The tree is assumed to be like this:  (a and b and c and d and ...)
			*  which when evaluated from the left, looks like (...(((a and b) and c) and d) and ...)
			*  What we do is, for each pair, we create/update the conjunction object based on the contents
			*  of the left element and then we augment that conjunction with tests based on the right element.
			*  That way, we iterate down the left-hand spine and don't have to create intermediate
			*  AndOpers as the iterator progresses.  This is more compact and less gc-intensive.
			*/
			ISelector tree = andOper.Operands[0];
			ConjunctionImpl conj;
			if (tree is IOperator)
			{
				IOperator andTree = (IOperator) tree;
				if (andTree.Op == SelectorConstants.OP_AND)
				{
					conj = OrganizeConjunction(andTree);
				}
				else
				{
					conj = SimpleConjunct(tree);
				}
			}
			else
			{
				conj = SimpleConjunct(tree);
			}
			
			if (conj == null)
				return null; // quit now 
			
			// A false return means some conjunct is constant false, so the whole conjunction is
			// discarded.
			if (!AugmentConjunction(conj, andOper.Operands[1]))
				return null;
			
			return conj;
		}
		
		private static bool AugmentConjunction(ConjunctionImpl target, ISelector toAdd)
		{
			if (toAdd is IOperator)
			{
				IOperator andTree = (IOperator) toAdd;
				if (andTree.Op == SelectorConstants.OP_AND)
				{
					return AugmentConjunction(target, andTree.Operands[0]) && AugmentConjunction(target, andTree.Operands[1]);
				}
			}
			
			// A constant conjunct adds no test: true keeps the conjunction and null or false
			// discards it.
			if (toAdd.NumIds == 0)
			{
				System.Object value = Matching.Evaluator.Eval(toAdd);
				if (value == null)
					return false;
				
				return ((bool) value);
			}
			else if (Matching.IsSimple(toAdd))
			{
				// The result of And decides whether the conjunction survives, so a false result
				// also discards it.
				return target.And(new SimpleTestImpl(toAdd));
			}
			
			target.And(toAdd);
			return true;
		}
	}
}
