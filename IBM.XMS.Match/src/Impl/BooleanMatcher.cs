/*
 * Routes matching on a boolean identifier into two branches. When a selector is added, its ID test
 * files it under the true branch and its NOTID test files it under the false branch. When
 * matching, a true value searches only the true branch and a false value searches only the false
 * branch. Values that are not booleans search neither branch. Null and not-null routing, and the
 * untested vacant branch, come from SimpleMatcher.Get, which calls HandleGet only for non-null
 * values.
 */
using System;
using IBM.XMS.Match;
using IBM.XMS.Util;

namespace IBM.XMS.Match.Impl
{
    
	internal sealed class BooleanMatcher : SimpleMatcher
	{
		private static TraceComponent tc = Tr.Register(typeof(BooleanMatcher), 
						 MatchSpaceConstants.MSG_GROUP,
						 MatchSpaceConstants.MSG_BUNDLE);

		private ContentMatcher trueChild, falseChild;

		static BooleanMatcher()
		{
			if (tc.DebugEnabled) Tr.Debug(tc, "Source info:  @(#) 1.4.1.1 clients/dotnetclient/src/code/Match/Impl/BooleanMatcher.cs, netClient, nn200, nn200-L140304");
		}

		public BooleanMatcher(Identifier id) : base(id)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "BooleanMatcher", "id: "+id);

			if (tc.EntryEnabled) Tr.Exit(tc, "BooleanMatcher");
		}

		internal override bool IsEmpty
		{
			get
			{
				// All four branches must be gone before SimpleMatcher.Remove collapses this node
				// into its vacant child.
				return trueChild == null && falseChild == null && base.IsEmpty;
			}
		}

		internal override void HandlePut(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "HandlePut", test, selector, obj, subExpr);
			ContentMatcher child;

			/* Let's see what the test is asking to see */
            if (test.Kind == SimpleTestConstants.ID)
            {
                // NextMatcher hands the current branch to the factory, and whatever comes back
                // replaces the branch before the selector is put into it.
                child = trueChild = NextMatcher(selector, trueChild);
            }
            else if (test.Kind == SimpleTestConstants.NOTID)
            {
                child = falseChild = NextMatcher(selector, falseChild);
            }
			else
			{
				// Only the ID and NOTID kinds reach here; any other kind sent to this matcher
				// throws.
				throw new System.InvalidOperationException();
			}

			child.Put(selector,obj,subExpr);

			if (tc.EntryEnabled) Tr.Exit(tc, "HandlePut");
		}

		internal override void HandleGet(System.Object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "HandleGet","value: "+val+",msg: "+msg+", result: "+result);

			if (!(val is System.Boolean))
			{
				return;
			}

			// Control reaches here only with a boolean value, so the else branch covers exactly
			// the false case.
			if (val != null && ((System.Boolean) val))
			{
				if (trueChild != null)
				{
                    // A null root value makes the child read its own identifier from msg.
                    trueChild.Get(null,msg,cache,result);
                }
			}
			else if (falseChild != null)
			{
                falseChild.Get(null,msg,cache,result);
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "HandleGet");
		}


		internal override void HandleRemove(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "HandleRemove", "test: "+test+",selector: "+selector+", object: "+obj);

            if (test.Kind == SimpleTestConstants.ID)
            {
                // The branch takes whatever Remove returns, which can be null once the branch
                // empties; IsEmpty relies on that.
                trueChild = trueChild.Remove(selector, obj, subExpr, ordinalPosition);
            }
            else if (test.Kind == SimpleTestConstants.NOTID)
            {
                falseChild = falseChild.Remove(selector, obj, subExpr, ordinalPosition);
            }

            else
			{
				throw new System.InvalidOperationException();
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "HandleRemove");
		}
	}
}
