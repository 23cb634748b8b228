using IValueAccessor = IBM.XMS.Match.Selector.Impl.IValueAccessor;

namespace IBM.XMS.Match
{
	/// <summary> interface to indentifier parts of a selector parse tree.  the
	/// identifier holds information about the location it occurs in a
	/// matching message, the JMS/Message type of that identifier, and its name.
	/// <p>
	/// an Identifier may be bound to a different name than the one under which it was
	/// parsed.  In this case, the 'name' of this Identifier is the name of the referenced
	/// Identifier.  The 'filterId' of the Identifier is the name of the Identifier which
	/// was parsed.  name and filterId will be the same when no correllation is necessitated.
	/// </summary>
	public interface Identifier:ISelector, System.ICloneable
	{
		/// <summary>
		/// Reads this identifier's value from a message.
		/// </summary>
		IValueAccessor Accessor
		{
			get;
			
			set;
		}
		
		/// <summary> Get the name of the name of this identifier.
		/// </summary>
		/* @return the name
		*/
		// Return the filter name, unless bound to a correllated identifier.
		string Name
		{
			// Returns the name of the bound identifier when a correlation exists.
			get;
			set;
		}
		
		// the superclass ISelector defines a type field, but here is 
		// an override that can affect all identifiers, otherwise the 
		// one in IdentifiterImpl would always be shadowed by the local qualifier
		int Type
		{
			// Redeclared so the Type on Identifier is not shadowed by the one from ISelector.
			get;
			set;
		}
		
		long SchemaId
		{
			get;
		}
		
		/// <summary> Return the 'index' of this Identifier into the Message, as based
		/// an the Accessor's understanding of an Identifier's meaning.  The ordinal
		/// position indexes a single Identifier over all the Identifier's of the
		/// same name for the duration of the Solve phase.
		/// </summary>
		int OrdinalPosition
		{
			// Assigned through IPositionAssigner during resolution.
			get;
			set;
		}
		
		Identifier CaseOf
		{
			get;
			set;
		}
		
		int SelectorDomain
		{
			get;
			set;
		}
	}

	/// <summary>
	/// The identifier type codes; an identifier whose type is not yet known is UNTYPED.
	/// </summary>
	internal class IIdentifier_Fields : SelectorConstants
	{
		public const int UNTYPED = UNKNOWN;
	}
}
