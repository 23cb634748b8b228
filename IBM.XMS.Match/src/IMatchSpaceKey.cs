/*
 * Declares the lookup of an identifier's value, with a flag to ignore its type.
 */
namespace IBM.XMS.Match
{
	public interface IMatchSpaceKey
	{
		System.Object GetIdentifierValue(Identifier id, bool ignoreType);
	}
}
