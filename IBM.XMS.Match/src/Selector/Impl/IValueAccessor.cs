namespace IBM.XMS.Match.Selector.Impl
{
	/// <summary>
	/// Reads an identifier's value from a message (Identifier.Accessor). No member of it is called:
	/// values are read through IMatchSpaceKey.GetIdentifierValue.
	/// </summary>
	public interface IValueAccessor
	{
	}
}
