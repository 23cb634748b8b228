using System;

using IBM.XMS.Util;
using IBM.XMS.Match;
using IBM.XMS.Match.Selector;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
	//------------------------------------------------------------------------------
	// An implementation of EqualityMatcher, for string values. Equality tests are
	// handled by the EqualityMatcher, while pattern tests are stored in a subtree
	// of partial matches.
	//
	internal sealed class StringMatcher : EqualityMatcher
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(StringMatcher), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");

		internal PartialMatch subTree;

		//--------------------------------------------------------------------------
		// Constructor method
		//
		// <p>Constructs a new StringMatcher tree. The <code>id</code> argument
		// specifies a position in the search expression for which each subtree
		// applies.
		//
		// @param id a position in a search expression
		//--------------------------------------------------------------------------
		public StringMatcher(Identifier id) : base(id)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "StringMatcher", "id: " + id);

			// if the identifier is a topic identifier, then the nodes in the
			// subTree of this StringMatcher will be special topic match nodes
			if (id.Type == IIdentifier_Fields.TOPIC)
				subTree = new PartialTopicMatch(this);
			else
				subTree = new PartialMatch(this);

			if (tc.EntryEnabled) Tr.Exit(tc, "StringMatcher");
		}


		//------------------------------------------------------------------------
		// Overriden Matcher methods
		//------------------------------------------------------------------------
		internal override bool IsEmpty
		{
			get {
				// The matcher is empty only when both the equality table and the pattern chain are
				// empty; checking one alone would let a node with stored patterns be pruned.
				return base.IsEmpty && subTree.EmptyChain;
			}
		}


		//------------------------------------------------------------------------
		// HandlePut method
		//
		// <p>Helper method called by the MatchTree Put method.  This method is
		// responsible for storing (in this Matcher data structure) the matching
		// criterion encapsulated in <code>selector</code> as well as the object
		// <code>obj</code> that should be returned if this Matcher identifies the
		// <code>selector</code> in a search for a matching selector.
		//
		// @param test the matching criterion at this Matcher tree
		// @param selector the full SQL92 search expression
		// @param obj the object that should be returned if this matcher matches
		//        the selector
		// @param subExpr a structure that tracks which sub-expressions have been
		//        fully evaluated in the selector
		//------------------------------------------------------------------------
		internal override void HandlePut(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePut", new object[] {test, selector, obj, subExpr});

			// A non-null Value means the test is an equality against a literal; a null Value is
			// taken to mean a LIKE pattern test, so Tests[0] must then be a LikeOperatorImpl or
			// the cast throws.
			object val = test.Value;
			if (val != null)
				HandleEqualityPut(val, selector, obj, subExpr);
			else
			{
				// Only the first sub-test's pattern is stored, so a pattern test reaching here is
				// expected to carry exactly one LIKE operator.
				Pattern pattern = ((LikeOperatorImpl)test.Tests[0]).InternalPattern;
				subTree.Put(new PatternWrapper(pattern), selector, obj, subExpr);
			}
            
			if (tc.EntryEnabled) Tr.Exit(tc, "HandlePut");
		}//HandlePut method


		//------------------------------------------------------------------------
		// HandleGet method
		//
		// <p>Helper method called by the MatchTree Get method.  This method
		// should search the Matcher data structure in order to find the
		// node corresponding to <code>value</code>, and then add any object
		// nodes that are descendents of the value node to the search results
		// list <code>result</code>.
		//
		// @param value the property value of the property from the match
		//        target that is directly identified by this Matcher
		// @param msg the match target being searched for in the MatchSpace
		// @param cache cache objects for select expression pre- and post-eval
		// @param result used to store the search results as they are computed
		//------------------------------------------------------------------------
		internal override void HandleGet(System.Object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "HandleGet", "value: " + val + "msg: " + msg + ", result: " + result);
			}

			// Non-string property values, including null, can never satisfy a string equality or
			// pattern, so they contribute no results.
			if (!(val is string))
				return;

			// get the result for the object to be searched
			char[] str = ((String) val).ToCharArray();
			// Pattern matches are gathered before equality matches; both add to the same result
			// set, so a value can match through both paths.
			subTree.Get(str, 0, str.Length, false, msg, cache, result);
			// Skips the equality lookup entirely when no equality tests were ever put, saving a
			// hash probe per message.
			if (HaveEqualityMatches)
				HandleEqualityGet(val, msg, cache, result);

			if (tc.EntryEnabled) Tr.Exit(tc, "HandleGet");
		}//HandleGet method


		//------------------------------------------------------------------------
		// The HandleRemove method
		//
		// Helper method called by the MatchTree Remove method.  This method is
		// responsible for removing the object <code>obj</code> from this Matcher
		// data structure, but only in the event that the matching criterion
		// encapsulated in <code>selector</code> is found at this Matcher tree.
		//
		// @param test the matching criterion at this Matcher tree
		// @param selector the full SQL92 search expression
		// @param obj the object that should be removed if this matcher matches
		//        the selector
		// @param subExpr a structure that tracks which sub-expressions have been
		//        fully evaluated in the selector
		// @param parentId the undone sub-expression that is the primary culprit
		//        for why the evaluator thinks the selector is false
		//-------------------------------------------------------------------------
		internal override void HandleRemove(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "HandleRemove", "test: " + test + "selector: " + selector + ", object: " + obj);
			}

			// Removal must classify the test exactly as HandlePut did, so the same null-Value rule
			// picks the pattern subtree here.
			object val = test.Value;
			if (val != null)
				HandleEqualityRemove(val, selector, obj, subExpr, parentId);
			else
			{
				Pattern pattern = ((LikeOperatorImpl)test.Tests[0]).InternalPattern;
				subTree.Remove(new PatternWrapper(pattern), selector, obj, subExpr, ordinalPosition);
			}
            
			if (tc.EntryEnabled) Tr.Exit(tc, "HandleRemove");
		}//HandleRemove method

	}//StringMatcher class
}
