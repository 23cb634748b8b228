/*
 * Wraps another ISearchResults. AddObjects passes on to the wrapped results when it is non-null.
 * Each matcher given to the Matcher setter is recorded, and Matchers returns the recorded matchers
 * as an array in the order they were set. ProvideCacheable and AcceptCacheable never supply or
 * accept cached data, and Reset leaves the recorded list as it is.
 */
using System;
using System.Collections;
using IBM.XMS.Util;
using IBM.XMS.Match;

namespace IBM.XMS.Match.Impl
{
	internal class CacheingSearchResults : ISearchResults
	{
		private static TraceComponent tc = Tr.Register(typeof(CacheingSearchResults), 
			 MatchSpaceConstants.MSG_GROUP,
			 MatchSpaceConstants.MSG_BUNDLE);

		private ISearchResults searchResults;
		private ArrayList wildMatchers;
		/// <summary>
		/// Becomes true once any recorded matcher reports HasTests, and nothing here sets it back
		/// to false.
		/// </summary>
		internal bool hasContent;

		static CacheingSearchResults()
		{
			if (tc.DebugEnabled) Tr.Debug(tc, "Source info: @(#) 1.4.1.1 clients/dotnetclient/src/code/Match/Impl/CacheingSearchResults.cs, netClient, nn200, nn200-L140304");
		}

		internal CacheingSearchResults(ISearchResults searchResults)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CacheingMatcher","delegate: "+searchResults);
			this.searchResults = searchResults;
			wildMatchers = new ArrayList();
			if (tc.EntryEnabled) Tr.Exit(tc, "CacheingSearchResults");
		}
		
		/// <summary>
		/// this list is needed by the dynamic mathching system
		/// </summary>
        internal virtual ContentMatcher Matcher
        {
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "setMatcher", "matcher: " + value + ", hasContent: " + hasContent);
                wildMatchers.Add(value);
                // The |= keeps the flag true once set; a plain ContentMatcher always reports
                // HasTests as true.
                hasContent |= value.HasTests;
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "setMatcher");
            }
		}

        internal virtual ContentMatcher[] Matchers
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "getMatchers");
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "getMatchers");
                // Every call copies the list into a fresh array.
                return (ContentMatcher[])wildMatchers.ToArray(typeof(ContentMatcher));
            }
        }
		
		public virtual void AddObjects(System.Collections.IList[] objects)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "AddObjects","objects: "+objects);
			if (searchResults != null)
			{
				searchResults.AddObjects(objects);
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "AddObjects");
		}

		
		public virtual System.Object ProvideCacheable(System.Object key)
		{
			if (tc.DebugEnabled) Tr.Debug(tc, "ProvideCacheable", key);
			return null;
		}
		
		public virtual bool AcceptCacheable(System.Object cached)
		{
			if (tc.DebugEnabled) Tr.Debug(tc, "AcceptCacheable", cached);
			return false;
		}
		
		public virtual void Reset()
		{
		}
	}
}
