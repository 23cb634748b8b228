using System;
using IBM.XMS.Match;

namespace IBM.XMS.Match {    
	/// <summary> A <code>MatchSpaceKey</code> provides a means of
	///  presenting message content to the match operation in terms of
	///  the match identifiers being used.
	/// </summary>
	/// <seealso cref="Identifier ">
	/// </seealso>
	public interface IMatchSpaceKey {
		/// <summary> Answer the value of the given identifier for this key.
		///
		/// 
		/// </summary>
		/// <returns> the current value of the identifier.
		/// </returns>
		/// <param name="id">      the identifier whose value is being sought.
		/// </param>
		/// <param name="ignoreType"> if true elevates type problems in given id to warning,
		/// false to error.
		/// </param>
		Object GetIdentifierValue(Identifier id, bool ignoreType);
	}

	/// <summary>
	/// Holds the shared key that supplies no values, so every identifier reads as null.
	/// </summary>
	internal struct MatchSpaceKey_Fields
	{
		/// <summary>
		/// A MatchSpaceKey that supplies no identifier values.
		/// </summary>
		public static readonly IMatchSpaceKey DUMMY = new DummyMatchSpaceKey();
	}

	internal class DummyMatchSpaceKey : IMatchSpaceKey
	{
		/// <summary>
		/// Returning null sends a SimpleMatcher into its null branch for every identifier.
		/// </summary>
		public virtual Object GetIdentifierValue(Identifier id, bool ignoreType)
		{
			return null;
		}
	}
}
