/*
 * Wraps a single child matcher at a given ordinal position and forwards every call to it. Put
 * rebuilds the child through the factory before inserting the selector. Get first records the
 * child in a CacheingSearchResults, so those results collect each matcher the search passes
 * through. Remove returns null once the child is gone, so the parent drops this node.
 */
using System;
using IBM.XMS.Util;
using IBM.XMS.Match;

namespace IBM.XMS.Match.Impl
{	
	internal class CacheingMatcher : ContentMatcher
	{
		private static TraceComponent tc =  Tr.Register(typeof(CacheingMatcher), 
			 MatchSpaceConstants.MSG_GROUP,
			 MatchSpaceConstants.MSG_BUNDLE);

		internal CacheingMatcher(int ordinalPosition, ContentMatcher child) : base(ordinalPosition)
		{
			if (tc.EntryEnabled) Tr.Entry(tc,"CacheingMatcher", "ordinalPosition: "+ordinalPosition+",child: "+child);
			vacantChild = child;
			if (tc.EntryEnabled) Tr.Exit(tc, "CacheingMatcher");
		}
		
		internal override void Put(IConjunction selector, MatchTarget obj, InternTable subExpr)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Put",selector,obj,subExpr);
			vacantChild = Factory.CreateMatcher(ordinalPosition, selector, vacantChild);
			vacantChild.Put(selector, obj, subExpr);
			if (tc.EntryEnabled) Tr.Exit(tc, "Put");
		}
		
		internal override void Get(System.Object rootVal, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Get",rootVal,msg,cache,result);

			// Other result types are searched without recording anything.
			if (result is CacheingSearchResults)
			{
                ((CacheingSearchResults) result).Matcher = vacantChild;
            }
			vacantChild.Get(null, msg, cache, result);

			if (tc.EntryEnabled) Tr.Exit(tc, "Get");
		}
		
		internal override ContentMatcher Remove(IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Remove","selector: "+selector+", object: "+obj);
			vacantChild = vacantChild.Remove(selector, obj, subExpr, ordinalPosition);
			ContentMatcher result = this;

			// An emptied child leaves nothing to wrap, so null tells the caller to discard this
			// node.
			if (vacantChild == null)
			{
                result = null;
            }
			if (tc.EntryEnabled) Tr.Exit(tc, "Remove","result: "+result);
			return result;
		}
	}
}
