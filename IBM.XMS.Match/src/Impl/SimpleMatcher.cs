/*
 * Tests one identifier at its ordinal position. For each selector, Put finds that position's test:
 * selectors with none go to the vacant branch, NULL and NOTNULL tests get their own children, and
 * other kinds go to the subclass's HandlePut. Get fetches the value from msg when none is given. A
 * null value searches only the null child; a non-null value goes to HandleGet and then the
 * not-null child. Remove follows the same routing, and once IsEmpty holds, the node hands back its
 * vacant child in place of itself.
 */
using System;
using IBM.XMS.Match;

namespace IBM.XMS.Match.Impl
{
    
 	abstract class SimpleMatcher : ContentMatcher
	{
		internal Identifier id;
		private ContentMatcher nullChild, notNullChild;

        internal abstract void HandlePut
            (ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr);
 		internal abstract void HandleGet
            (Object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result);
        internal abstract void HandleRemove
            (ISimpleTest test,IConjunction selector,MatchTarget obj,InternTable subExpr,int parentId);

		internal SimpleMatcher(Identifier id) : base(id.OrdinalPosition)
		{
			this.id = id;
		}

		internal virtual bool IsEmpty
		{
			get{return nullChild == null && notNullChild == null;}
		}

		internal override void Put(IConjunction selector, MatchTarget obj, InternTable subExpr)
		{
            ISimpleTest test = Factory.FindTest(ordinalPosition, selector);
			if (test == null)
			{
                base.Put(selector, obj, subExpr);
            }
			else
			{
                ContentMatcher child;
                /* ***** TEST KIND 5 - NOT NULL ********* */
                if (test.Kind == SimpleTestConstants.NOTNULL)
                {
                    child = notNullChild = NextMatcher(selector, notNullChild);
                }
                /* ***** TEST KIND 4 - NULL   ********* */
                else if (test.Kind == SimpleTestConstants.NULL)
                {
					child = nullChild = NextMatcher(selector, nullChild);
				}
				else
				{
					HandlePut(test, selector, obj, subExpr);
					return ;
				}

                child.Put(selector,obj,subExpr);
			}
		}

		internal override void Get(object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
		{
			if (val == null && msg != null)
			{
				// A value passed in by the caller takes precedence. Passing false asks the key to
				// treat type problems as errors.
				val = msg.GetIdentifierValue(id, false);
			}

			if (val == null)
			{
				if (nullChild != null)
				{
                    nullChild.Get(null,msg,cache,result);
                }
			}
			else
			{
				HandleGet(val, msg, cache, result);

				if (notNullChild != null)
				{
                    notNullChild.Get(null,msg,cache,result);
                }
			}

			// Selectors with no test here match any value, so the vacant branch is searched in
			// every case, null value included.
			base.Get(null, msg, cache, result);
		}

		internal override ContentMatcher Remove(IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
		{
            ISimpleTest test = Factory.FindTest(ordinalPosition, selector);
            if (test == null)
            {
                base.Remove(selector, obj, subExpr, ordinalPosition);
            }
            else if (test.Kind == SimpleTestConstants.NULL)
            {
				nullChild = nullChild.Remove(selector, obj, subExpr, ordinalPosition);
			}
            else if (test.Kind == SimpleTestConstants.NOTNULL)
            {
				notNullChild = notNullChild.Remove(selector, obj, subExpr, ordinalPosition);
			}
			else
			{
				HandleRemove(test, selector, obj, subExpr, ordinalPosition);
			}

			// With no tested branches left, the parent gets the vacant child in place of this
			// node. A DifficultMatcher child takes the parent's position as its own ordinal
			// position.
			if (this.IsEmpty == true)
			{
				// Move up my skippable children if any!
				if (vacantChild is DifficultMatcher)
				{
					((DifficultMatcher)vacantChild).ordinalPosition = parentId;
				}
				return vacantChild;
			}
			return this;
		}
	}
}
