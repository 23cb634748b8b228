/*
 * Declares the selector rewrites: disjunctive normal form, splitting into conjunctions, and
 * identifier resolution.
 */
namespace IBM.XMS.Match
{
	public interface ITransformer
	{
		ISelector DNF(ISelector tree);
		IConjunction[] OrganizeTests(ISelector tree);
		ISelector Resolve(ISelector tree, IResolver resolver, IPositionAssigner positionAssigner);
	}
}
