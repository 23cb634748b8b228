/*
 * Declares a LIKE operator node that exposes its pattern and its escape character.
 */
namespace IBM.XMS.Match
{
	public interface ILikeOperator : IOperator, ISelector, System.ICloneable
	{
		char Escape
		{
			get;
			
		}
		bool Escaped
		{
			get;
			
		}
		System.String Pattern
		{
			get;
			
		}
	}
}
