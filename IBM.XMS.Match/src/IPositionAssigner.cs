/*
 * Declares a callback that assigns a position to an identifier; TransformerImpl.Resolve hands it
 * to the resolver.
 */
namespace IBM.XMS.Match
{
	
	public interface IPositionAssigner
	{
		void Assign(Identifier id);
	}
}
