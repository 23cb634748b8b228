/*
 * Declares how an identifier is replaced by a resolved selector; TransformerImpl.Resolve calls it
 * on identifier nodes.
 */
namespace IBM.XMS.Match
{
	public interface IResolver
	{
		ISelector Resolve(Identifier id, IPositionAssigner positionAssigner);
	}
}
