/*
 * Base node of the matcher tree. Each node holds its ordinal position and a vacant child that
 * takes the selectors with no test at this position. Put rebuilds the vacant child through
 * NextMatcher and the factory, then passes the selector down. Get always forwards with a null root
 * value. Remove returns the new vacant child, so the caller replaces this node with it.
 */
using System;
using IBM.XMS.Match;

namespace IBM.XMS.Match.Impl
{
	internal abstract class ContentMatcher
	{
		internal int ordinalPosition;
		internal ContentMatcher vacantChild;
		internal ContentMatcher(int ordinalPosition)
		{
			this.ordinalPosition = ordinalPosition;
		}

		internal virtual void Put(IConjunction selector, MatchTarget obj, InternTable subExpr)
		{
			vacantChild = NextMatcher(selector, vacantChild);
			vacantChild.Put(selector, obj, subExpr);
		}

		internal virtual void Get(System.Object rootValue, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
		{
			if (vacantChild != null)
			{
				vacantChild.Get(null, msg, cache, result);
			}
		}

		internal virtual ContentMatcher Remove
            (IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
		{
			if (vacantChild == null)
			{
                // Removing from a node that has no vacant child throws.
                throw new System.InvalidOperationException();
			}
			vacantChild = vacantChild.Remove(selector, obj, subExpr, ordinalPosition);
			return this.vacantChild;
		}

		internal virtual bool HasTests
		{
			get{return true;}
		}

		internal virtual ContentMatcher NextMatcher(IConjunction selector, ContentMatcher oldMatcher)
		{
			return Factory.CreateMatcher(ordinalPosition, selector, oldMatcher);
		}
	}
}
