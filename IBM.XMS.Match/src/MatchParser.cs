namespace IBM.XMS.Match
{
	public interface MatchParser
	{
		/// <summary>the selector from this search pattern
		/// </summary>
		/// <returns> ISelector SearchPattern's selector
		/// </returns>
		ISelector Selector
		{
			// Parsed tree, before any resolution or DNF is applied.
			get;
		}
	}
}
