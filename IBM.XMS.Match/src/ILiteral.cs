/*
 * Declares a selector literal node that exposes its constant value.
 */
namespace IBM.XMS.Match
{
	public interface ILiteral : ISelector, System.ICloneable
	{
		System.Object Value
		{
			get;
			
		}
	}
}
