using System.Collections;

namespace IBM.XMS.Match
{
	/// <summary> 
	/// Simple protocol for collecting and accessing matching results from IMatchSpace.Search
	/// 
	/// calls AddObjects for each successful test and AcceptCacheable for each Accessor which has already
	/// been cached during Identifiers which are referenced as targeting the search for that particular
	/// match.  the idea is that search targets may cache partial results as well as full answers, such
	/// that partial results may be (invisibly) resued if found again during a search.  for instance, if
	/// a particular conjunction is found to be invalid during probing a tree for an accessor path, a result
	/// can be cached in the invalid accessor and resued in the event that another conjunction requires that accessor
	/// 
	/// the philosophy in accepting cached values is that the ISearchResults can only accept values when they
	/// are passed in similar circumstances (namely, the ISearchResults will decide, which may include looking
	/// at 'root' values or not, that resue of a given partial result is not permitted.)
	/// </summary>
	public interface ISearchResults
	{
		/// <summary>
		/// Receives an array of lists of matched targets for each successful match.
		/// </summary>
		void  AddObjects(IList[] objects);
		/// <summary>
		/// Hands back a cacheable partial result for the given root identifier value.
		/// AcceptCacheable may reject reuse when the circumstances differ.
		/// </summary>
		System.Object ProvideCacheable(System.Object rootIdVal);
		bool AcceptCacheable(System.Object cached);
		/// <summary>
		/// Clears collected results so the same instance can be reused for another search.
		/// </summary>
		void  Reset();
	}
}
